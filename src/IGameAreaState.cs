/// <summary>
/// All current game areas must expose this interface to allow common access of a consistent state using a simple model.
/// </summary>
public interface IGameAreaState
{
	/// <summary>
	/// Gets the game area represented by this instance.
	/// </summary>
	/// <value>The game area.</value>
	GameAreas GameArea { get; }

	/// <summary>
	/// Gets the type of the badge.
	/// </summary>
	/// <value>The type of the badge.</value>
	BadgeTypes BadgeType { get; }

	/// <summary>
	/// Gets the badge count.
	/// </summary>
	/// <value>The badge count.</value>
	int BadgeCount { get; }

	/// <summary>
	/// Is this state a call to action style
	/// </summary>
	/// <value>The is C.</value>
	bool IsCTA { get; }

	/// <summary>
	/// Is this game area unlocked and available to the player?
	/// </summary>
	/// <value><c>true</c> if is available; otherwise, <c>false</c>.</value>
	bool IsAvailable { get; }
}
