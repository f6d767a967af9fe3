/// <summary>
/// Base interface to defining objects that need to initials/teardown services.
/// </summary>
public interface IInitialised {
	/// <summary>
	/// Used to initialised the instance.
	/// </summary>
	void Initialise();

	/// <summary>
	/// Shutdown the instance and finalise/clean-up
	/// </summary>
	void Shutdown();
}
