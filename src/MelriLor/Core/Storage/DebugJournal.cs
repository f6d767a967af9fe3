/*
 * Collects static diagnostics while a journal file is read and reports anomalies through an
 * optional ACustomExceptionLogging sink set with SetCustomExceptionLogging. The journal reader
 * fills the byte counters, calls AddReadKey once per command and calls WentPastFailurePoint when
 * its end check finds the file still holding data. After reading, FinishedReadingCommands compares
 * counters, end state and compaction flags and sends one ReadCommandsEndStateFailure report when
 * anything is off. All state is static, so it is shared by every Journal and carries over between
 * loads unless ResetStats runs. The remaining Log methods forward a caller's text and trace under
 * a fixed category.
 */
using System;
using System.Diagnostics;
using UnityEngine;
using UnityEngine.Assertions;

namespace MelriLor.Core.Storage
{
    public class DebugJournal
    {
		/// <summary>
		/// When null, LogCustomException drops every report without error.
		/// </summary>
		private static ACustomExceptionLogging s_exceptionLogging;

		public static void SetCustomExceptionLogging(ACustomExceptionLogging logging)
		{
			s_exceptionLogging = logging;
		}

		private static void LogCustomException(ACustomExceptionLogging.CustomExceptionType exceptionType, string info, StackTrace trace)
		{
			if(s_exceptionLogging != null)
			{
				s_exceptionLogging.LogCustomException(exceptionType, info, trace);
			}
		}


        /// <summary>
        /// Counts how often the reader hit its end check while the file still had unread bytes; any
        /// nonzero value makes AddReadKey count later commands as post-failure.
        /// </summary>
        static int AfterPotentialFailurePoint;
        static int PreFailReadCount;
        static int PostFailReadCount;
        /// <summary>
        /// The -1 defaults mean not measured; FinishedReadingCommands and FinishedLoadingJournal
        /// treat any pair whose two values differ as an incomplete read.
        /// </summary>
        public static long BytesToReadFromFile = -1;
        public static long BytesThatWereReadFromFile = -1;

        public static long BytesToReadFromBuffer = -1;
        public static long BytesThatWereReadFromBuffer = -1;
        /// <summary>
        /// FinishedReadingCommands reports a failure when ContainsFinishedCompacting is true but
        /// SawTotalCompactedData is false.
        /// </summary>
        public static bool SawTotalCompactedData;
		public static bool ContainsFinishedCompacting;
        public static bool CompactOnPause = true;

        /// <summary>
        /// Clears the failure counts, compaction flags and file byte counters;
        /// BytesToReadFromBuffer and BytesThatWereReadFromBuffer keep their last values.
        /// </summary>
        public static void ResetStats()
        {
            AfterPotentialFailurePoint = 0;
            PreFailReadCount = 0;
            PostFailReadCount = 0;
            BytesToReadFromFile = -1;
            BytesThatWereReadFromFile = -1;

            SawTotalCompactedData = false;
			ContainsFinishedCompacting = false;
            CompactOnPause = true;
        }
        /// <summary>
        /// Splits the command count by whether the command came before or after the first
        /// WentPastFailurePoint call.
        /// </summary>
        public static void AddReadKey()
        {
            if (AfterPotentialFailurePoint > 0) {
                PostFailReadCount++;
            } else {
                PreFailReadCount++;
            }
        }

        public static void WentPastFailurePoint()
        {
            AfterPotentialFailurePoint++;
        }

        /// <summary>
        /// A read pass counts as good only if the end state is Success or FileNotFound, no
        /// exception was caught, both byte pairs match and no compaction marker is missing; for
        /// example, Success with 900 of 1000 file bytes read still produces a report.
        /// </summary>
        public static void FinishedReadingCommands(Journal.JournalReadEndState endState, Exception ex, string lastReadKey, int commandCount, int handled, int noHandler)
        {
            // This is reported separately and before the end-state check, so one pass can produce
            // two reports.
            if (AfterPotentialFailurePoint > 0) {
                LogJournalLossWouldHaveOccurred();
            }
            bool compactLoadFailed = ContainsFinishedCompacting && SawTotalCompactedData == false;
            var ok = endState == Journal.JournalReadEndState.Success || endState == Journal.JournalReadEndState.FileNotFound;
            bool allGood = ok && ex == null && 
                BytesThatWereReadFromBuffer == BytesToReadFromBuffer &&
                BytesThatWereReadFromFile == BytesToReadFromFile && compactLoadFailed == false;
            if (allGood == false) {
                var info = "End state journal: " + endState.ToString(); 
                info += "Read " + BytesThatWereReadFromFile.ToString() + "/" + BytesToReadFromFile.ToString() + " from journal";
                info += "Read " + BytesThatWereReadFromBuffer.ToString() + "/" + BytesToReadFromBuffer.ToString() + " from buffer";
                info += "Last read key: " + lastReadKey + "ccount: " + commandCount + " Handled: " + handled
                         + " NoHandler: " + noHandler;
                if (ex != null) { info += " message: " + ex.Message + " info: " + ex.StackTrace; }
                if (ContainsFinishedCompacting) {
                    info += " Has finished compacting key";
                } else {
                    info += " No finished compacting key";
                }
                if (SawTotalCompactedData) {
                    info += " did see both compaction markers";
                } else {
                    info += " failed to see compaction markers.";
                }
				LogCustomException(ACustomExceptionLogging.CustomExceptionType.ReadCommandsEndStateFailure, info, new StackTrace(true));
            }
        }
        public static void LogJournalLoadedFromPrevious()
        {
			LogCustomException(ACustomExceptionLogging.CustomExceptionType.RestoredFromPrevious, "Journal file was missing, restoring from previous", new StackTrace(true));
        }

        public static void PostCompacted()
        {
        }

        public static void PostFileMoved()
        {
        }
        /// <summary>
        /// Reports ReadCommandsFinishedEarly when either byte pair differs; with all four values
        /// still at -1, nothing is reported.
        /// </summary>
        public static void FinishedLoadingJournal()
        {
            if (BytesThatWereReadFromBuffer != BytesToReadFromBuffer || BytesThatWereReadFromFile != BytesToReadFromFile) {
                LogFailedToReadEntireFile();
            }
        }

        static void LogFailedToReadEntireFile()
        {
            string info = "Only read " + BytesThatWereReadFromFile.ToString() + "/" + BytesToReadFromFile.ToString() + " from journal";
            info += "Read " + BytesThatWereReadFromBuffer.ToString() + "/" + BytesToReadFromBuffer.ToString() + " from buffer";
            if (SawTotalCompactedData) {
                info += " did see compaction markers";
            } else {
                info += " failed to see compaction markers";
            }
			LogCustomException(ACustomExceptionLogging.CustomExceptionType.ReadCommandsFinishedEarly, info, new StackTrace(true));

        }

        static void LogJournalLossWouldHaveOccurred()
        {
            var info = GenerateInfo();
			LogCustomException(ACustomExceptionLogging.CustomExceptionType.WentPastJournalFailurePoint, info, new StackTrace(true));
        }

        /// <summary>
        /// For example, with one failure point, four commands before it and two after, the text
        /// ends in "pre/post first failure: 4/2".
        /// </summary>
        static string GenerateInfo()
        {
            var info = "Fail count: " + AfterPotentialFailurePoint.ToString() + ". Number of commands read count pre/post first failure: "
             + PreFailReadCount.ToString() + "/" + PostFailReadCount.ToString();
            return info;
        }

        public static void LogJournalSavingCompactingFailed(string info, StackTrace trace)
        {
			LogCustomException(ACustomExceptionLogging.CustomExceptionType.CompactionFailed, info, trace);
        }

        public static void LogJournalSavingCompactingBackupMoveFailure(string info, StackTrace trace)
        {
			LogCustomException(ACustomExceptionLogging.CustomExceptionType.CompactionMovedBackupFailed, info, trace);
        }

        public static void LogJournalLoadedCompactingFailed(string info, StackTrace trace)
        {
			LogCustomException(ACustomExceptionLogging.CustomExceptionType.LoadCompactedFailed, info, trace);
        }
    }
}
