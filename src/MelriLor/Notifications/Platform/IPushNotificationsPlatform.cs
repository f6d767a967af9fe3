using System;

namespace MelriLor.Notifications.Platform
{
	/// <summary>
	/// What PushNotifications asks of the device; the token itself comes back through
	/// PushNotificationsComponent.
	/// </summary>
	public interface IPushNotificationsPlatform : IDisposable
	{
		void RegisterDevice();

		void UnregisterDevice();
	}
}
