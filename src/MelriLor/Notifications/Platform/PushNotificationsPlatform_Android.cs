#if UNITY_ANDROID
using MelriLor.Core;
using MelriLor.Notifications.Component;
using Int64 = System.Int64;

namespace MelriLor.Notifications.Platform
{
    class PushNotificationsPlatform_Android : IPushNotificationsPlatform
    {
        UnityEngine.AndroidJavaObject m_javaObject;

		public PushNotificationsPlatform_Android(PushNotificationsComponent comp)
		{
            m_javaObject = new UnityEngine.AndroidJavaObject("com.melrilor.notifications.PushNotifications");
            if (m_javaObject != null)
            {
                m_javaObject.Call<bool>("Initialise", comp.gameObject.name, "OnPushNotificationsDeviceRegistered", "OnPushNotificationsDeviceRegistrationError");
            }
		}

        public void RegisterDevice()
        {
            if (m_javaObject != null)
            {
                m_javaObject.Call("RegisterDevice", ProjectConfig.Instance.GooglePlayProjectIdentifier);
            }
        }

        public void UnregisterDevice()
        {
            if (m_javaObject != null)
            {
                m_javaObject.Call("UnregisterDevice");
            }
        }

        public bool Enabled() { return true; }

		// IDisposable
		public void Dispose()
		{
            if(m_javaObject != null)
            {
                m_javaObject.Dispose();
                m_javaObject = null;
            }
		}
	}
}
#endif
