/*
 * Controls one AudioMixer channel whose exposed parameter is named after the Channel value. It
 * converts between a 0–1 percentage and decibels and saves the level and mute flag to PlayerPrefs.
 * The mixer's level at construction is kept as both the default and the 100% point.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Audio;

public class VolumeControl
{
    public event System.Action<bool> OnMuteChanged = delegate { };

    public enum Channel
    {
        Master,
        Music,
        SFX,
        DungeonMaster,
        MAX,
    }

    /// <summary>
    /// The level written while muted, and the 0% point of the percentage scale.
    /// </summary>
    private const float ZERO_VOLUME = -80f;

    private Channel m_channel;
    private AudioMixer m_mixer;
    private float m_defaultVolume;
    private float m_volume;
    private string m_key;
    private bool m_isMute;

    public VolumeControl(Channel channel, AudioMixer mixer)
    {
        m_channel = channel;
        m_mixer = mixer;
        m_key = m_channel.ToString();

        m_mixer.GetFloat(m_key, out m_defaultVolume);
        m_volume = m_defaultVolume;
        m_isMute = false;
    }

    public Channel VolumeChannel { get { return m_channel; } }
    public float MaxVolume { get { return m_defaultVolume; } }
    public float Volume { get { return m_volume; } }

    /// <summary>
    /// Linear in decibels and unclamped: with a default of 0 dB, 0.5 gives -40 dB and 1.5 gives +40
    /// dB.
    /// </summary>
    public void SetVolumePercent(float percentage)
    {
        SetVolume(PercentToDecibels(percentage));
    }

    /// <summary>
    /// While muted, this only stores the new level; the mixer stays silent until the channel is
    /// unmuted.
    /// </summary>
    private void SetVolume(float value)
    {
        m_volume = value;
        m_mixer.SetFloat(m_key, m_isMute ? ZERO_VOLUME : m_volume);
    }

    public float GetVolumePercent()
    {
        return DecibelsToPercent(m_volume);
    }

    public void ResetVolume()
    {
        SetVolume(m_defaultVolume);
    }

    /// <summary>
    /// The stored level is kept, so unmuting restores it; OnMuteChanged fires only when the flag
    /// actually changes.
    /// </summary>
    public void Mute(bool isMute)
    {
        bool lastState = m_isMute;
        m_isMute = isMute;

        m_mixer.SetFloat(m_key, m_isMute ? ZERO_VOLUME : m_volume);

        if (lastState != isMute)
        {
            OnMuteChanged.Invoke(isMute);
        }
    }

    public bool GetMute()
    {
        return m_isMute;
    }

    private float DecibelsToPercent(float decibels)
    {
        return (decibels - ZERO_VOLUME) / (m_defaultVolume - ZERO_VOLUME);
    }

    private float PercentToDecibels(float percent)
    {
        return ZERO_VOLUME + (percent * (m_defaultVolume - ZERO_VOLUME));
    }

    public void SaveProfile()
    {
        PlayerPrefs.SetFloat(m_key + "_volume", m_volume);
        PlayerPrefs.SetInt(m_key + "_mute", m_isMute ? 1 : 0);
    }

    /// <summary>
    /// Volume is applied before the mute flag so the mixer ends on the right value; missing keys
    /// fall back to the default level and the current mute state.
    /// </summary>
    public void LoadProfile()
    {
        SetVolume(PlayerPrefs.GetFloat(m_key + "_volume", m_defaultVolume));
        Mute(PlayerPrefs.GetInt(m_key + "_mute", m_isMute ? 1 : 0) > 0);
    }

    public void PostLoadProfile()
    {        
    }
}
