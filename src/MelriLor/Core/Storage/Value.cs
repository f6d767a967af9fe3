/*
 * Holds one boxed primitive, or null for an empty Value. The TypeCode is read from whatever is
 * boxed. Constructors and implicit conversions box the primitive directly, and Create also reduces
 * an enum to its underlying number. Reads go through ToType or Convert, so a stored value can be
 * read as another type with conversion, which throws when the value is out of range or cannot be
 * converted. Equality compares the boxed objects, so an empty Value equals another empty Value but
 * not a Value holding a zero.
 */
using System;
using System.Globalization;

namespace MelriLor.Core.Storage
{
	/// <summary>
	/// One stored primitive (bool, numbers, char, DateTime or string) and its TypeCode. It is its
	/// own journal argument and converts like the primitive it holds. Primitives convert to it
	/// implicitly; it converts back by cast.
	/// </summary>
	public class Value : IArgumentWriter, IConvertible
	{
		/// <summary>
		/// Payload bytes the journal writes for each TypeCode, indexed by the code's number.
		/// Strings are written on their own path and have no fixed size.
		/// </summary>
		public static readonly int[] Sizes = new int[]
		{
			0,	// Empty
			0,	// Object
			0,	// DBNull
			1,	// Boolean
			1,	// Char
			1,	// SByte
			1,	// Byte
			2,	// Int16
			2,	// UInt16
			4,	// Int32
			4,	// UInt32
			8,	// Int64
			8,	// UInt64
			4,	// Single
			8,	// Double
			16,	// Decimal
			8,	// DateTime
			0,
			0,	// String
		};

		/// <summary>
		/// Null marks an empty Value: GetTypeCode gives Empty, ToString gives an empty string and
		/// GetHashCode gives 0.
		/// </summary>
		object m_data;

		public Value() { }
		public Value(bool value) { m_data = value; }
		public Value(char value) { m_data = value; }
		public Value(sbyte value) { m_data = value; }
		public Value(byte value) { m_data = value; }
		public Value(short value) { m_data = value; }
		public Value(ushort value) { m_data = value; }
		public Value(int value) { m_data = value; }
		public Value(uint value) { m_data = value; }
		public Value(long value) { m_data = value; }
		public Value(ulong value) { m_data = value; }
		public Value(float value) { m_data = value; }
		public Value(double value) { m_data = value; }
		public Value(decimal value) { m_data = value; }
		public Value(DateTime value) { m_data = value; }
		/// <summary>
		/// A null string leaves m_data null, so the result is an empty Value, the same as new
		/// Value().
		/// </summary>
		public Value(string value) { m_data = value; }

		/// <summary>
		/// Wraps any convertible primitive; an enum is stored as its underlying number.
		/// </summary>
		public static Value Create(IConvertible data)
		{
			// A null argument gives an empty Value and not an exception.
			if (data == null)
				return new Value();
			var value = new Value();
			var code = data.GetTypeCode();
			// For an enum, GetTypeCode reports the underlying type's code, so an int-based enum is
			// stored as a boxed int and its enum type is lost. Any other IConvertible is stored
			// exactly as passed.
			value.m_data = data is Enum ? Convert.ChangeType(data, code, CultureInfo.InvariantCulture) : data;
			return value;
		}

		public object Data
		{
			get { return m_data; }
		}

		public TypeCode GetTypeCode()
		{
			return m_data == null ? TypeCode.Empty : Convert.GetTypeCode(m_data);
		}

		/// <summary>
		/// Converts the stored data to T, so an int read back as a long still comes out right.
		/// </summary>
		public T ToType<T>() where T : IConvertible
		{
			// Enum.ToObject needs m_data to hold an integral number. An empty Value or a stored
			// string or double throws here.
			if (typeof(T).IsEnum)
				return (T)Enum.ToObject(typeof(T), m_data);
			// A stored int 5 read as long gives 5L. A stored 300 read as byte throws
			// OverflowException. An empty Value read as a value type throws InvalidCastException,
			// while an empty Value read as string gives null.
			return (T)Convert.ChangeType(m_data, typeof(T), CultureInfo.InvariantCulture);
		}

		public void WriteArgumentsToJournal(Action<Value> writer)
		{
			// A Value journals as exactly one argument: itself.
			writer(this);
		}

		public override bool Equals(object obj)
		{
			var other = obj as Value;
			if (other == null)
				return false;
			// The boxed objects are compared by type as well as by value, so int 1 and long 1L are
			// unequal even though both convert to 1.
			return Equals(m_data, other.m_data);
		}

		public override int GetHashCode()
		{
			// Uses the boxed value's hash, which matches Equals; an empty Value hashes to 0 like
			// every other empty Value.
			return m_data == null ? 0 : m_data.GetHashCode();
		}

		public override string ToString()
		{
			// Uses the invariant culture, so a stored 1.5 always prints as "1.5" whatever the
			// device locale.
			return m_data == null ? string.Empty : Convert.ToString(m_data, CultureInfo.InvariantCulture);
		}

		/// <summary>
		/// These let Convert.ToInt32(value) and similar calls accept a Value directly. They pass
		/// the caller's provider through, unlike ToType and ToString(), which use the invariant
		/// culture.
		/// </summary>
		public bool ToBoolean(IFormatProvider provider) { return Convert.ToBoolean(m_data, provider); }
		public char ToChar(IFormatProvider provider) { return Convert.ToChar(m_data, provider); }
		public sbyte ToSByte(IFormatProvider provider) { return Convert.ToSByte(m_data, provider); }
		public byte ToByte(IFormatProvider provider) { return Convert.ToByte(m_data, provider); }
		public short ToInt16(IFormatProvider provider) { return Convert.ToInt16(m_data, provider); }
		public ushort ToUInt16(IFormatProvider provider) { return Convert.ToUInt16(m_data, provider); }
		public int ToInt32(IFormatProvider provider) { return Convert.ToInt32(m_data, provider); }
		public uint ToUInt32(IFormatProvider provider) { return Convert.ToUInt32(m_data, provider); }
		public long ToInt64(IFormatProvider provider) { return Convert.ToInt64(m_data, provider); }
		public ulong ToUInt64(IFormatProvider provider) { return Convert.ToUInt64(m_data, provider); }
		public float ToSingle(IFormatProvider provider) { return Convert.ToSingle(m_data, provider); }
		public double ToDouble(IFormatProvider provider) { return Convert.ToDouble(m_data, provider); }
		public decimal ToDecimal(IFormatProvider provider) { return Convert.ToDecimal(m_data, provider); }
		public DateTime ToDateTime(IFormatProvider provider) { return Convert.ToDateTime(m_data, provider); }
		public string ToString(IFormatProvider provider) { return Convert.ToString(m_data, provider); }
		public object ToType(Type conversionType, IFormatProvider provider) { return Convert.ChangeType(m_data, conversionType, provider); }

		/// <summary>
		/// Each primitive converts implicitly, so a bare primitive can be passed wherever a Value
		/// is expected.
		/// </summary>
		public static implicit operator Value(bool value) { return new Value(value); }
		public static implicit operator Value(char value) { return new Value(value); }
		public static implicit operator Value(sbyte value) { return new Value(value); }
		public static implicit operator Value(byte value) { return new Value(value); }
		public static implicit operator Value(short value) { return new Value(value); }
		public static implicit operator Value(ushort value) { return new Value(value); }
		public static implicit operator Value(int value) { return new Value(value); }
		public static implicit operator Value(uint value) { return new Value(value); }
		public static implicit operator Value(long value) { return new Value(value); }
		public static implicit operator Value(ulong value) { return new Value(value); }
		public static implicit operator Value(float value) { return new Value(value); }
		public static implicit operator Value(double value) { return new Value(value); }
		public static implicit operator Value(decimal value) { return new Value(value); }
		public static implicit operator Value(DateTime value) { return new Value(value); }
		public static implicit operator Value(string value) { return new Value(value); }

		/// <summary>
		/// A null or empty Value converts to null here, while ToString on an empty Value gives an
		/// empty string.
		/// </summary>
		public static implicit operator string(Value value) { return value == null || value.m_data == null ? null : value.ToString(); }
		/// <summary>
		/// DateTime and bool convert implicitly but go through ToType, so an empty Value throws and
		/// a null reference throws NullReferenceException.
		/// </summary>
		public static implicit operator DateTime(Value value) { return value.ToType<DateTime>(); }
		public static implicit operator bool(Value value) { return value.ToType<bool>(); }
		/// <summary>
		/// Narrowing and numeric casts are explicit because they can fail. For example, (int) on a
		/// stored "12" parses to 12, and (byte) on a stored 300 throws OverflowException.
		/// </summary>
		public static explicit operator char(Value value) { return value.ToType<char>(); }
		public static explicit operator sbyte(Value value) { return value.ToType<sbyte>(); }
		public static explicit operator byte(Value value) { return value.ToType<byte>(); }
		public static explicit operator short(Value value) { return value.ToType<short>(); }
		public static explicit operator ushort(Value value) { return value.ToType<ushort>(); }
		public static explicit operator int(Value value) { return value.ToType<int>(); }
		public static explicit operator uint(Value value) { return value.ToType<uint>(); }
		public static explicit operator long(Value value) { return value.ToType<long>(); }
		public static explicit operator ulong(Value value) { return value.ToType<ulong>(); }
		public static explicit operator float(Value value) { return value.ToType<float>(); }
		public static explicit operator double(Value value) { return value.ToType<double>(); }
		public static explicit operator decimal(Value value) { return value.ToType<decimal>(); }
	}
}
