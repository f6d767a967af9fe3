using System;

/// <summary>
/// Definition for any object that returns data pertaining to its location in the world.
/// </summary>
public interface ISpellLocation
{
	/// <summary>
	/// Gets the x axial position in world space.
	/// </summary>
	/// <value>The position in the environment.</value>
	float RoomPosition { get; }

	/// <summary>
	/// Gets the index of the monsters current room.
	/// </summary>
	/// <value>The index of the room.</value>
	int RoomIndex { get; }

	/// <summary>
	/// Gets the index of the environment the monster is currently on.
	/// </summary>
	/// <value>The index.</value>
	int EnvironmentIndex { get; }

	/// <summary>
	/// Queries if the object is able to perform actions like receiving attacks from spells/enemies/traps.
	/// </summary>
	/// <returns><c>true</c>, if character is alive and still performing console actions, <c>false</c> otherwise.</returns>
	bool IsAlive ();

	/// <summary>
	/// Each hit raises this with its DamageInfo. Subscribers must unsubscribe before they are
	/// discarded, or the event keeps them reachable.
	/// </summary>
	event Action<DamageInfo> Hurt;
}
