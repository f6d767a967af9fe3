/// <summary>
/// Queryable type to determine Profile functionality.
/// </summary>
public interface IProfileDelegate
{
	/// <summary>
	/// Id is read-only, so each delegate's identifier is fixed by its implementation.
	/// </summary>
	string Id { get; }

	/// <summary>
	/// Tells the delegate to save
	/// </summary>
	void SaveProfile();

	/// <summary>
	/// Tells the delegate to load
	/// </summary>
	void LoadProfile();

	/// <summary>
	/// Tells the delegate to load
	/// </summary>
	void PostLoadProfile();
}
