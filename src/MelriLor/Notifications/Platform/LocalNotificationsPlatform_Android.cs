#if UNITY_ANDROID
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core;

namespace MelriLor.Notifications.Platform
{
	public class LocalNotificationsPlatform_Android : ILocalNotificationsPlatform
	{
        static readonly string TITLE_KEY = "title";
        static readonly string MESSAGE_KEY = "message";
        static readonly string SMALL_ICON_KEY = "small_icon";
        static readonly string NOTIFICATION_ID_KEY = "notification_id";
		static readonly string BADGE_NUMBER_KEY = "badge_number";
        static readonly string DEEP_LINK_KEY = "deep_link";
        static readonly string CHANNEL_ID_KEY = "channel_id";

		AndroidJavaObject m_javaObject;

		public LocalNotificationsPlatform_Android()
		{
            m_javaObject = new AndroidJavaObject("com.melrilor.notifications.LocalNotifications");
            m_javaObject.Call<bool>("Initialise");
		}

        public void SetApplicationIconBadgeNumber(int badgeNumber)
        {
        }
        
		public void CancelNotification(int notificationId)
		{
            m_javaObject.Call("CancelNotification", notificationId);
		}

		public void CancelAllNotifications()
		{
            m_javaObject.Call("CancelAllNotifications");
		}

		public void ScheduleNotification(LocalNotification notification)
		{
			// Convert "scheduled time" to "delay in milliseconds"
			DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			long scheduledTimeInMilliseconds = Convert.ToInt64((new TimeSpan(notification.ScheduledTime.ToUniversalTime().Ticks - dateTime.Ticks)).TotalMilliseconds);

			// notification data
            int overrideId = notification.AndroidNotificationIdentifier < 0 ? notification.Identifier : notification.AndroidNotificationIdentifier;

			IDictionary<string, object> notificationDict = new Dictionary<string, object>();
			notificationDict.Add(TITLE_KEY, notification.Title);
			notificationDict.Add(MESSAGE_KEY, notification.Message);
			notificationDict.Add(SMALL_ICON_KEY, notification.Icon);
			notificationDict.Add(BADGE_NUMBER_KEY, notification.BadgeNumber);
            notificationDict.Add(NOTIFICATION_ID_KEY, overrideId);
            notificationDict.Add(CHANNEL_ID_KEY, notification.AndroidChannel);

            if(notification.DeepLink != null)
            {
                notificationDict.Add(DEEP_LINK_KEY, notification.DeepLink.AbsolutePath);
            }

            // Schedule notification
            string notificationDictJSON = Json.Serialize(notificationDict);
            m_javaObject.Call("ScheduleNotification", notification.Identifier, overrideId, scheduledTimeInMilliseconds, notificationDictJSON);
		}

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
