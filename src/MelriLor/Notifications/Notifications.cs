using System;
using UnityEngine;
using MelriLor.Core;

namespace MelriLor.Notifications {
	/// <summary>
	/// Local Notifications.
	/// </summary>
	public class LocalNotification {

		#region Builder

		public class Builder {

			#region Properties

			public int Identifier { get; set; }
			public String Icon { get; set; }
			public String Title { get; set; }
			public String Message { get; set; }
			public DateTime ScheduledTime { get; set; }
			public int BadgeNumber { get; set; }
			public Uri DeepLink { get; set; }
			public int AndroidNotificationIdentifier { get; set; }
			public String AndroidChannel { get; set; }

			#endregion

			#region Constructors

			public Builder() {

				AndroidNotificationIdentifier = -1;
			}

			#endregion

			#region Public Methods

			public Builder SetID(int id) {
				Identifier = id;
				return this;
			}

			public Builder SetIcon(String icon) {
				Icon = icon;
				return this;
			}

			public Builder SetTitle(String title) {
				Title = title;
				return this;
			}

			public Builder SetMessage(String message) {
				Message = message;
				return this;
			}

			public Builder SetScheduledTime(DateTime time) {
				ScheduledTime = time;
				return this;
			}

			public Builder SetBadgeNumber(int badgeNumber) {
				BadgeNumber = badgeNumber;
				return this;
			}

			public Builder SetDeepLink(Uri link) {
				DeepLink = link;
				return this;
			}

			public Builder SetAndroidChannel(String channel) {
				AndroidChannel = channel;
				return this;
			}

			public Builder SetAndroidNotificationIdentifier(int identifier) {
				AndroidNotificationIdentifier = identifier;
				return this;
			}

			public LocalNotification Build() {
				return new LocalNotification(this);
			}

			#endregion
		}

		#endregion

		#region Constructors

		private LocalNotification(Builder builder) {
			Identifier = builder.Identifier;
			Icon = builder.Icon;
			Title = builder.Title;
			Message = builder.Message;
			ScheduledTime = builder.ScheduledTime;
			BadgeNumber = builder.BadgeNumber;
			DeepLink = builder.DeepLink;
			AndroidNotificationIdentifier = builder.AndroidNotificationIdentifier;
			AndroidChannel = builder.AndroidChannel;
		}

		#endregion

		#region Properties

		public int Identifier { get; private set; }
		public String Icon { get; private set; }
		public String Title { get; private set; }
		public String Message { get; private set; }
		public DateTime ScheduledTime { get; private set; }
		public int BadgeNumber { get; private set; }
		public Uri DeepLink { get; private set; }
		public int AndroidNotificationIdentifier { get; private set; }
		public String AndroidChannel { get; private set; }

		#endregion
	}

	/// <summary>
	/// Local notifications.
	/// </summary>
	public class LocalNotifications {

		#region Singleton

		private LocalNotifications() {
			#if UNITY_ANDROID
			m_localNotifications = new Platform.LocalNotificationsPlatform_Android();
			#else
			m_localNotifications = new Platform.NullLocalNotificationsPlatform();
			#endif
		}
		public static LocalNotifications Instance {
			get {
				if (s_instance == null) {
					s_instance = new LocalNotifications();
				}
				return s_instance;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Sets the iOS application icon badge number.
		/// </summary>
		/// <param name="badgeNumber">Badge number.</param>
		public void SetApplicationIconBadgeNumber(int badgeNumber) {
			m_localNotifications.SetApplicationIconBadgeNumber( badgeNumber );
		}

		/// <summary>
		/// Cancels a pending notification.
		/// </summary>
		/// <param name="notificationId">Notification identifier.</param>
		public void CancelNotification(int notificationId) {
			m_localNotifications.CancelNotification(notificationId);
		}
		public void CancelNotification(LocalNotification notification) {
			m_localNotifications.CancelNotification( notification.Identifier );
		}

		/// <summary>
		/// Cancels all pending notifications.
		/// </summary>
		public void CancelAllNotifications() {
			m_localNotifications.CancelAllNotifications();
		}

		public LocalNotification GetNotification(int notificationId) {
			return null;
		}

		/// <summary>
		/// Schedule the specified notification.
		/// </summary>
		/// <param name="notification">Local notification.</param>
		public void ScheduleNotification( LocalNotification notification) {
			m_localNotifications.ScheduleNotification( notification );
		}

		#endregion

		#region Properties

		private static LocalNotifications s_instance;

		private Platform.ILocalNotificationsPlatform m_localNotifications;

		#endregion
	}
}
