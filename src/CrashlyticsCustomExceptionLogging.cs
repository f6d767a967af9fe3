/*
 * Forwards each custom exception to Crashlytics under its enum value's name, together with the
 * info text and stack trace.
 */
using Fabric.Crashlytics;
using System.Diagnostics;

public class CrashlyticsCustomExceptionLogging : MelriLor.Core.Storage.ACustomExceptionLogging
{
    public override void LogCustomException(CustomExceptionType exceptionType, string info, StackTrace trace)
    {
        Crashlytics.RecordCustomException(exceptionType.ToString(), info, trace);
    }
}
