using System;

/// <summary>
/// Class that provides compatibility between unity any non unity apps
/// </summary>
public static class DKCLog
{
	/// <summary>
	/// Log the specified message and pending level
	/// </summary>
	/// <param name='message'>
	/// Message.
	/// </param>
	public static void Log(object message)
	{
		// Log is an alias for Debug; both go to the Debug level.
		MelriLor.Core.Log.Debug(ConvertObject(message));
	}
	
	public static void Debug(object message)
	{
		MelriLor.Core.Log.Debug(ConvertObject(message));
	}
	
	public static void Info(object message)
	{
		MelriLor.Core.Log.Info(ConvertObject(message));
	}
	
	public static void Warning(object message)
	{
		MelriLor.Core.Log.Warning(ConvertObject(message));
	}
	
	public static void Error(object message)
	{
		MelriLor.Core.Log.Error(ConvertObject(message));
	}
	
	/// <summary>
	/// Exceptions are passed through unconverted so the shared logger gets the full exception
	/// object.
	/// </summary>
	public static void Exception(Exception ex)
	{
		MelriLor.Core.Log.Exception(ex);
	}
	
	/// <summary>
	/// The format overloads pass format and args straight through, without the null-to-"null"
	/// conversion the object overloads apply.
	/// </summary>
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
	
	/// <summary>
	/// Convert an object into a string
	/// </summary>
	/// <remarks>
	/// Check explicitly for nulls so that they can be printed as strings in log messages
	/// </remarks>
	/// <param name="message">The Object to convert</param>
	/// <returns>The string representation of the Object. Returns 'null' if the Object is null</returns>
	public static string ConvertObject(object message)
	{
		// A null message becomes the literal text "null" instead of throwing on ToString.
		if(message == null) {return "null";}
		return message.ToString();
	}
}
