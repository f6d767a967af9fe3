using System;

/// <summary>
/// An int held in memory in a masked form: stored XORed with a random mask chosen per instance,
/// so the plain value cannot be found by scanning memory. Reading converts back to the value.
/// Instances are immutable; every assignment makes a new one with a new mask.
/// </summary>
public class ObfuscatedInt
{
	private static readonly Random s_random = new Random();

	private readonly int m_mask;
	private readonly int m_maskedValue;

	private ObfuscatedInt(int value)
	{
		lock (s_random)
		{
			m_mask = s_random.Next() ^ (s_random.Next() << 1);
		}
		m_maskedValue = value ^ m_mask;
	}

	private int Value
	{
		get { return m_maskedValue ^ m_mask; }
	}

	public static implicit operator int(ObfuscatedInt obfuscated)
	{
		return obfuscated.Value;
	}

	public static implicit operator ObfuscatedInt(int value)
	{
		return new ObfuscatedInt(value);
	}

	public override string ToString()
	{
		return Value.ToString();
	}
}
