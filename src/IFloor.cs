using UnityEngine;

/// <summary>
/// IFloor defines the contract for an object which represents a floor,
/// with access to required data.
/// </summary>
public interface IFloor
{
	RaidLocators RaidLocators { get; }

	/// <summary>
	/// Each floor has separate parent transforms for damage numbers and for other room UI.
	/// </summary>
	Transform DamageNumberContainer { get; }
	Transform RoomUIContainer { get; }
}
