using System.Collections.Generic;

namespace MelriLor.Notifications.Platform
{
	/// <summary>
	/// The platform where the game runs on no phone: nothing is shown, but the pending
	/// notifications are kept in memory, one per identifier, as the device's scheduler would keep
	/// them, so they can be listed and cleared.
	/// </summary>
	public class NullLocalNotificationsPlatform : ILocalNotificationsPlatform
	{
		private readonly List<LocalNotification> m_scheduled = new List<LocalNotification>();

		/// <summary>
		/// The pending notifications in the order they were scheduled.
		/// </summary>
		public IList<LocalNotification> ScheduledNotifications
		{
			get { return m_scheduled.AsReadOnly(); }
		}

		public int ApplicationIconBadgeNumber { get; private set; }

		// ILocalNotificationsPlatform
		public void SetApplicationIconBadgeNumber(int badgeNumber)
		{
			ApplicationIconBadgeNumber = badgeNumber;
		}

		public void CancelNotification(int notificationId)
		{
			m_scheduled.RemoveAll(notification => notification.Identifier == notificationId);
		}

		public void CancelAllNotifications()
		{
			m_scheduled.Clear();
		}

		/// <summary>
		/// A notification with the identifier of a pending one replaces it.
		/// </summary>
		public void ScheduleNotification(LocalNotification notification)
		{
			CancelNotification(notification.Identifier);
			m_scheduled.Add(notification);
		}

		// IDisposable
		public void Dispose()
		{
			m_scheduled.Clear();
		}
	}
}
