/*
 * Plays a raid character's sounds through the shared character sound manager. Initialize finds the
 * character behind an attacker or a defender. Each play method then passes a sound key, that
 * character and the given AudioSource to the manager. For any other RaidCharacter type,
 * m_character stays null.
 */
using UnityEngine;

public class RaidCharacterSoundController : ACharacterSoundController
{
    private Character m_character;

    public override void Initialize(RaidCharacter character)
    {
        base.Initialize(character);

        if (character is RaidAttacker)
        {
            RaidAttacker attacker = (character as RaidAttacker);
            m_character = attacker.Raider;
        }
        else if (character is RaidDefender)
        {
            RaidDefender defender = (character as RaidDefender);
            m_character = defender.Defender;
        }
    }

    public override AudioSource PlayEnterSound(AudioSource source)
    {
        return m_characterSoundManager.PlaySound(CollectionAudioKey.Entering, m_character, this, source);
    }

    public override AudioSource PlayHitSound(AudioSource source)
    {
        return m_characterSoundManager.PlaySound(CollectionAudioKey.Hit, m_character, this, source);
    }

    public override AudioSource PlayAttackSound(AudioSource source)
    {
        return m_characterSoundManager.PlaySound(CollectionAudioKey.Attack, m_character, this, source);
    }
    public override AudioSource PlayPokeSound(AudioSource source)
    {
        // The poke sound uses the manager's own poke method with false and does not use the given
        // source.
        return m_characterSoundManager.PlayPokeSound(m_character, CollectionAudioKey.Poke, false);
    }

    public override AudioSource PlayFootStepSound(AudioSource source)
    {
        // Raid characters have no footstep sound, so this always returns null.
        return null;
    }

    public override AudioSource PlaySpecialSound(AudioSource source)
    {
        return m_characterSoundManager.PlaySound(CollectionAudioKey.Special, m_character, this, source);
    }

    public override AudioSource PlayDeathSound(AudioSource source)
    {
        return m_characterSoundManager.PlaySound(CollectionAudioKey.Death, m_character, this, source);
    }
}
