/// <summary>
/// Interface that allows importing of steerable references
/// </summary>
public interface IDataLoadable
{
	/// <summary>
	/// Loads the data from the specified loader 
	/// </summary>
	/// <param name="loader">Loader.</param>
	void LoadData(IDataLoader loader);
}
