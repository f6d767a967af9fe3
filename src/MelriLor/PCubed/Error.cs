namespace MelriLor.PCubed
{
	/// <summary>
	/// Error codes of the back end, sent as "code" in a reply's "error" object. PCubedTimeOut is
	/// set on the client when no reply arrives in time.
	/// </summary>
	public enum Error : int
	{
		None = 0,
		UnknownError = 1000,
		ServiceUnavailable = 1001,
		OldAppVersion = 1002,
		InvalidSession = 1003,
		ExpiredSession = 1004,
		UserBanned = 1005,
		LoginFailed = 1006,
		CreateAccountFailed = 1007,
		UpgradeAccountFailed = 1008,
		BindFailed = 1009,
		InvalidFacebookToken = 1010,
		InvalidGoogleToken = 1011,
		PCubedTimeOut = 1000002,
	}
}
