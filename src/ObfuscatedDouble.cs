using System;

/// <summary>
/// A double held in memory in a masked form: the bits are stored XORed with a random mask chosen
/// per instance, so the plain value cannot be found by scanning memory. Reading converts back to
/// the value. Instances are immutable; every assignment makes a new one with a new mask.
/// </summary>
public class ObfuscatedDouble
{
	private static readonly Random s_random = new Random();

	private readonly long m_mask;
	private readonly long m_maskedBits;

	private ObfuscatedDouble(double value)
	{
		lock (s_random)
		{
			m_mask = ((long)s_random.Next() << 32) ^ s_random.Next();
		}
		m_maskedBits = BitConverter.DoubleToInt64Bits(value) ^ m_mask;
	}

	private double Value
	{
		get { return BitConverter.Int64BitsToDouble(m_maskedBits ^ m_mask); }
	}

	public static implicit operator double(ObfuscatedDouble obfuscated)
	{
		return obfuscated.Value;
	}

	public static implicit operator ObfuscatedDouble(double value)
	{
		return new ObfuscatedDouble(value);
	}

	public override string ToString()
	{
		return Value.ToString();
	}
}
