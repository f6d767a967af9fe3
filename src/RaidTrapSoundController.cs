/*
 * Plays a trap's attack and poke sounds through the character sound manager, using the Trap data
 * of the RaidTrap it was given.
 */
using UnityEngine;

public class RaidTrapSoundController : ACharacterSoundController
{
	private RaidTrap m_trap;

	public override void Initialize(RaidCharacter character)
	{
		base.Initialize(character);
		// Non-trap characters leave m_trap null, so the play methods need a RaidTrap.
		if (character is RaidTrap)
		{
			m_trap = (character as RaidTrap);
		}
	}

	public override AudioSource PlayAttackSound(AudioSource source = null)
	{
		return m_characterSoundManager.PlaySound(CollectionAudioKey.Attack, m_trap.Trap, this, source);
	}

	public override AudioSource PlayPokeSound(AudioSource source = null)
	{
		return m_characterSoundManager.PlayPokeSound(m_trap.Trap, CollectionAudioKey.Poke);
	}
}
