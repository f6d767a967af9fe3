/*
 * Adds extension methods that read typed values from an inbox message's Data dictionary and check
 * whether it has expired. Get<T> looks up the key and converts the value through ToString and
 * TryParse for string, int, long, double and float. If the key is absent or conversion fails, it
 * returns the caller's default, and the other getters delegate to it. HasExpired compares server
 * time from a lazily cached TimeService with the message's expiry, unless the never-expires toggle
 * is on.
 */
using System;

using MelriLor.PCubed.Services;

public static class IInboxMessageExtentions
{
    private static TimeService s_timeService;

    public static TimeService RealTimeService
    {
        get
        {
            if (s_timeService == null)
            {
                s_timeService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<TimeService>();
            }
            return s_timeService;
        }
    }

    public static bool IsBoolToggled(this IInboxMessage message, string key, bool defaultValue = false)
    {
        // For example, with no stored value and defaultValue true, the ToggleOn string is returned
        // and the result is true; a stored "1" also counts as on.
        string defaultString = defaultValue ? InboxManager.Fields.ToggleOn : InboxManager.Fields.ToggleOff;
        string result = message.Get(key, defaultString);

        return result == InboxManager.Fields.ToggleOn || result == "1";
    }

    public static string GetOrNull(this IInboxMessage message, string key)
    {
        return message.Get<string>(key, null);
    }

    public static string Get(this IInboxMessage message, string key, string ifEmpty)
    {
        return message.Get<string>(key, ifEmpty);
    }

    public static T GetOrNull<T>(this IInboxMessage message, string key)
    {
        return message.Get<T>(key, default(T));
    }

    public static T Get<T>(this IInboxMessage message, string key, T ifEmpty)
    {
        object result = null;
        if (!message.Data.TryGetValue(key, out result))
        {
            return ifEmpty;
        }

        Type type = typeof(T);

        // Any other T, such as bool, matches no branch and falls through to the warning and
        // ifEmpty.
        if (type == typeof(string))
        {
            // The stored object becomes its ToString text; a stored null throws here.
            return (T)((object)result.ToString());
        }
        else if (type == typeof(int))
        {
            int i = 0;
            if (int.TryParse(result.ToString(), out i))
            {
                return (T)((object)i);
            }
        }
        else if (type == typeof(long))
        {
            long l = 0;
            if (long.TryParse(result.ToString(), out l))
            {
                return (T)((object)l);
            }
        }
        else if (type == typeof(double))
        {
            // double and float parse with the current culture, so a decimal point may be rejected
            // where the culture uses a comma.
            double d = 0;
            if (double.TryParse(result.ToString(), out d))
            {
                return (T)((object)d);
            }
        }
        else if (type == typeof(float))
        {
            float f = 0;
            if (float.TryParse(result.ToString(), out f))
            {
                return (T)((object)f);
            }
        }

        DKCLog.Warning(string.Format("Could not convert {0} to type {1}", key, (typeof(T)).ToString()));
        return ifEmpty;
    }


    public static bool HasDataValue<T>(this IInboxMessage message, string key, T value)
    {
        object ourValue = null;

        if (message.Data.TryGetValue(key, out ourValue))
        {
            // Uses object.Equals on the stored value, so the type must match: a stored long 5 does
            // not equal an int 5.
            return ourValue.Equals(value);
        }

        return false;
    }

    public static bool HasExpired(this IInboxMessage message)
    {
        if (message.IsBoolToggled(InboxManager.Fields.NeverExpires, false))
        {
            return false;
        }

        // The comparison is strict, so a message is still live at exactly its expiry time.
        return RealTimeService.ComputedCurrentServerTime > message.ExpiryDate;
    }
}
