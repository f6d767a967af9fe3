/* A simple interface that every unit that is required to have a statically loaded ID
 * Should and must implement. Set in editor via resource generation.
 */

public interface IDataBasedUnit
{
	/// <summary>
	/// ICollectable redeclares Id; one public Id property satisfies both declarations.
	/// </summary>
	string Id { get; }
}
