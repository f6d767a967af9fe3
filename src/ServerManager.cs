/*
 * Sets up the app server services. It creates the request manager, builds the user and event
 * services and adds them to m_services, then starts every service in that list with the shared
 * request manager.
 */
using AppServer;

public sealed class ServerManager : BaseAppServerManager
{
    public UserService UserService { get; private set; }
    public EventService EventService { get; private set; }

    protected override void InitialiseServices(OnlineServiceManager onlineServiceManager)
    {
        // Must come first, because each service's Start receives m_requestManager.
        CreateRequestManager();

        UserService = new UserService();
        EventService = new EventService();

        m_services.Add(UserService);
        m_services.Add(EventService);

        // Start services
        for (int i = 0; i < m_services.Count; ++i)
        {
            OnlineService service = m_services[i];
            service.Start(m_requestManager, onlineServiceManager);
        }
    }
}
