/*
 * Outcome of a raid: the chest it yields and whether the player won.
 */
using UnityEngine;

public interface IRaidResult
{
	Chest Chest { get; }

	bool PlayerSucceeded();
};
