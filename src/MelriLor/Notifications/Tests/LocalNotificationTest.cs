/*
 * Reads the text of serialized UI input fields, parses the numeric ones, and uses
 * LocalNotifications to schedule or cancel notifications. Numeric fields that fail to parse fall
 * back to 0, except the Android intent id, which falls back to -1.
 */
#pragma warning disable 0618
using UnityEngine;
using UnityEngine.UI;

using System;

using MelriLor.Notifications;

namespace MelriLor.Notifications.Tests
{
	// Class used to test scheduling and cancellation of local notifications
	public class LocalNotificationTest : MonoBehaviour
	{
		// Serialized fields
		public InputField Id;
		public InputField Icon;
		public InputField Title;
		public InputField Message;
		public InputField Delay;
		public InputField Badge;
        public InputField DeepLink;
        public InputField IntentId;
        public InputField Channel;

        public void CancelOneLocalNotification()
		{
            Debug.Log("LocalNotificationTest.CancelOneLocalNotification()");
            int id = 0;
            // TryParse writes 0 on failure, so empty or non-numeric text cancels notification 0.
            int.TryParse(Id.text, out id);
            LocalNotifications.Instance.CancelNotification(id);
		}

		public void CancelAllLocalNotifications()
		{
			Debug.Log("LocalNotificationTest.CancelAllLocalNotifications()");
			LocalNotifications.Instance.CancelAllNotifications();
		}

		public void ScheduleLocalNotification()
		{
			Debug.Log("LocalNotificationTest.ScheduleLocalNotificationTest()");
			int id = 0;
			int.TryParse(Id.text, out id);
			int intentId = -1;
			// The reset is needed because TryParse writes 0 on failure, so empty or invalid text
			// keeps -1 instead.
			if (!int.TryParse(IntentId.text, out intentId))
			{
				intentId = -1;
			}
			int delay = 0;
			int.TryParse(Delay.text, out delay);
			int badge = 0;
			int.TryParse(Badge.text, out badge);

			LocalNotification.Builder builder = new LocalNotification.Builder();
			builder.SetID(id);
			// An empty field leaves the builder's icon unset.
			if (!string.IsNullOrEmpty(Icon.text))
			{
				builder.SetIcon(Icon.text);
			}
			builder.SetTitle(Title.text);
			builder.SetMessage(Message.text);
			// The delay is in seconds from the local clock. For example, "30" schedules the
			// notification 30 seconds from now, and empty text gives a delay of 0.
			builder.SetScheduledTime(DateTime.Now.AddSeconds(delay));
			builder.SetBadgeNumber(badge);
			builder.SetAndroidNotificationIdentifier(intentId);
            builder.SetAndroidChannel(Channel.text);

			LocalNotifications.Instance.ScheduleNotification(builder.Build());
		}
	}
}
#pragma warning restore 0618
