/*
 * Schedules local notifications when the app is paused or quits and cancels them when it resumes,
 * but only after the push notification service has reported a device registration.
 * RefreshNotifications collects candidates from the free chest, raid key, spin wheel and earnings
 * timers plus the re-engagement entries of NotificationDatabase. It sorts them by scheduled time,
 * drops lower-priority ones within each stack and schedules the rest. ClearNotifications cancels
 * everything and resets the app icon badge. m_sentNotifications records whether a set is currently
 * scheduled, so a second refresh first clears the one before.
 */
using UnityEngine;

using MelriLor.Notifications;

using Clicker.Core;

using System;

using System.Collections.Generic;

public class NotificationsManager : MonoBehaviour
{
    [SerializeField]
    private NotificationDatabase m_notificationData = null;

    /// <summary>
    /// Set only by the DeviceRegistered event; while false, both refreshing and clearing return
    /// without doing anything.
    /// </summary>
    private bool m_hasRegistered = false;
    private bool m_sentNotifications = false;

    //=============================================================================================
    private void Awake()
    {
        // Subscribing in Awake means registration cannot be missed once this object exists.
        PushNotifications.Instance.DeviceRegistered += OnNotificationsRegistered;
    }

    //=============================================================================================
    private void OnNotificationsRegistered(string token)
    {
        DKCLog.Warning("Notifications registered!");
        m_hasRegistered = true;
        // Clears anything left scheduled from an earlier run as soon as notifications become
        // usable.
        ClearNotifications();
    }
    //=============================================================================================
    private void OnApplicationPause(bool paused)
    {
        if (paused)
        {
            // Notifications are scheduled only while the app is in the background and are removed
            // when it returns, so they cannot fire while the game is in use.
            RefreshNotifications();
        }
        else
        {
            ClearNotifications();
        }
    }

    //=============================================================================================
    private void OnApplicationQuit()
    {
        RefreshNotifications();
    }

    //=============================================================================================
    public void RefreshNotifications()
    {
        if (!m_hasRegistered)
        {
            DKCLog.Warning("Refresh: Notifications not registered!");
            return;
        }

        if (m_sentNotifications)
        {
            // Cancels the set scheduled by an earlier refresh so the same notifications are not
            // scheduled twice.
            ClearNotifications();
        }

        m_sentNotifications = true;

        List<PendingNotification> pendingNotifications = GetPendingNotifications();
        // Sorting by time in ascending order means the priority check below compares each
        // notification with earlier ones in its stack.
        pendingNotifications.Sort((PendingNotification a, PendingNotification b) =>
        {
            return a.Builder.ScheduledTime.CompareTo(b.Builder.ScheduledTime);
        });

        // Maps a stack to the priority of the last notification scheduled in it.
        Dictionary<int, int> importantSpacing = new Dictionary<int, int>();
        foreach (PendingNotification notification in pendingNotifications)
        {
            if (notification.HasPriority())
            {
                // A notification is dropped when an earlier one in its stack has higher priority;
                // for example priorities 2, 1 and 3 in time order schedule the first, drop the
                // second and schedule the third, while equal priorities are all kept.
                if (importantSpacing.ContainsKey(notification.Stack) && importantSpacing[notification.Stack] > notification.Priority)
                {
                    continue;
                }

                importantSpacing[notification.Stack] = notification.Priority;
            }

            // These settings are applied to every notification, including those without priority.
            notification.Builder.SetAndroidChannel("default");
            notification.Builder.SetIcon("dkc_notification_icon");

            LocalNotifications.Instance.ScheduleNotification(notification.Builder.Build());
            DKCLog.Warning("NM: Scheduled notif for {0}", notification.Builder.Message);
        }
    }

    //=============================================================================================
    private List<PendingNotification> GetPendingNotifications()
    {
        List<PendingNotification> list = new List<PendingNotification>();

        GetPendingFreeChestNotification(ref list);

        GetPendingRaidKeysResetNotification(ref list);

        GetPendingSpinWheelNotification(ref list);

        GetPendingCheckEarningsNotification(ref list);


        foreach (NotificationDatabase.ReEngageDefition reengageData in m_notificationData.ReEngagementDefinition)
        {
            // Re-engagement entries are added directly, without the past-time and Enabled checks
            // of the type-based overload, at a local time DaysGone days from now.
            list.Add(PrepareLocalNotification(reengageData.Data, DateTime.Now.AddDays(reengageData.DaysGone)));
        }


        return list;
    }

    //=============================================================================================
    private void GetPendingCheckEarningsNotification(ref List<PendingNotification> pendingNotifications)
    {
        DateTime time = DateTime.Today; //This is reset to midnight, so this triggers our time to trigger around 7 o clock

        // From 7:00 onward the next 7:00 falls on the following day: at 6:30 the notification is
        // for 7:00 today, at 9:00 it is for 7:00 tomorrow.
        if (DateTime.Now.Hour >= 7)
        {
            time = time.AddDays(1);
        }

        time = time.AddHours(7);

        PrepareLocalNotification(ref pendingNotifications, NotificationDatabase.NotificationType.CheckEarnings, time);
    }

    //=============================================================================================
    private void GetPendingSpinWheelNotification(ref List<PendingNotification> pendingNotifications)
    {
        double secondsRemaining = ManagerCollection.Get<SuperChargerManager>().MultiplierTimeRemaining;
        // A remaining time of zero gives a time that is not after DateTime.Now, so
        // PrepareLocalNotification drops it.
        DateTime time = DateTime.Now.AddSeconds(secondsRemaining);
        PrepareLocalNotification(ref pendingNotifications, NotificationDatabase.NotificationType.SpinWheel, time);
    }

    //=============================================================================================
    private void GetPendingFreeChestNotification(ref List<PendingNotification> pendingNotifications)
    {
        // SecondsRemaining is clamped at zero, so a chest that is already ready produces no
        // notification.
        double secondsRemaining = ManagerCollection.Get<FreeChestManager>().SecondsRemaining;
        DateTime time = DateTime.Now.AddSeconds(secondsRemaining);
        PrepareLocalNotification(ref pendingNotifications, NotificationDatabase.NotificationType.FreeChestRestocked, time);                      

    }

    //=============================================================================================
    private void GetPendingRaidKeysResetNotification(ref List<PendingNotification> pendingNotifications)
    {
        double energyInSeconds = ManagerCollection.Get<EnergyManager>().ResetTimeStamp;
        DKCLog.Log("ResetTimeStamp: " + energyInSeconds);
        DateTime energyRecoveryTime = DKCTime.ToDateTime(energyInSeconds);
        // The gap to the reset is measured against the computed server time rather than the device
        // clock.
        DateTime timeNow = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<MelriLor.PCubed.Services.TimeService>().ComputedCurrentServerTime;
        TimeSpan diff = energyRecoveryTime - timeNow;
        double secondsTillEnergyFill = diff.TotalSeconds;

        // The server-side gap is then added to the local clock, because the notification is
        // scheduled in local time.
        DateTime time = DateTime.Now.AddSeconds(secondsTillEnergyFill);

        PrepareLocalNotification(ref pendingNotifications, NotificationDatabase.NotificationType.RaidKeysReset, time);
    }

    //=============================================================================================
    private void PrepareLocalNotification(ref List<PendingNotification> list, NotificationDatabase.NotificationType type, DateTime time)
    {
        // Times now or in the past are skipped, so only future events are scheduled.
        if (time <= DateTime.Now)
        {
            //Invalid time
            return;
        }

        NotificationDatabase.NotificationData definition = m_notificationData.GetNotificationDefintion(type);

        if (definition == null)
        {
            return;
        }

        // A definition that exists but is disabled is skipped in the same way as a missing one.
        if (!definition.Enabled)
        {
            return;
        }

        list.Add(PrepareLocalNotification(definition, time));
    }

    //=============================================================================================
    private PendingNotification PrepareLocalNotification(NotificationDatabase.NotificationData data, DateTime time)
    {
        LocalNotification.Builder builder = new LocalNotification.Builder();
        // The definition's Stack is used as the Android notification identifier as well as the
        // grouping key for priorities.
        builder.SetMessage(data.Description).SetTitle(data.Title).SetID(data.ID).SetAndroidNotificationIdentifier(data.Stack)
            .SetScheduledTime(time);

        // Priority and stack are carried beside the builder so RefreshNotifications can filter
        // without reading the built notification.
        return new PendingNotification(data.Priority, data.Stack, builder);
    }

    //=============================================================================================
    private void ClearNotifications()
    {
        if (!m_hasRegistered)
        {
            DKCLog.Warning("Clear: Notifications not registered!");
            return;
        }

        // Reset first, so the next RefreshNotifications does not clear again.
        m_sentNotifications = false;

        LocalNotifications notifications = LocalNotifications.Instance;
        // Along with cancelling all notifications, each known ID is also cancelled one by one
        // below.
        notifications.CancelAllNotifications();

        CancelNotification(NotificationDatabase.NotificationType.FreeChestRestocked);
        CancelNotification(NotificationDatabase.NotificationType.SpinWheel);
        CancelNotification(NotificationDatabase.NotificationType.CheckEarnings);
        CancelNotification(NotificationDatabase.NotificationType.RaidKeysReset);

        foreach (NotificationDatabase.ReEngageDefition reengageData in m_notificationData.ReEngagementDefinition)
        {
            LocalNotifications.Instance.CancelNotification(reengageData.Data.ID);
        }

        // Sets the app icon badge count back to zero on every clear.
        notifications.SetApplicationIconBadgeNumber(0);

    }

    //=============================================================================================
    private void CancelNotification(NotificationDatabase.NotificationType type)
    {
        NotificationDatabase.NotificationData data = m_notificationData.GetNotificationDefintion(type);

        // Types without a definition have no ID to cancel and are skipped.
        if (data == null)
        {
            return;
        }

        LocalNotifications.Instance.CancelNotification(data.ID);
    }

    //=============================================================================================
    private class PendingNotification
    {
        public PendingNotification(int prioirty, int stack, LocalNotification.Builder builder)
        {
            Priority = prioirty;
            Stack = stack;

            Builder = builder;
        }

        public int Priority { get; private set; }
        /// <summary>
        /// A priority of -1 or lower means the notification is not subject to the per-stack filter
        /// and is always scheduled.
        /// </summary>
        public bool HasPriority() { return Priority > -1; }

        public int Stack { get; private set; }

        public LocalNotification.Builder Builder { get; private set; }
    }
}
