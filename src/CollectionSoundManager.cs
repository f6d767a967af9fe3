/*
 * Plays per-collectable sounds for characters, traps and spell cards by looking up a clip group in
 * a database keyed by the collectable's definition ID and an audio key. Each play path narrows its
 * input to that ID, then either redirects to an SFX key handled by SoundManager or picks a
 * weighted random clip from the group and plays it through an AudioProducer, a pooled 3D source or
 * a 2D source. Initialise must run first to fetch the SoundManager, and LoadData must run to fill
 * the database, before any play method is called. GetRandomSound keeps per-clip play counts that
 * are reset together once one passes a threshold.
 */
using Clicker.Core;
using MelriLor.Core;
using UnityEngine;
using UnityEngine.Audio;

public class CollectionSoundManager : SingletonInstance<CollectionSoundManager>, IInitialised, IDataLoadable {
    [SerializeField] private AudioMixerGroup m_globalAttackAudioMixer;
    private SoundManager m_soundManager;
    /// <summary>
    /// Filled by LoadData; every lookup by collection ID and audio key goes through it.
    /// </summary>
    private CollectionAudioDatabase m_database;

    private AudioSource m_globalAudioSource;

    public void Initialise() {
        m_soundManager = ManagerCollection.Get<SoundManager>();
    }

    public void Shutdown() {
    }

    /// <summary>
    /// Returns null without playing when the character is missing or is in an environment other
    /// than the current one; otherwise it plays by the character definition's ID.
    /// </summary>
    public AudioSource PlaySound(CollectionAudioKey key, Character character, AudioProducer caller = null, AudioSource source = null) {

        if(character == null || character.EnvironmentIndex != EnvironmentManager.CurrentEnvironmentIndex) {
            return null;
        }

        return PlaySound(key, character.Definition.ID, caller, source);
    }

    /// <summary>
    /// Same environment gate as the character overload, applied to the trap's own environment
    /// index.
    /// </summary>
    public AudioSource PlaySound(CollectionAudioKey key, Trap trap, AudioProducer caller = null, AudioSource source = null) {

        if(trap == null || trap.EnvironmentIndex != EnvironmentManager.CurrentEnvironmentIndex) {
            return null;
        }

        return PlaySound(key, trap.Definition.ID, caller, source);
    }

    /// <summary>
    /// Unlike the character and trap overloads, spell cards get no environment check, only a null
    /// check.
    /// </summary>
    public AudioSource PlaySound(CollectionAudioKey key, SpellCard spellCard, AudioProducer caller = null, AudioSource source = null) {
        if(spellCard == null) {
            return null;
        }
        return PlaySound(key, spellCard.Definition.ID, caller, source);
    }

    /// <summary>
    /// Shared path for the three public PlaySound overloads. Returns null when the database has no
    /// group for this ID and key. A redirect group plays its SFX key through SoundManager and
    /// ignores the caller; otherwise a random clip goes to the caller if one is given, else to
    /// SoundManager.
    /// </summary>
    private AudioSource PlaySound(CollectionAudioKey key, string collectionID, AudioProducer caller = null, AudioSource source = null) {
        CollectionAudioDefinition.CollectionClipGroup group = m_database.Find(collectionID, key);
        if(group == null) {
            return null;
        }

        // If this group just wants to use a sound from the SFX database, then redirect this audio request to that database instead
        if(group.RedirectSoundKey != SFXAudioKey.None) {
            return m_soundManager.PlaySoundType(group.RedirectSoundKey, source);
        }

        AudioClip clip = GetRandomSound(group);

        if(caller != null) {
            return caller.PlaySound(clip, group.Mixer, source);
        }
        
        return m_soundManager.PlaySound(clip, group.Mixer, source); //play a 2D sound
    }

    /// <summary>
    /// Plays nothing while m_globalAudioSource is still playing. There is no environment check
    /// here. A group with an empty ClipList returns null even if it has a redirect key, because the
    /// count check comes before the redirect check.
    /// </summary>
    public AudioSource PlayPokeSound(Character character, CollectionAudioKey pokeType = CollectionAudioKey.Poke, bool canPlayMultiple = false) {
        if(character == null || (m_globalAudioSource != null && m_globalAudioSource.isPlaying))
        {
            return null;
        }

        CollectionAudioDefinition definition = m_database.GetDefinitionByStringId(character.Definition.ID);

        if(definition == null)
            return null;

        CollectionAudioDefinition.CollectionClipGroup group = definition.GetClipGroup(pokeType);
        
        if(group == null || group.ClipList.Count == 0)
        {
            return null;
        }

        // If this group just wants to use a sound from the SFX database, then redirect this audio request to that database instead
        if(group.RedirectSoundKey != SFXAudioKey.None)
        {
            return m_soundManager.PlayPokeSound(group.RedirectSoundKey, null, false);
        }

        var clip = GetRandomSound(group);

        // For a non-Poke key such as Attack, the clip comes from that key's group but the mixer
        // comes from the Poke group when one exists; for example an Attack played as a poke routes
        // through the Poke group's mixer, and without a Poke group the Attack group's own mixer is
        // used.
        var groupToUse                  = group;
        if(pokeType != CollectionAudioKey.Poke)
        {
            var pokeGoup = definition.GetClipGroup(CollectionAudioKey.Poke);
            if(pokeGoup != null)
            {
                groupToUse = pokeGoup;
            }
        }

        return m_soundManager.PlayPokeSound(clip, groupToUse.Mixer, canPlayMultiple);
    }

    /// <summary>
    /// Same flow as the character overload, plus fallbackToPoke: when the definition is missing, or
    /// the requested group is missing or empty, and the key is not Poke, it retries with Poke. The
    /// retry may play a sound, but this call still returns null.
    /// </summary>
    public AudioSource PlayPokeSound(Trap trap, CollectionAudioKey pokeType = CollectionAudioKey.Poke, bool canPlayMultiple = false, bool fallbackToPoke = false) {
        if(trap == null || (m_globalAudioSource != null && m_globalAudioSource.isPlaying))
        {
            return null;
        }

        CollectionAudioDefinition definition = m_database.GetDefinitionByStringId(trap.Definition.ID);

        if(definition == null)
        {
            // The retry passes Poke, so the pokeType != Poke test stops it from recursing a second
            // time.
            if(fallbackToPoke && pokeType != CollectionAudioKey.Poke)
            {
                PlayPokeSound(trap, CollectionAudioKey.Poke, canPlayMultiple, fallbackToPoke);
            }
            return null;
        }

        CollectionAudioDefinition.CollectionClipGroup group = definition.GetClipGroup(pokeType);

        if(group == null || group.ClipList.Count == 0)
        {
            if(fallbackToPoke && pokeType != CollectionAudioKey.Poke)
            {
                PlayPokeSound(trap, CollectionAudioKey.Poke, canPlayMultiple, fallbackToPoke);
            }
            return null;
        }

        // If this group just wants to use a sound from the SFX database, then redirect this audio request to that database instead
        if(group.RedirectSoundKey != SFXAudioKey.None) {
            return m_soundManager.PlayPokeSound(group.RedirectSoundKey, null, canPlayMultiple);
        }

        var clip = GetRandomSound(group);

        var groupToUse = group;
        if(pokeType != CollectionAudioKey.Poke)
        {
            var pokeGoup = definition.GetClipGroup(CollectionAudioKey.Poke);
            if(pokeGoup != null)
            {
                groupToUse = pokeGoup;
            }
        }

        return m_soundManager.PlayPokeSound(clip, groupToUse.Mixer, canPlayMultiple);
    }

    /// <summary>
    /// playAsPoke picks the poke path, gated on the global source and preferring the Poke mixer, or
    /// the plain PlaySound path with its environment check. Collectables that are neither Character
    /// nor Trap play nothing.
    /// </summary>
    public void PlayAttackSoundForCollectable(ICollectable collectable, bool playAsPoke) {
        if(collectable is Character) {
            if(playAsPoke)
            {
                PlayPokeSound(collectable as Character, CollectionAudioKey.Attack, false);
            }
            else
            {
                PlaySound(CollectionAudioKey.Attack, collectable as Character);
            }
        } else if(collectable is Trap) {
            if(playAsPoke)
            {
                PlayPokeSound(collectable as Trap, CollectionAudioKey.Attack);
            }
            else
            {
                PlaySound(CollectionAudioKey.Attack, collectable as Trap);
            }
        }
    }

    /// <summary>
    /// WeightUtil.GetRandom picks one ClipPair from the group's list, and a null pick returns a
    /// null clip. Each pick adds one to that clip's PlayCount; once it passes the threshold every
    /// clip in the group is reset to zero, so with a threshold of 3 the fourth pick of one clip
    /// clears all counts.
    /// </summary>
    public AudioClip GetRandomSound(CollectionAudioDefinition.CollectionClipGroup group) {
        AudioDatabase.ClipPair clipPair = WeightUtil.GetRandom(group.ClipList);
        if(clipPair == null)
            return null;
        clipPair.PlayCount++;
        if(clipPair.PlayCount > AudioDatabase.AudioClipGroup<SFXAudioKey>.PlayCountThreashold) {
            for(int index = group.ClipList.Count - 1; index >= 0; --index) {
                group.ClipList[index].PlayCount = 0;
            }
        }

        return clipPair.Clip;
    }

    public void LoadData(IDataLoader loader) {
        // Loads the database asset from this path; it has to happen before any play method runs.
        m_database = loader.Load<CollectionAudioDatabase>("Data/CollectionAudioDatabase");
    }

    /// <summary>
    /// Returns the source played on, or the given source unchanged for the None key. With no source
    /// given it uses the Source of a pooled 3D entry without moving it. Returns null when no source
    /// is available or the character has no group. character must be non-null, as its definition ID
    /// is read without a check.
    /// </summary>
    public AudioSource Play3DSoundType(CollectionAudioKey type, Character character, AudioSource source, bool overridePrevious = false, bool doLoop = false) {
        if(type == CollectionAudioKey.None) {
            return source;
        }

        if(source == null) {
            source = m_soundManager.Get3DAudioSource().Source;
        }

        if(source == null) {
            return null;
        }

        CollectionAudioDefinition.CollectionClipGroup group = m_database.Find(character.Definition.ID, type);
        if(group == null) {
            return null;
        }

        // If this group just wants to use a sound from the SFX database, then redirect this audio request to that database instead
        if(group.RedirectSoundKey != SFXAudioKey.None) {
            // overridePrevious and doLoop are passed on in both branches.
            m_soundManager.Play3DSoundType(group.RedirectSoundKey, source, overridePrevious, doLoop);
        } else {
            AudioClip clip = GetRandomSound(group);
            m_soundManager.PlaySound(clip, group.Mixer, source, overridePrevious, doLoop);
        }

        return source;
    }

    /// <summary>
    /// Plays a character's sound at a world position. It returns before taking a source from the
    /// pool when the character is missing, is outside the current environment or has no group for
    /// key.
    /// </summary>
    public void PlaySoundAtPoint(CollectionAudioKey key, Character character, Vector3 position, AudioProducer caller = null, AudioSource source = null) {
        if(character == null || character.EnvironmentIndex != EnvironmentManager.CurrentEnvironmentIndex) {
            return;
        }

        CollectionAudioDefinition.CollectionClipGroup group = m_database.Find(character.Definition.ID, key);
        if(group == null) {
            return;
        }

        // Without a source of its own, the sound plays from a pooled 3D source moved to the point.
        if(source == null) {
            SoundManager.PlaySoundAtPoint playAtPoint = m_soundManager.Get3DAudioSource();
            playAtPoint.WorldObject.transform.position = position;
            source = playAtPoint.Source;
        }

        // If this group just wants to use a sound from the SFX database, then redirect this audio request to that database instead
        if(group.RedirectSoundKey != SFXAudioKey.None) {
            // The redirect branch ignores caller and plays the SFX key on the positioned source.
            m_soundManager.Play3DSoundType(group.RedirectSoundKey, source);
        } else {
            AudioClip clip = GetRandomSound(group);

            if(caller != null) {
                caller.PlaySound(clip, group.Mixer, source);
            } else {
                m_soundManager.PlaySound(clip, group.Mixer, source);
            }
        }
    }
}
