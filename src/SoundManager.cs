/*
 * Plays sound effects from an audio database through pooled AudioSource components, choosing a
 * weighted random clip for each request. Flat sounds use sources added to this object, positional
 * sounds use child objects in a separate 3D pool, and poke sounds use their own small pool.
 * PlaySound is the shared end point for all of them: it picks or reuses a source, sets clip, loop
 * and mixer, and starts playback. Initialise must run first, because CanPlaySounds stays false
 * until the audio manager is fetched, so every call without alwaysPlay returns null until then.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.Audio;

public class SoundManager : MonoBehaviour, IInitialised 
{
    /// <summary>
    /// Pairs a spawned child object with its AudioSource so the object can be moved to a world
    /// position before the source plays.
    /// </summary>
    public struct PlaySoundAtPoint
    {
        public GameObject WorldObject;
        public AudioSource Source;
    }

    [SerializeField]
    private AudioMixerGroup m_defaultMixer;

    [SerializeField]
    private AudioDatabase m_database;

    private AudioManager m_audioManager;

    private List<AudioSource> m_audioSourcePool = new List<AudioSource>();
    /// <summary>
    /// Sources queued by StopSound(AudioSource); GetAudioSource() skips them when looking for a
    /// free source.
    /// </summary>
    private List<AudioSource> m_fadingSources   = new List<AudioSource>();

    private List<PlaySoundAtPoint>  m_3dAudioSourcePool = new List<PlaySoundAtPoint>();

    /// <summary>
    /// Created lazily by GetCharacterPokeAudioSource; index 0 is the primary source.
    /// </summary>
    private List<AudioSource> m_characterPokeSources = new List<AudioSource>();

    /// <summary>
    /// Shared result buffer for GetAudioSource(group), cleared on each call, so a returned list is
    /// only valid until the next call.
    /// </summary>
    private List<AudioSource> m_listCache = new List<AudioSource>();

    public bool CanPlaySounds 
    {
        // False when Initialise has not run, the manager has not finished loading, or sounds are
        // muted.
        get { return m_audioManager != null && m_audioManager.IsLoaded && m_audioManager.SoundsMuted == false; }
    }

    public void Initialise()
    {
        m_audioManager = ManagerCollection.Get<AudioManager>();
    }

    public void Shutdown() {}

    // Play Sounds
    public AudioSource PlaySoundType(SFXAudioKey type, AudioSource source = null, AudioMixerGroup mixer = null, bool overridePrevious = false, bool doLoop = false, bool alwaysPlay = false)
    {
        if (type == SFXAudioKey.None || (alwaysPlay == false && CanPlaySounds == false))
        {
            return null;
        }
        if (m_audioSourcePool != null || source != null)
        {
            AudioDatabase.SFXClipGroup entry = m_database.Find(type);
            if (entry != null)
            {
                AudioClip sound = this.GetRandomSound(entry);
                // A mixer passed by the caller takes priority over the mixer stored in the
                // database entry.
                AudioMixerGroup smixer = mixer != null ? mixer : entry.Mixer;
                return PlaySound(sound, smixer, source, overridePrevious, doLoop, alwaysPlay);
            }
        }
        return null;
    }

    public AudioSource PlaySound(AudioClip sound, AudioMixerGroup mixer, AudioSource audio = null, bool overridePrevious = false, bool doLoop = false, bool alwaysPlay = false)
    {
        if (sound == null || (alwaysPlay == false && CanPlaySounds == false))
        {
            return null;
        }

        // With overridePrevious, a pooled source already playing this same clip is reused, so the
        // clip restarts there instead of layering a second copy.
        if (audio == null && overridePrevious == true)
        {
            audio = FindAudioSource(sound);
        }

        if (audio == null)
        {
            // The loop does not break, so when several sources are idle the last one in the pool
            // is chosen.
            for (int i = 0; i < m_audioSourcePool.Count; ++i)
            {
                if (m_audioSourcePool[i].isPlaying == false)
                {
                    audio = m_audioSourcePool[i];
                }
            }

            if (audio == null)
            {
                audio = this.gameObject.AddComponent<AudioSource>();
                m_audioSourcePool.Add(audio);
            }
        }

        // Pitch is reset because pooled and caller-supplied sources may still carry a pitch set by
        // earlier use.
        audio.pitch = 1.0f;
        audio.clip = sound;
        audio.loop = doLoop;
        audio.outputAudioMixerGroup = mixer == null ? m_defaultMixer : mixer;

        if (audio.loop == true)
        {
            // An inactive object cannot start playback, so the loop is flagged with playOnAwake
            // and starts when the object becomes active.
            if (audio.gameObject.activeInHierarchy == true)
            {
                audio.Play();
            }
            else
            {
                audio.playOnAwake = true;
            }
        }
        else
        {
            audio.PlayOneShot(audio.clip);
        }

        return audio;
    }

    /// <summary>
    /// For a spatial source, hearing is the squared distance raised to -0.602; at sqrDistance 100
    /// this gives about 0.063, which is above zero. Non-spatial sources count as audible only when
    /// a listener exists.
    /// </summary>
    private bool CanHearAudioSource(AudioSource audio)
    {
        if (audio.spatialBlend > 0.0f)
        {
            float sqrDistance = (audio.transform.position - m_audioManager.AudioListener.transform.position).sqrMagnitude;
            float hearing = Mathf.Pow(sqrDistance, -0.602f);

            return hearing > 0.0f;
        }
        else
        {
            if (m_audioManager.AudioListener == null)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns the first pooled source that is currently playing the given clip, or null if none
    /// is.
    /// </summary>
    private AudioSource FindAudioSource(AudioClip sound)
    {
        for (int i = 0; i < m_audioSourcePool.Count; ++i)
        {
            if (m_audioSourcePool[i].isPlaying && m_audioSourcePool[i].clip == sound)
            {
                return m_audioSourcePool[i];
            }
        }

        return null;
    }

    /// <summary>
    /// Returns the first source that is idle and not queued for fading; if none qualifies, it
    /// creates a new one and adds it to the pool.
    /// </summary>
    private AudioSource GetAudioSource()
    {
        for (int index = 0; index < m_audioSourcePool.Count; ++index)
        {
            if (m_audioSourcePool[index].isPlaying == false && m_fadingSources.Contains(m_audioSourcePool[index]) == false)
            {
                return m_audioSourcePool[index];
            }
        }

        AudioSource source = CreateNewAudioSource();
        m_audioSourcePool.Add(source);

        return source;
    }

    /// <summary>
    /// Does not add the source to any pool; each caller adds it to the list it manages.
    /// </summary>
    private AudioSource CreateNewAudioSource()
    {
        AudioSource newSource = this.gameObject.AddComponent<AudioSource>();
        newSource.playOnAwake = false;
        newSource.outputAudioMixerGroup = m_defaultMixer;
        return newSource;
    }

    public AudioSource Play3DSoundType(SFXAudioKey type, AudioSource source, bool overridePrevious = false, bool doLoop = false)
    {
        if (type == SFXAudioKey.None)
        {
            // The passed source is returned unchanged, which can be null, and nothing is played.
            return source;
        }

        if (source == null)
        {
            // A reused 3D source keeps the position from its last use, because this overload does
            // not move it.
            PlaySoundAtPoint soundSource = Get3DAudioSource();
            source = soundSource.Source;
        }

        if (source != null)
        {
            AudioDatabase.SFXClipGroup entry = m_database.Find(type);
            if (entry != null)
            {
                AudioClip sound = GetRandomSound(entry);
                return PlaySound(sound, entry.Mixer, source, overridePrevious, doLoop);
            }
        }

        return null;
    }

    public AudioSource Play3DSoundType(SFXAudioKey type, Vector3 worldPositon, bool overridePrevious = false, bool doLoop = false)
    {
        if (type == SFXAudioKey.None)
        {
            return null;
        }

        AudioDatabase.SFXClipGroup entry = m_database.Find(type);
        if (entry == null)
        {
            return null;
        }

        PlaySoundAtPoint soundSource = Get3DAudioSource();
        // The pooled object is moved before playback so the sound starts at the requested point.
        soundSource.WorldObject.transform.position = worldPositon;

        AudioClip sound = this.GetRandomSound(entry);
        return PlaySound(sound, entry.Mixer, soundSource.Source, overridePrevious, doLoop);
    }

    public PlaySoundAtPoint Get3DAudioSource()
    {
        for (int i = 0; i < m_3dAudioSourcePool.Count; ++i)
        {
            if (m_3dAudioSourcePool[i].Source.isPlaying == false)
            {
                return m_3dAudioSourcePool[i];
            }
        }

        // A new positional source uses fully 3D blending, linear rolloff to 600 units, and no
        // doppler shift.
        GameObject newWorldAudioSource = new GameObject("3DSound");
        newWorldAudioSource.transform.parent = this.transform;
        AudioSource source = newWorldAudioSource.AddComponent<AudioSource>();
        source.outputAudioMixerGroup = m_defaultMixer;
        source.rolloffMode = AudioRolloffMode.Linear;
        source.maxDistance = 600;
        source.spatialBlend = 1.0f;
        source.dopplerLevel = 0.0f;
        source.playOnAwake = false;

        PlaySoundAtPoint structure = new PlaySoundAtPoint();
        structure.Source = source;
        structure.WorldObject = newWorldAudioSource;

        m_3dAudioSourcePool.Add(structure);

        return structure;
    }

    // Stop Sound
    public void StopSound(SFXAudioKey value, float fadeTime = 0.0f)
    {
        AudioDatabase.SFXClipGroup group = m_database.Find(value);
        if (group == null)
        {
            return;
        }
        // Matches the group's clips against pooled sources that are playing; a nonzero fadeTime
        // only queues each match for fading and does not stop it here.
        List<AudioSource> sources = GetAudioSource(group);
        for(int i = 0; i < sources.Count; ++i)
        {
            if (fadeTime == 0.0f)
            {
                sources[i].Stop();
            }
            else
            {
                StopSound(sources[i]);
            }
        }
    }

    /// <summary>
    /// This only records the source in m_fadingSources; it does not stop or change the source
    /// itself.
    /// </summary>
    public void StopSound(AudioSource audioSource)
    {
        m_fadingSources.Add(audioSource);
    }

    public void ClearSounds()
    {
        // Stops the fading and flat pools only. Sources in the 3D and poke pools keep playing, and
        // m_fadingSources keeps its entries.
        if (m_fadingSources != null)
        {
            for (int i = 0; i < m_fadingSources.Count; ++i)
            {
                m_fadingSources[i].Stop();
            }
        }
        if (m_audioSourcePool != null)
        {
            for (int i = 0; i < m_audioSourcePool.Count; ++i)
            {
                m_audioSourcePool[i].Stop();
            }
        }
    }

    public AudioClip GetRandomSound(AudioDatabase.SFXClipGroup group)
    {
        // A null pair, for example from an empty clip list, leads to a null clip, which PlaySound
        // then rejects.
        AudioDatabase.ClipPair pair = WeightUtil.GetRandom<AudioDatabase.ClipPair>(group.ClipList);
        if (pair == null)
        {
            return null;
        }

        ++pair.PlayCount;
        // When the picked clip's count goes past the threshold, every clip in the group is reset
        // to zero, including the one just picked, so all counts start over together.
        if (pair.PlayCount > AudioDatabase.AudioClipGroup<SFXAudioKey>.PlayCountThreashold)
        {
            for (int i = group.ClipList.Count - 1; i >= 0; --i)
            {
                group.ClipList[i].PlayCount = 0;
            }
        }

        return pair.Clip;
    }

    public AudioSource PlayPokeSound(SFXAudioKey key,  AudioMixerGroup mixerGroup = null, bool canPlayMultiple = false)
    {
        AudioSource audioSource = GetCharacterPokeAudioSource(canPlayMultiple); 
        // If the source is still busy, which happens when canPlayMultiple is false and the primary
        // source is playing, nothing plays and null is returned.
        if (audioSource != null && audioSource.isPlaying == false)
        {
           return PlaySoundType(key, audioSource, mixerGroup);
        }

        return null;
    }

    public AudioSource PlayPokeSound(AudioClip sound, AudioMixerGroup mixerGroup = null, bool canPlayMultiple = false)
    {
        AudioSource audioSource = GetCharacterPokeAudioSource(canPlayMultiple);
        if (audioSource != null && audioSource.isPlaying == false)
        {
            return PlaySound(sound, mixerGroup, audioSource);
        }

        return null;
    }

    public List<AudioSource> GetAudioSource(AudioDatabase.SFXClipGroup group)
    {
        m_listCache.Clear();

        for (int i = 0; i < m_audioSourcePool.Count; ++i)
        {
            // A source is added once for each group entry whose clip it is playing, so a clip
            // listed twice in the group adds the same source twice.
            for (int j = 0; j < group.ClipList.Count; ++j)
            {
                AudioClip clip = group.ClipList[j].Clip;
                if(m_audioSourcePool[i].clip == clip && m_audioSourcePool[i].isPlaying)
                {
                    m_listCache.Add(m_audioSourcePool[i]);
                }
            }
        }
        return m_listCache;
    }

    public void StopAllPokeSounds()
    {
        for (int i = 0; i < m_characterPokeSources.Count; ++i)
        {
            m_characterPokeSources[i].Stop();
        }
    }

    /// <summary>
    /// Without canPlayMultiple, the primary source is returned even while busy. With it, the first
    /// idle later source is chosen, or a new one is created. Example: [busy, busy, idle] returns
    /// index 2, while [busy, busy] creates and returns a third source.
    /// </summary>
    private AudioSource GetCharacterPokeAudioSource(bool canPlayMultiple)
    {
        AudioSource audioSource = null;
        if (m_characterPokeSources.Count == 0)
        {
            audioSource = CreateNewAudioSource();
            m_characterPokeSources.Add(audioSource);
        }
        else
        {
            audioSource = m_characterPokeSources[0];
        }
       
        if (audioSource.isPlaying == true && canPlayMultiple == true)
        {
            for (int i = 1; i < m_characterPokeSources.Count; ++i)
            {
                if (m_characterPokeSources[i].isPlaying == false)
                {
                    audioSource = m_characterPokeSources[i];
                    break;
                }
            }
            if (audioSource.isPlaying == true)
            {
                audioSource = CreateNewAudioSource();
                m_characterPokeSources.Add(audioSource);
            }
        }
        return audioSource;
    }
}
