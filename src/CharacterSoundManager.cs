using Clicker.Core;
using UnityEngine;
using UnityEngine.Audio;

public class CharacterSoundManager : SingletonInstance<CharacterSoundManager>, IInitialised {

    [SerializeField] private AudioMixerGroup m_globalAttackAudioMixer;
    
    private SoundManager m_soundManager;

    /// <note>
    /// Used for poke sounds and attack sounds to play the poke sound to ensure it doesn't blend with
    /// the attack sounds. This also does not allow both the player poke and the AI poke to play which
    /// could cause a lot of loud noise in a given frame.
    /// </note>
    private AudioSource m_globalAudioSource;

    public void Initialise() {
        m_soundManager = ManagerCollection.Get<SoundManager>();
    }

    public void Shutdown() {
    }

    /// <summary>
    /// Sounds for characters in another environment are dropped; a null character always plays.
    /// </summary>
    public void PlaySound(SFXAudioKey sound, ISpellTarget character, AudioProducer caller, AudioSource source = null) {
        // if we pass in a character, check if they're on our current dungeon
        if(character != null && character.EnvironmentIndex != EnvironmentManager.CurrentEnvironmentIndex) {
            return;
        }

        if(caller != null) {
            caller.PlaySound(sound, source);
        } else {
            m_soundManager.PlaySoundType(sound, source);
        }
    }

    public void PlayPokeSound(Character character) {
        // Poke and attack share m_globalAudioSource, so nothing new starts while the last one is
        // still playing, avoiding stacked noise in one frame.
        if(character == null || (m_globalAudioSource != null && m_globalAudioSource.isPlaying))
            return;

        var characterVisuals = ManagerCollection.Get<CharacterManager>().FindVisualsFromDefinition(character.Definition);

        if(characterVisuals == null)
            return;

        PlayPokeSound(characterVisuals.PokeSound);
    }

    public void PlayAttackSound(Character character) {
        if(character == null || (m_globalAudioSource != null && m_globalAudioSource.isPlaying))
        {
            return;
        }

        var characterVisuals = ManagerCollection.Get<CharacterManager>().FindVisualsFromDefinition(character.Definition);

        if(characterVisuals == null)
        {
            return;
        }

        m_globalAudioSource = m_soundManager.PlayPokeSound(characterVisuals.AttackSound, m_globalAttackAudioMixer, false);
    }

    public void PlayPokeSound(Trap trap)
    {
        if(trap == null || (m_globalAudioSource != null && m_globalAudioSource.isPlaying))
        {
            return;
        }
        var trapVisaulDef = trap.Visuals;

        if(trapVisaulDef != null)
        {
            m_globalAudioSource = m_soundManager.PlayPokeSound(trapVisaulDef.PokeSound, m_globalAttackAudioMixer, false);
        }
    }

    public void PlayAttackSound(Trap trap)
    {
        if(trap == null || (m_globalAudioSource != null && m_globalAudioSource.isPlaying))
        {
            return;
        }
        var trapVisaulDef = trap.Visuals;

        if (trapVisaulDef != null)
        {
            m_globalAudioSource = m_soundManager.PlayPokeSound(trapVisaulDef.AttackSound, m_globalAttackAudioMixer, false);
        }
    }

    /// <summary>
    /// This overload neither checks nor stores m_globalAudioSource, so it is not blocked by a
    /// playing attack sound.
    /// </summary>
    public void PlayPokeSound(SFXAudioKey sound) {
        m_soundManager.PlayPokeSound(sound, null, false);
    }

    public void PlayAttackSoundForCollectable(ICollectable collectable) {
        if(collectable is Character) {
            PlayAttackSound(collectable as Character);
        } else if(collectable is Trap) {
            PlayAttackSound(collectable as Trap);
        }
    }
}
