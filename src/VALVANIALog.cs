using System;

/// <summary>
/// Framework-level logging with the same levels as DKCLog, passed on to MelriLor.Core.Log.
/// </summary>
public static class VALVANIALog
{
	/// <summary>
	/// Log is an alias for Debug; both go to the Debug level.
	/// </summary>
	public static void Log(object message)
	{
		MelriLor.Core.Log.Debug(DKCLog.ConvertObject(message));
	}

	public static void Debug(object message)
	{
		MelriLor.Core.Log.Debug(DKCLog.ConvertObject(message));
	}

	public static void Info(object message)
	{
		MelriLor.Core.Log.Info(DKCLog.ConvertObject(message));
	}

	public static void Warning(object message)
	{
		MelriLor.Core.Log.Warning(DKCLog.ConvertObject(message));
	}

	public static void Error(object message)
	{
		MelriLor.Core.Log.Error(DKCLog.ConvertObject(message));
	}

	public static void Exception(Exception ex)
	{
		MelriLor.Core.Log.Exception(ex);
	}

	public static void Log(string format, params object[] args)
	{
		MelriLor.Core.Log.Debug(format, args);
	}

	public static void Debug(string format, params object[] args)
	{
		MelriLor.Core.Log.Debug(format, args);
	}

	public static void Info(string format, params object[] args)
	{
		MelriLor.Core.Log.Info(format, args);
	}

	public static void Warning(string format, params object[] args)
	{
		MelriLor.Core.Log.Warning(format, args);
	}

	public static void Error(string format, params object[] args)
	{
		MelriLor.Core.Log.Error(format, args);
	}
}
