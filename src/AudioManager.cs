using System;
using UnityEngine;
using UnityEngine.Audio;

/// <summary>
/// Owns one VolumeControl per mixer channel and keeps their levels and mute flags in the profile.
/// Sounds and music stay silent until the profile has been loaded.
/// </summary>
public class AudioManager : MonoBehaviour, IInitialised, IProfileDelegate
{
    /// <summary>
    /// Raised with the new flag when the Music channel is muted or unmuted.
    /// </summary>
    public event Action<bool> OnMusicMuteChanged = delegate { };

    [SerializeField]
    private AudioMixer m_mixer;

    private VolumeControl[] m_channels;
    private AudioListener m_audioListener;
    private bool m_isLoaded;

    public bool IsLoaded { get { return m_isLoaded; } }

    public bool SoundsMuted { get { return GetChannel(VolumeControl.Channel.SFX).GetMute(); } }

    public bool MusicMuted { get { return GetChannel(VolumeControl.Channel.Music).GetMute(); } }

    /// <summary>
    /// The scene's listener, looked up again once the cached one is destroyed.
    /// </summary>
    public AudioListener AudioListener
    {
        get
        {
            if (m_audioListener == null)
            {
                m_audioListener = FindObjectOfType<AudioListener>();
            }

            return m_audioListener;
        }
    }

    #region IInitialised
    public void Initialise()
    {
        m_channels = new VolumeControl[(int)VolumeControl.Channel.MAX];
        for (int i = 0; i < m_channels.Length; i++)
        {
            m_channels[i] = new VolumeControl((VolumeControl.Channel)i, m_mixer);
        }

        GetChannel(VolumeControl.Channel.Music).OnMuteChanged += MusicMuteChanged;
    }

    public void Shutdown()
    {
        GetChannel(VolumeControl.Channel.Music).OnMuteChanged -= MusicMuteChanged;
    }
    #endregion

    public VolumeControl GetChannel(VolumeControl.Channel channel)
    {
        return m_channels[(int)channel];
    }

    private void MusicMuteChanged(bool isMuted)
    {
        OnMusicMuteChanged(isMuted);
    }

    #region IProfileDelegate
    public string Id { get { return GetType().Name; } }

    public void SaveProfile()
    {
        for (int i = 0; i < m_channels.Length; i++)
        {
            m_channels[i].SaveProfile();
        }
    }

    public void LoadProfile()
    {
        for (int i = 0; i < m_channels.Length; i++)
        {
            m_channels[i].LoadProfile();
        }

        m_isLoaded = true;
    }

    public void PostLoadProfile()
    {
        for (int i = 0; i < m_channels.Length; i++)
        {
            m_channels[i].PostLoadProfile();
        }
    }
    #endregion
}
