#if UNITY_ANDROID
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
            m_notificationsPlatform = new MelriLor.Notifications.Platform.PushNotificationsPlatform_Android(comp);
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
#endif
