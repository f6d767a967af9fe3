/*
 * Offers push notifications. Opening plays a sound and logs that the dialog was shown. Accepting
 * registers the device, logs the opt-in, turns off the notification prompt trigger and closes the
 * popup.
 */
using UnityEngine;
using UnityEngine.UI;

public class EnableNotificationsPopup : Popup
{
    [SerializeField] private Button m_backButton;

    private void Start()
    {
        ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
        MelriLor.Core.Singleton<Tracking>.Instance.SendPushPermissionsEvent(Tracking.EnableNotifications.PresentedWithDialog);
    }

    public void OnYesClicked()
    {
        MelriLor.Notifications.PushNotifications.Instance.RegisterDevice();
        MelriLor.Core.Singleton<Tracking>.Instance.SendPushPermissionsEvent(Tracking.EnableNotifications.EnablesNotifications);
        ManagerCollection.Get<EnableNotificationsTrigger>().DisableTriggers();
        Close();
    }

    /// <summary>
    /// The back key runs the back button's own onClick handlers, so it acts like tapping that
    /// button. It returns true whether or not the popup is open.
    /// </summary>
    public override bool BackPressed()
    {
        if (IsOpen)
        {
            m_backButton.onClick.Invoke();
        }
        return true;        
    }
}
