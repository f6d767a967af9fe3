/*
 * Gives the game static debug, info, warning, error and exception logging calls, each with a plain
 * form and a format-with-arguments form. Every body shown is empty, so a call has no effect once
 * its arguments are built.
 */
namespace MelriLor.Core
{
    using System;

    /// <summary>
    ///     Helper class providing a standardised interface for logging messages in the game.
    /// </summary>
    public static class Log
    {
        #region Methods

        public static void Debug(string message)
        {
        }

        public static void Info(string message)
        {
        }

        public static void Warning(string message)
        {
        }

        public static void Error(string message)
        {
        }

        public static void Exception(Exception ex)
        {
        }

        /// <summary>
        /// Argument expressions at call sites, such as string.Format or string.Join, are still
        /// evaluated before this returns.
        /// </summary>
        public static void Debug(string format, params object[] args)
        {
        }

        public static void Info(string format, params object[] args)
        {
        }

        public static void Warning(string format, params object[] args)
        {
        }

        public static void Error(string format, params object[] args)
        {
        }

        #endregion // Methods
    }
}
