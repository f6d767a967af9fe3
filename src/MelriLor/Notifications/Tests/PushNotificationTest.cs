/*
 * Looks up two Text labels by scene path in Awake, then in Start subscribes to PushNotifications'
 * registration events and asks it to register the device. A received token is shown on screen and
 * compared with the token PushNotifications stored. A mismatch or a registration error is written
 * to the error label.
 */
#pragma warning disable 0618
using UnityEngine;
using UnityEngine.UI;


using MelriLor.Notifications;

namespace MelriLor.Notifications.Tests
{
    public class PushNotificationTest: MonoBehaviour
    {
        Text m_pushTokenText;
        Text m_error;

        void Awake()
        {
            m_pushTokenText = GameObject.Find("Camera/Canvas/Panel/PushToken/Text").GetComponent<Text>();
            m_error = GameObject.Find("Camera/Canvas/Panel/Error").GetComponent<Text>();
        }

        void Start()
        {
            PushNotifications notifications = PushNotifications.Instance;
            // Handlers are attached before RegisterDevice is called, so the result reaches this
            // object.
            notifications.DeviceRegistered += OnDeviceRegistered;
            notifications.DeviceRegistrationError += OnDeviceRegistrationError;
            notifications.RegisterDevice();
        }

        void OnDeviceRegistered(string token)
        {
            Debug.Log("DEVICE REG: " + token);
            m_pushTokenText.text = token;
            Debug.Log("DEVICE REG2: " + m_pushTokenText.text);
            // PushNotifications stores the token before raising DeviceRegistered, so the two
            // should match here.
            if(token != PushNotifications.Instance.PushToken)
            {
                m_error.text = "Error: Push token received doesn't match the token that can be retreived";
            }
        }

        void OnDeviceRegistrationError(string error)
        {
            m_error.text = error;
        }

        void Update()
        {

        }
    }
}
#pragma warning restore 0618
