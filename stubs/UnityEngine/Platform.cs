// Stand-in for the engine's platform services: the phone's Java side (AndroidJavaObject/Class: each
// call logged as one line, answering the type's default, except the game's own Java helpers'
// questions, answered from the call's arguments as a phone with Google Play services would, and
// an object answer: a stand-in object named after the call or field that gave it, whose own
// calls are logged alike),
// Social going to the active social platform (the engine's own: a local user never signed in),
// Unity Analytics (each event logged as one line),
// AutoTune (doing nothing) and Assertions.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        /// <summary>
        /// The game's own Java helpers' questions, by class and method, answered from their arguments.
        /// </summary>
        static readonly Dictionary<string, Func<object[], object>> s_answers = new Dictionary<string, Func<object[], object>>
        {
            // Play services are on the phone: they are there wherever the game's flag allows them.
            { "com.melrilor.Utilities.DoesGooglePlayServicesExist", args => (bool)args[0] },
        };

        string m_className;

        AndroidJavaObject() { }
        public AndroidJavaObject(string className, params object[] args) { m_className = className; Log("new " + className, args); }
        public void Call(string methodName, params object[] args) { Answer<object>(methodName, args); }
        public ReturnType Call<ReturnType>(string methodName, params object[] args) { return Answer<ReturnType>(methodName, args); }
        public void CallStatic(string methodName, params object[] args) { Answer<object>(methodName, args); }
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return Answer<ReturnType>(methodName, args); }
        public FieldType GetStatic<FieldType>(string fieldName) { return Answer<FieldType>(fieldName, null); }
        public void Dispose() { }

        ReturnType Answer<ReturnType>(string methodName, object[] args)
        {
            Log(m_className + "." + methodName, args);
            Func<object[], object> answer;
            if (s_answers.TryGetValue(m_className + "." + methodName, out answer)) return (ReturnType)answer(args);
            return typeof(ReturnType) == typeof(AndroidJavaObject) ? (ReturnType)(object)new AndroidJavaObject { m_className = m_className + "." + methodName } : default(ReturnType);
        }

        /// <summary>A method's call with its arguments; a field's read (no arguments) by its name alone.</summary>
        static void Log(string call, object[] args)
        {
            string arguments = args == null ? "" : "(" + string.Join(", ", args.Select(arg => arg is AndroidJavaObject ? ((AndroidJavaObject)arg).m_className : arg ?? "null")) + ")";
            Debug.Log("AndroidJava: " + call + arguments);
        }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    /// <summary>
    /// The calls go to the active social platform: the engine's own, whose local user is never
    /// signed in, until a plugin (Play Games) activates itself.
    /// </summary>
    public static class Social
    {
        public static ISocialPlatform Active { get; set; } = new Local();
        public static ILocalUser localUser { get { return Active.localUser; } }
        public static void ReportScore(long score, string board, Action<bool> callback) { Active.ReportScore(score, board, callback); }
        public static void ShowLeaderboardUI() { Active.ShowLeaderboardUI(); }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { Active.ReportProgress(achievementID, progress, callback); }
        public static void ShowAchievementsUI() { Active.ShowAchievementsUI(); }
        internal static void Reset() { Active = new Local(); }

        sealed class Local : ISocialPlatform, ILocalUser
        {
            public ILocalUser localUser { get { return this; } }
            public bool authenticated { get { return false; } }
            public void ReportScore(long score, string board, Action<bool> callback) { if (callback != null) callback(false); }
            public void ShowLeaderboardUI() { }
            public void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }
            public void ShowAchievementsUI() { }
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
    }

    public interface ISocialPlatform
    {
        ILocalUser localUser { get; }
        void ReportScore(long score, string board, Action<bool> callback);
        void ShowLeaderboardUI();
        void ReportProgress(string achievementID, double progress, Action<bool> callback);
        void ShowAchievementsUI();
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok = 0, NotInitialized = 1, AnalyticsDisabled = 2, TooManyItems = 3, SizeLimitReached = 4, TooManyRequests = 5, InvalidData = 6, UnsupportedPlatform = 7 }

    public static class Analytics
    {
        public static AnalyticsResult SetUserId(string userId) { return AnalyticsResult.Ok; }
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData)
        {
            return Sent(customEventName + " " + string.Join(", ", (eventData ?? new Dictionary<string, object>()).Select(pair => pair.Key + "=" + pair.Value)));
        }
        public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature)
        {
            return Sent("transaction " + productId + " " + amount + " " + currency);
        }

        static AnalyticsResult Sent(string record)
        {
            Debug.Log("Unity Analytics: " + record);
            return AnalyticsResult.Ok;
        }
    }
}

namespace UnityEngine.Assertions
{
    public class AssertionException : Exception
    {
        public AssertionException(string message, string userMessage) : base(message + (userMessage != null ? "\n" + userMessage : "")) { }
    }
}

namespace Unity.AutoTune
{
    public static class AutoTune
    {
        public static PerfRecorder GetPerfRecorder() { return new PerfRecorder(); }
    }

    public sealed class PerfRecorder
    {
        public void BeginExperiment(string experimentName) { }
        public void EndExperiment() { }
        public void StartTimer(string timerName) { }
        public void StopTimer() { }
    }
}
