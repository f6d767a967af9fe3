namespace MelriLor.PCubed
{
	/// <summary>
	/// Gives access to the running online services.
	/// </summary>
	public interface IOnlineServiceManager
	{
		/// <summary>
		/// The first service that is a T, or null when there is none.
		/// </summary>
		T GetService<T>() where T : OnlineService;
	}
}
