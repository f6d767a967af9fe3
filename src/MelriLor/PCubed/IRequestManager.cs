namespace MelriLor.PCubed
{
	/// <summary>
	/// Sends requests to the back end; UpdateRequests must be called repeatedly for replies to be
	/// handled.
	/// </summary>
	public interface IRequestManager
	{
		void SendRequest(Request r);
		void UpdateRequests();
	}
}
