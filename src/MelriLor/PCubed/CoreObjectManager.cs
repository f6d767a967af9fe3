using MelriLor.PCubed.Services;

namespace MelriLor.PCubed
{
	/// <summary>
	/// Global service locator; its properties are null until assigned elsewhere.
	/// </summary>
	public static class CoreObjectManager
	{
		/// <summary>
		/// Access to the online server request object.
		/// </summary>
		public static IRequestManager ServerConnection { get; set; }

		/// <summary>
		/// Access to the online game manager.
		/// </summary>
		public static IOnlineServiceManager ServiceManager { get; set; }

		/// <summary>
		/// Access to the file downloader object used for downloading data.
		/// </summary>
		public static WWWDownloader Downloader { get; set; }
	}
}
