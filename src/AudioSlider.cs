/*
 * Binds a volume slider and a mute toggle to one audio channel. Awake copies the channel's current
 * volume and mute state into the controls, and the change handlers write the user's edits back,
 * locking the slider while muted.
 */
using UnityEngine;
using UnityEngine.UI;

public class AudioSlider : MonoBehaviour
{
    [SerializeField] private Slider m_volumeSlider;
    [SerializeField] private Toggle m_muteToggle;
    [SerializeField] private GameObject m_muteIcon;
    [SerializeField] private VolumeControl.Channel m_audioType;
    private VolumeControl m_volumeControl;

    void Awake()
    {
        m_volumeControl = ManagerCollection.Get<AudioManager>().GetChannel(m_audioType);
        m_volumeSlider.value = m_volumeControl.GetVolumePercent();
        m_muteToggle.isOn = m_volumeControl.GetMute();
        m_volumeSlider.interactable = !m_muteToggle.isOn;
    }

    public void OnSliderChanged()
    {
        float newVolume = m_volumeSlider.value;
        // Values below 0.001 are ignored, so dragging the slider to zero leaves the channel at its
        // last nonzero volume.
        if (newVolume >= 0.001f)
        {
            m_volumeControl.SetVolumePercent(newVolume);
        }
    }

    public void OnAudioMuteToggle()
    {
        m_volumeControl.Mute(m_muteToggle.isOn);
        m_volumeSlider.interactable = !m_muteToggle.isOn;
        m_muteIcon.SetActive(m_muteToggle.isOn);
    }
}
