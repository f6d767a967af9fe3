// Stand-in for the Facebook SDK for Unity (Facebook.Unity.FB): never initialised, sends nothing, requests fail.
using System;
using System.Collections.Generic;

namespace Facebook.Unity
{
    /// <summary>
    /// The Facebook calls the game makes. There is no Facebook here: Init finishes at once
    /// without initialising (IsInitialized stays false), app events are dropped, and every app
    /// request completes straight away with an error result. Nothing is ever reported as a
    /// success.
    /// </summary>
    public static class FB
    {
        public static bool IsInitialized
        {
            get { return false; }
        }

        /// <summary>Calls back at once; IsInitialized stays false.</summary>
        public static void Init(Action onInitComplete)
        {
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void ActivateApp()
        {
        }

        public static void LogAppEvent(string logEvent)
        {
        }

        public static void AppRequest(string message, string[] to, List<object> filters, string[] excludeIds, int? maxRecipients, string data, string title, Action<IResult> callback)
        {
            Fail(callback);
        }

        public static void AppRequest(string message, OGActionType actionType, string objectId, string[] to, string data, string title, Action<IResult> callback)
        {
            Fail(callback);
        }

        public static void AppRequest(string message, OGActionType actionType, string objectId, List<object> filters, string[] excludeIds, int? maxRecipients, string data, string title, Action<IResult> callback)
        {
            Fail(callback);
        }

        private static void Fail(Action<IResult> callback)
        {
            if (callback != null)
            {
                callback(new FailedResult("Facebook is not available."));
            }
        }

        private sealed class FailedResult : IResult
        {
            public FailedResult(string error)
            {
                Error = error;
            }

            public string Error { get; private set; }
        }
    }
}
