namespace MelriLor.PCubed
{
	/// <summary>
	/// Runs handlers registered per back-end error code or per HTTP status code once a request
	/// has completed. Remove needs the same delegate that was added.
	/// </summary>
	public interface IRequestErrorHandler
	{
		void HandleErrors(Request request);
		void AddErrorHandler(Error errorCode, HandleRequestError handler);
		void AddErrorHandler(int httpStatusCode, HandleRequestError handler);
		void RemoveErrorHandler(Error errorCode, HandleRequestError handler);
		void RemoveErrorHandler(int httpStatusCode, HandleRequestError handler);
	}
}
