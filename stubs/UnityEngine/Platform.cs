// Stand-in for the engine's platform services: Android Java calls (answering the type's default),
// Social with an unauthenticated local user, Unity Analytics and AutoTune (doing nothing) and Assertions.
using System;
using System.Collections.Generic;
using UnityEngine.SocialPlatforms;

namespace UnityEngine
{
    public class AndroidJavaObject : IDisposable
    {
        public AndroidJavaObject(string className, params object[] args) { }
        public void Call(string methodName, params object[] args) { }
        public ReturnType Call<ReturnType>(string methodName, params object[] args) { return default(ReturnType); }
        public void CallStatic(string methodName, params object[] args) { }
        public ReturnType CallStatic<ReturnType>(string methodName, params object[] args) { return default(ReturnType); }
        public FieldType GetStatic<FieldType>(string fieldName) { return default(FieldType); }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }

    public static class Social
    {
        static readonly ILocalUser s_localUser = new LocalUser();
        public static ILocalUser localUser { get { return s_localUser; } }
        public static void ReportScore(long score, string board, Action<bool> callback) { if (callback != null) callback(false); }
        public static void ShowLeaderboardUI() { }
        public static void ReportProgress(string achievementID, double progress, Action<bool> callback) { if (callback != null) callback(false); }
        public static void ShowAchievementsUI() { }

        sealed class LocalUser : ILocalUser
        {
            public bool authenticated { get { return false; } }
        }
    }
}

namespace UnityEngine.SocialPlatforms
{
    public interface ILocalUser
    {
        bool authenticated { get; }
    }
}

namespace UnityEngine.Analytics
{
    public enum AnalyticsResult { Ok = 0, NotInitialized = 1, AnalyticsDisabled = 2, TooManyItems = 3, SizeLimitReached = 4, TooManyRequests = 5, InvalidData = 6, UnsupportedPlatform = 7 }

    public static class Analytics
    {
        public static AnalyticsResult SetUserId(string userId) { return AnalyticsResult.Ok; }
        public static AnalyticsResult CustomEvent(string customEventName, IDictionary<string, object> eventData) { return AnalyticsResult.Ok; }
        public static AnalyticsResult Transaction(string productId, decimal amount, string currency, string receiptPurchaseData, string signature) { return AnalyticsResult.Ok; }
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
