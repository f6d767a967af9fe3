/*
 * Adds one handler for expired app-server sessions on top of the base error handlers. It sets the
 * default server error context and logs the error, using the error's name and numeric code.
 */
using AppServer;
using MelriLor.PCubed;

public class RequestErrorHandler : BaseRequestErrorHandler
{
    public override void Initialise(PCubedManager pcubedManager, BaseAppServerManager serverManager)
    {
        base.Initialise(pcubedManager, serverManager);

        AddErrorHandler(AppServer.Error.ExpiredSession, OnSessionExpired);
    }

    private void OnSessionExpired(AppServer.Request request)
    {
        SetDefaultServerErrorContext(request.Status.Error.ToString(),
            (int)request.Status.Error);
        LogServerError("App server session expired.", (int)request.Status.Error);
    }
}
