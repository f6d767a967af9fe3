/// <summary>
/// Inteface defining what environment object must provide access to.
/// </summary>
public interface IRaidEnvironment
{
	/// <summary>
	/// Gets the index.
	/// </summary>
	/// <value>The index.</value>
	int Index { get; }

	/// <summary>
	/// Queries the number of unlocked rooms.
	/// </summary>
	/// <returns>The unlocked rooms.</returns>
	int RoomsUnlockedCount ();

	/// <summary>
	/// Test to determine if a floor is unlock in the given environment and returns true if so.
	/// </summary>
	/// <param name="floor">Floor.</param>
	/// <returns><c>true</c>, if is unlocked was floored, <c>false</c> otherwise.</returns>
	bool FloorIsUnlocked (int floor);
}
