using System;
using System.Collections.Generic;
using System.Globalization;

namespace MelriLor.PCubed
{
	/// <summary>
	/// Reads typed values out of the data trees (dictionaries and lists) that the JSON reader
	/// produces, and converts server epoch times.
	/// </summary>
	public static class Helpers
	{
		/// <summary>
		/// The Unix epoch, 1 January 1970 00:00 UTC; server times count seconds from it.
		/// </summary>
		public static readonly DateTime EpochTimeStamp = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>
		/// Converts seconds past the epoch to a UTC time, e.g. 86400 gives 2 January 1970 00:00 UTC.
		/// </summary>
		public static DateTime EpochTimeToUTCTime(this long epochSeconds)
		{
			return EpochTimeStamp.AddSeconds(epochSeconds);
		}

		/// <summary>
		/// Gets the value under key as a T. Numbers convert between numeric types (the JSON reader
		/// gives whole numbers as long), so an int or double can be read from any number. A missing
		/// key, a null value, a null tree or a value of another type gives false and default(T).
		/// </summary>
		public static bool TryGetTypedValue<T>(this IDictionary<string, object> dataTree, string key, out T value)
		{
			object rawValue;
			if (dataTree != null && dataTree.TryGetValue(key, out rawValue) && TryConvert(rawValue, out value))
			{
				return true;
			}

			value = default(T);
			return false;
		}

		/// <summary>
		/// As the other overload, but value is defaultValue whenever false is returned.
		/// </summary>
		public static bool TryGetTypedValue<T>(this IDictionary<string, object> dataTree, string key, T defaultValue, out T value)
		{
			if (TryGetTypedValue(dataTree, key, out value))
			{
				return true;
			}

			value = defaultValue;
			return false;
		}

		/// <summary>
		/// Gets a number under key as a T, whatever numeric type it was stored as; anything else
		/// gives false and defaultValue.
		/// </summary>
		public static bool TryGetNumericValue<T>(this IDictionary<string, object> dataTree, string key, T defaultValue, out T value) where T : struct, IConvertible
		{
			object rawValue;
			if (dataTree != null && dataTree.TryGetValue(key, out rawValue) && IsNumber(rawValue) && TryConvert(rawValue, out value))
			{
				return true;
			}

			value = defaultValue;
			return false;
		}

		private static bool TryConvert<T>(object rawValue, out T value)
		{
			if (rawValue is T)
			{
				value = (T)rawValue;
				return true;
			}

			// Nullable targets such as long? convert to their underlying type.
			Type targetType = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			if (IsNumber(rawValue) && IsNumericType(targetType))
			{
				try
				{
					value = (T)Convert.ChangeType(rawValue, targetType, CultureInfo.InvariantCulture);
					return true;
				}
				catch (OverflowException)
				{
				}
			}

			value = default(T);
			return false;
		}

		private static bool IsNumber(object value)
		{
			return value != null && IsNumericType(value.GetType());
		}

		private static bool IsNumericType(Type type)
		{
			switch (Type.GetTypeCode(type))
			{
				case TypeCode.SByte:
				case TypeCode.Byte:
				case TypeCode.Int16:
				case TypeCode.UInt16:
				case TypeCode.Int32:
				case TypeCode.UInt32:
				case TypeCode.Int64:
				case TypeCode.UInt64:
				case TypeCode.Single:
				case TypeCode.Double:
				case TypeCode.Decimal:
					return !type.IsEnum;
				default:
					return false;
			}
		}
	}
}
