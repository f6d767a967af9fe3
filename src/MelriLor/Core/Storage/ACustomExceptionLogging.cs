/*
 * Abstract sink for journal failure reports: a subclass receives a failure category, a text
 * description and the stack trace captured where the failure was noticed.
 */
using System.Diagnostics;

namespace MelriLor.Core.Storage
{
	public abstract class ACustomExceptionLogging
	{
		public abstract void LogCustomException(CustomExceptionType exceptionType, string info, StackTrace trace);

		public enum CustomExceptionType
		{
			LoadCompactedFailed,
			WentPastJournalFailurePoint,
			CompactionMovedBackupFailed,
			CompactionFailed,
			ReadCommandsFinishedEarly,
			RestoredFromPrevious,
			ReadCommandsEndStateFailure
		}
	}
}
