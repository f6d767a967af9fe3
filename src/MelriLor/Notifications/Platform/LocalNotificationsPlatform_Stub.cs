/*
 * Implements the local notifications platform interface with empty members, so scheduling,
 * cancelling, badge setting and disposal all do nothing.
 */
namespace MelriLor.Notifications.Platform
{
	public class LocalNotificationsPlatform_Stub : ILocalNotificationsPlatform
	{
		public LocalNotificationsPlatform_Stub()
		{
		}

		// ILocalNotificationsPlatform
        public void SetApplicationIconBadgeNumber(int badgeNumber)
        {
        }
        
		public void CancelNotification(int notificationId)
		{
		}

		public void CancelAllNotifications()
		{
		}

		/// <summary>
		/// Discards the notification, so nothing is queued or shown.
		/// </summary>
		public void ScheduleNotification(LocalNotification notification)
		{
		}

		// IDisposable
		public void Dispose()
		{
		}
	}
}
