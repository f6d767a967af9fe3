/// <summary>
/// Interface defines all of the commonality between Monsters, Traps and Spell Cards.
/// </summary>
public interface ICollectable : IDataBasedUnit
{
	/// <summary>
	/// User has fulfilled all requirements to unlock this character.
	/// </summary>
	/// <value><c>true</c> if this instance is unlocked; otherwise, <c>false</c>.</value>
	/// <remarks>User may not necessary have "Purchased" this character.</remarks>
	bool IsUnlocked { get; }

	/// <summary>
	/// Character is in active inventory, user can pick and spend XP to level up etc.
	/// </summary>
	/// <value><c>true</c> if this instance is owned/unlocked; otherwise, <c>false</c>.</value>
	/// <remarks>As user progresses through the game, they will gain access.</remarks>
	bool IsOwned { get; }

	/// <summary>
	/// User has never viewed the update for this character.
	/// </summary>
	/// <value><c>true</c> if this instance is new; otherwise, <c>false</c>.</value>
	bool IsNew { get; }

	/// <summary>
	/// Whether or not this character has been seen/acknowledged in the monster collection or not
	/// </summary>
	/// <value><c>true</c> if this instance has been viewed in collection before; otherwise, <c>false</c>.</value>
	bool HasSeenInCollection { get; }

	/// <summary>
	/// This character is a limited edition (As a result of an offer in the LTO)
	/// Used mainly to influence the chest monster spawns.
	/// </summary>
	/// <value><c>true</c> if this instance is limited edition; otherwise, <c>false</c>.</value>
	bool IsLimitedEdition { get; }

	/// <summary>
	/// Unique identifier for this instance within the master list of entities.
	/// </summary>
	/// <value>The unique identifier.</value>
	string Id { get; }

	/// <summary>
	/// Gets the Rarity of this character.
	/// </summary>
	/// <value>The rarity.</value>
	Rarity Rarity { get; }
	
	/// <summary>
	/// Gets the base weight, without duplicates.
	/// </summary>
	/// <value>The weight.</value>
	int FirstTimeWeight { get; }
	
	/// <summary>
	/// Gets the whole weight, with the duplicate priority bonus.
	/// </summary>
	/// <value>The weight.</value>
	int Weight { get; }
	
	/// <summary>
	/// Gets the level.
	/// </summary>
	/// <value>The level.</value>
	int Level { get; }

	/// <summary>
	/// Query to determine if this instance of a collectable can be levelled.
	/// </summary>
	/// <returns>Yes/No."</returns>
	bool CanLevelUp();

	/// <summary>
	/// Query to determine of this instance is at max level.
	/// </summary>
	/// <returns>Yes/No.</returns>
	bool IsLevelMaxed();

	/// <summary>
	/// Levels up the character +1 level.
	/// </summary>
	void LevelUp();

	/// <summary>
	/// Sets the level so (only used during profile reset).
	/// </summary>
	/// <param name="level">Level.</param>
	void SetLevel(int level);

	/// <summary>
	/// Number of duplicates remaining in possession
	/// </summary>
	/// <value>The duplicates.</value>
	int Duplicates { get; }

	/// <summary>
	/// Calculates the total duplicates acquired for this character.
	/// </summary>
	/// <returns>The total duplicates acquired.</returns>
	int CalculateTotalDuplicatesAcquired();

	/// <summary>
	/// Calculates the number of duplicates required to level up from this instance.
	/// </summary>
	/// <returns>Quantity.</returns>
	int DuplicatesRequiredForNextLevel();

	/// <summary>
	/// Adopt the instance into possession (unlock).
	/// </summary>
	void Adopt();

	/// <summary>
	/// Adds the specified quantity of duplicates to the current collection.
	/// </summary>
	/// <param name="quantity">Quantity.</param>
	void AddDuplicates(int quantity);
	
	/// <summary>
	/// Clear the new flag for this character, use when user has viewed its update
	/// </summary>
	void ClearNewFlag();
}
