namespace MelriLor.Core
{
    /// <summary>
    /// The framework's debug helpers, passed on to the engine's console.
    /// </summary>
    public static class Debug
    {
        public static void Log(object message)
        {
            UnityEngine.Debug.Log(message);
        }

        public static void LogError(object message)
        {
            UnityEngine.Debug.LogError(message);
        }

        public static void LogException(System.Exception exception)
        {
            UnityEngine.Debug.LogException(exception);
        }

        /// <summary>
        /// Logs an assertion failure when the condition is false; execution goes on.
        /// </summary>
        public static void Assert(bool condition)
        {
            UnityEngine.Debug.Assert(condition);
        }

        /// <summary>
        /// Pauses the editor; does nothing in a player build.
        /// </summary>
        public static void Break()
        {
            UnityEngine.Debug.Break();
        }
    }
}
