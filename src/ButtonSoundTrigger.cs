/*
 * Plays sound effects when a DKCButton is pressed and released. Awake subscribes OnButtonPressed
 * and OnButtonReleased to the button's events, and each forwards to a virtual play method that
 * asks the SoundManager from ManagerCollection to play the configured key, so a subclass can
 * change how either sound plays.
 */
using UnityEngine;

public class ButtonSoundTrigger : MonoBehaviour
{
    [SerializeField] private DKCButton button;
    [SerializeField] private SFXAudioKey m_pressSound;
    /// <summary>
    /// Release defaults to UI_Button_Generic, while the press key keeps the enum's default value
    /// unless it is assigned in the inspector or through PressSound.
    /// </summary>
    [SerializeField] private SFXAudioKey m_releaseSound = SFXAudioKey.UI_Button_Generic;

    #region Public properties
    public SFXAudioKey PressSound
    {
        get { return m_pressSound; }
        set { m_pressSound = value; }
    }
    public SFXAudioKey ReleaseSound
    {
        get { return m_releaseSound; }
        set { m_releaseSound = value; }
    }
    #endregion

    #region Initialization
    private void Awake()
    {
        // With no button assigned, this falls back to one on the same GameObject; if none exists
        // there either, nothing is subscribed and no sound plays from button events.
        if (button == null)
        {
            button = gameObject.GetComponent<DKCButton>();
        }

        if (button != null)
        {
            button.OnButtonPressed += OnButtonPressed;
            button.OnButtonReleased += OnButtonReleased;
        }
    }
    #endregion

    #region Button Pressed Methods
    public void OnButtonPressed()
    {
        PlayButtonPressedSound();
    }

    public void OnButtonReleased()
    {
        PlayButtonReleasedSound();        
    }

    public virtual void PlayButtonPressedSound()
    {        
        ManagerCollection.Get<SoundManager>().PlaySoundType(m_pressSound, null, null, false, false, false);
    }

    public virtual void PlayButtonReleasedSound()
    {
        ManagerCollection.Get<SoundManager>().PlaySoundType(m_releaseSound, null, null, false, false, false);
    }
    #endregion
}
