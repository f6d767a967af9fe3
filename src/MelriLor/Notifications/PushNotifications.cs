using System;
using UnityEngine;
using MelriLor.Core;
using MelriLor.Notifications.Platform;
using MelriLor.Notifications.Component;

namespace MelriLor.Notifications
{
    class PushNotifications
    {
        static PushNotifications s_instance;

        IPushNotificationsPlatform m_notificationsPlatform;

        public event Action<string> DeviceRegistered;
        public event Action<string> DeviceRegistrationError;

        PushNotifications()
        {
            PushNotificationsComponent comp = SingletonBehaviour<PushNotificationsComponent>.Instance;
            comp.DeviceRegistered += OnDeviceRegistration;
            comp.DeviceRegistrationError += OnDeviceRegistrationError;
#if UNITY_ANDROID
            m_notificationsPlatform = new MelriLor.Notifications.Platform.PushNotificationsPlatform_Android(comp);
#else
            // No push service where the game runs on no phone: the stub never asks for a token, so
            // DeviceRegistered fires only when a token reaches the component's handler the way the
            // native plugin would deliver it.
            m_notificationsPlatform = new MelriLor.Notifications.Platform.PushNotificationsPlatform_Stub();
#endif
        }

        // Entry point
        public static PushNotifications Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new PushNotifications();
                }
                return s_instance;
            }
        }

        public void RegisterDevice()
        {
            m_notificationsPlatform.RegisterDevice();
        }

        public void UnregisterDevice()
        {
            m_notificationsPlatform.UnregisterDevice();
        }

        void OnDeviceRegistration(string pushToken)
        {
            PushToken = pushToken;

            if(DeviceRegistered != null)
                DeviceRegistered(PushToken);
        }

        void OnDeviceRegistrationError(string error)
        {
            if(DeviceRegistrationError != null)
                DeviceRegistrationError(error);
        }

        public string PushToken {get; private set;}
    }
}
