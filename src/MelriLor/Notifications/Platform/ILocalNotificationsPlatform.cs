using System;

namespace MelriLor.Notifications.Platform
{
	/// <summary>
	/// What LocalNotifications asks of the device: schedule, cancel and badge calls.
	/// </summary>
	public interface ILocalNotificationsPlatform : IDisposable
	{
		void SetApplicationIconBadgeNumber(int badgeNumber);

		void CancelNotification(int notificationId);

		void CancelAllNotifications();

		void ScheduleNotification(LocalNotification notification);
	}
}
