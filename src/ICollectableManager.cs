using System.Collections.Generic;

/// <summary>
/// Contract defines all of the functionality that the traps and spell cards collection manager must provide access to.
/// NB: At this present time it does not include the collection manager for monsters
/// </summary>
public interface ICollectableManager
{
	/// <summary>
	/// Gets the collectables (base list).
	/// </summary>
	/// <value>The collectables.</value>
	List<ICollectable> Collectables { get; }

	/// <summary>
	/// Gets all entities that are not completely fully upgraded to max level.
	/// </summary>
	/// <returns>The unmaxed collectables.</returns>
	List<ICollectable> GetUnmaxedCollectables();

	/// <summary>
	/// Gets the collectable by identifier (null if not found).
	/// </summary>
	/// <returns>The collectable by identifier.</returns>
	/// <param name="id">Identifier.</param>
	ICollectable GetCollectableById(string id);
}
