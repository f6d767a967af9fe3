/// <summary>
/// A popup trigger for the notifications-enable popup that keeps its trigger count under its own
/// profile name and needs no setup or teardown.
/// </summary>
public class EnableNotificationsTrigger : PopupTrigger, IInitialised
{
    protected override string TriggerProfileName { get { return "EnableNotificationsTriggerCount"; } }

    protected override PopupType PopupType { get { return global::PopupType.EnableNotifications; } }

    public void Initialise()
    {
    }

    public void Shutdown()
    {
    }
}
