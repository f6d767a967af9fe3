namespace MelriLor.Notifications.Platform
{
	/// <summary>
	/// No-op push platform; Enabled always reports false so callers can tell that registration will
	/// never produce a token.
	/// </summary>
	class PushNotificationsPlatform_Stub : IPushNotificationsPlatform
	{
		public PushNotificationsPlatform_Stub()
		{
		}

        /// <summary>
        /// Not called on the stub, so it just returns true.
        /// </summary>
        public bool Initialise(MelriLor.Notifications.Component.PushNotificationsComponent comp)
        {
            // This isn't used on the stub so just return true
            return true;
        }

        public void RegisterDevice()
        {
        }

        public void UnregisterDevice()
        {
        }

        public bool Enabled() { return false; }

        // IDisposable
		public void Dispose()
		{
        }
	}
}
