/*
 * The callback type that IRequestErrorHandler runs for a registered back-end error code or HTTP
 * status code.
 */
namespace MelriLor.PCubed
{
	/// <summary>
	/// The handler receives the whole completed request, including its Status and ResponseData.
	/// </summary>
	public delegate void HandleRequestError(Request request);
}
