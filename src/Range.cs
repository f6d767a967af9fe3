using System;

public enum Range
{
	/// <summary>Only when in the same room.</summary>
	Melee,
	/// <summary>Only when in an adjacent room.</summary>
	Ranged,
	/// <summary>At any time, even across levels.</summary>
	LongRanged,
	/// <summary>
	/// MAX is 3, one past the last range; new ranges go above it.
	/// </summary>
	MAX
}
