using System;

/// <summary>
/// Enumerated type to indicate what card an offer visual image belongs to
/// </summary>
[Flags]
public enum OfferVisualTag
{
	/// <summary>
	/// The values are separate bits, so Chest | Monster gives 3; no member names 0.
	/// </summary>
	Chest = 1, Monster = 2
};
