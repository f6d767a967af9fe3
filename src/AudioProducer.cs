/*
 * Plays sound effects and raw clips for one object, drawing 2D AudioSources from a pool that grows
 * on its container object and is configured from a template source. Every play method first checks
 * the enabled flag, then picks a source (the caller's, or an idle pooled one) and hands the actual
 * playback to SoundManager. Positional calls instead borrow a 3D source from SoundManager, copy
 * the template onto it and move its object. StopAllSounds, AllSoundsFinished and the mute methods
 * act only on the pool, so caller-supplied sources and borrowed 3D sources are outside their
 * reach.
 */
using UnityEngine;
using UnityEngine.Audio;
using System.Collections.Generic;
using UnityEngine.EventSystems;

public class AudioProducer : MonoBehaviour
{
    [SerializeField]
    private AudioSource m_audioSourceTemplate;

    [SerializeField]
    private GameObject m_audioSourceContainer;

    [SerializeField]
    private bool m_soundEnabled = true;
    public bool SoundsEnabled
    {
        get
        {
            return m_soundEnabled;
        }
        set
        {
            m_soundEnabled = value;
        }
    }

    float m_defaultVolume;
    List<AudioSource> m_audioSourcePool = new List<AudioSource>();



    #region AudioProducer Functions

    /// <summary>
    /// The template's volume becomes the level every pooled source is given by CopyAudioSource and
    /// restored to on unmute; without a template it stays 0.
    /// </summary>
    void Awake()
    {
        if (m_audioSourceTemplate != null)
        {
            m_defaultVolume = m_audioSourceTemplate.volume;
        }
    }

    /// <summary>
    /// Stops pooled sources so nothing keeps sounding while this component is disabled.
    /// </summary>
    void OnDisable()
    {
        StopAllSounds();
    }

    public void StopAllSounds()
    {
        for (int i = 0; i < m_audioSourcePool.Count; i++)
        {
            if (m_audioSourcePool[i].isPlaying)
            {
                m_audioSourcePool[i].Stop();
            }
        }
    }

    public bool AllSoundsFinished()
    {
        for (int i = 0; i < m_audioSourcePool.Count; i++)
        {
            AudioSource audioSource = m_audioSourcePool[i];

            // A source counts as still running only while it reports playing and its time is below
            // its clip's length.
            if (audioSource.isPlaying && audioSource.time < audioSource.clip.length)
            {
                return false;
            }
        }

        return true;
    }

    #endregion


    #region Play Sound Functions
    public void PlaySound(SFXAudioKey audio)
    {
        PlaySound(audio, null);
    }
    /// <summary>
    /// The loop flag passed on is the chosen source's current loop setting.
    /// </summary>
    public void PlaySound(SFXAudioKey audio, AudioSource audioSource)
    {
        if (!m_soundEnabled)
        {
            return;
        }
        AudioSource source = audioSource;
        if (source == null)
        {
            source = GetAudioSource();
        }
        ManagerCollection.Get<SoundManager>().PlaySoundType(audio, source, null, false, source.loop, false);
    }

    public void PlaySound(SFXAudioKey audio, bool loopAudio, bool alwaysPlay = false)
    {
        if (!m_soundEnabled)
        {
            return;
        }
        AudioSource source = GetAudioSource();
        ManagerCollection.Get<SoundManager>().PlaySoundType(audio, source, null, false, loopAudio, alwaysPlay);
    }

    public void PlaySoundAtPoint(SFXAudioKey audio, Vector3 position, int environmentIndex)
    {
        // Skipped when the given environment is not the one currently shown, as well as when sound
        // is disabled.
        if (!m_soundEnabled || environmentIndex != EnvironmentManager.CurrentEnvironmentIndex)
        {
            return;
        }

        SoundManager.PlaySoundAtPoint playAtPoint = ManagerCollection.Get<SoundManager>().Get3DAudioSource();
        // The borrowed 3D source is reset from the template on each call, so the fields
        // CopyAudioSource writes don't carry over from its previous use.
        CopyAudioSource(m_audioSourceTemplate, playAtPoint.Source);
        playAtPoint.WorldObject.transform.position = position;
        ManagerCollection.Get<SoundManager>().Play3DSoundType(audio, playAtPoint.Source, false, playAtPoint.Source.loop);
    }

    public void PlaySoundAtPoint(CollectionAudioKey key, Character character, Vector3 position)
    {
        // Same check as above, but the environment comes from the character.
        if (!m_soundEnabled || character.EnvironmentIndex != EnvironmentManager.CurrentEnvironmentIndex)
        {
            return;
        }

        SoundManager.PlaySoundAtPoint playAtPoint = ManagerCollection.Get<SoundManager>().Get3DAudioSource();
        CopyAudioSource(m_audioSourceTemplate, playAtPoint.Source);
        playAtPoint.WorldObject.transform.position = position;
        ManagerCollection.Get<CollectionSoundManager>().Play3DSoundType(key, character, playAtPoint.Source, false, playAtPoint.Source.loop);
    }

    public AudioSource PlaySound(AudioClip audio)
    {
        return PlaySound(audio, null, null);
    }

    /// <summary>
    /// Returns null when sound is disabled; otherwise whatever SoundManager.PlaySound returns for
    /// the chosen source.
    /// </summary>
    public AudioSource PlaySound(AudioClip audio, AudioMixerGroup mixer, AudioSource audioSource)
    {
        if (!m_soundEnabled)
        {
            return null;
        }
        AudioSource source = audioSource;
        if (source == null)
        {
            source = GetAudioSource();
        }
        return ManagerCollection.Get<SoundManager>().PlaySound(audio, mixer, source, false, source.loop, false);
    }

    public void PlaySound(AudioClip audio, AudioMixerGroup mixer, bool loopAudio, bool alwaysPlay = false)
    {
        if (!m_soundEnabled)
        {
            return;
        }
        AudioSource source = GetAudioSource();
        ManagerCollection.Get<SoundManager>().PlaySound(audio, mixer, source, false, loopAudio, alwaysPlay);
    }
    #endregion

    #region AudioSource Management
    /// <summary>
    /// Reuses the first pooled source that isn't playing; a new component is added only when all
    /// are busy, so the pool grows to the peak number of overlapping sounds and never shrinks.
    /// </summary>
    AudioSource GetAudioSource()
    {
        //Search for an existing, unused, audio source...
        for(int i = 0; i < m_audioSourcePool.Count; i++)
        {
            if(!m_audioSourcePool[i].isPlaying)
            {
                return m_audioSourcePool[i];
            }
        }

        //Or make a new one...
        AudioSource newAudioSource = m_audioSourceContainer.AddComponent<AudioSource>();
        CopyAudioSource(m_audioSourceTemplate, newAudioSource);
        m_audioSourcePool.Add(newAudioSource);
        return newAudioSource;
    }

    void CopyAudioSource(AudioSource template, AudioSource target)
    {
        target.playOnAwake = template.playOnAwake;
        target.outputAudioMixerGroup = template.outputAudioMixerGroup;
        // Volume comes from the cached default rather than the template, so a source added while
        // ToggleMute(true) is in effect starts audible.
        target.volume = m_defaultVolume;
        target.dopplerLevel = template.dopplerLevel;
        target.rolloffMode = template.rolloffMode;
        target.minDistance = template.minDistance;
        target.maxDistance = template.maxDistance;
        target.reverbZoneMix = template.reverbZoneMix;
        target.SetCustomCurve(AudioSourceCurveType.CustomRolloff, template.GetCustomCurve(AudioSourceCurveType.CustomRolloff));
        target.spread = template.spread;
        target.spatialBlend = template.spatialBlend;
        target.loop = template.loop;
    }

    #endregion
    #region MuteSounds
    public void Mute()
    {
        ToggleMute(true);
    }

    public void UnMute()
    {
        ToggleMute(false);
    }

    /// <summary>
    /// Only sources already in the pool are changed; muting is not remembered, so later sources and
    /// unmute both use m_defaultVolume.
    /// </summary>
    public void ToggleMute(bool muted)
    {
        for(int i = 0; i < m_audioSourcePool.Count; i++)
        {
            if(muted)
            {
                m_audioSourcePool[i].volume = 0;
            }
            else
            {
                m_audioSourcePool[i].volume = m_defaultVolume;
            }
        }
    }


    #endregion
}
