/*
 * Declares numeric request error codes and the shapes for reacting to them: an error handler adds
 * and removes HandleRequestError callbacks per Error code and processes a Request's errors, and a
 * response handler is told when a Request's response arrives.
 */
namespace AppServer
{
    public enum Error : int
    {
        None = 0,
        UnknownError = 1000,
        InternalError = 1001,
        BadRequest = 1003,
        ExpiredSession = 1004,
        HTTPUnhandled = 1000001,
        TimeOut = 1000002,
    }

    public delegate void HandleRequestError(Request r);

    public interface IRequestErrorHandler
    {
        void HandleErrors(Request request);
        void AddErrorHandler(Error errorCode, HandleRequestError handler);
        void RemoveErrorHandler(Error errorCode, HandleRequestError handler);
    }

    public interface IResponseHandler
    {
        void OnResponseReceived(Request request);
    }
}
