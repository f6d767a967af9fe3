/*
 * Base class for app-server services. Start gives each service the shared RequestManager and looks
 * up the PCubed user service through the service manager.
 */
using MelriLor.PCubed.Services;

namespace AppServer
{
	public abstract class OnlineService
	{
		protected RequestManager m_requestManager;
		protected MelriLor.PCubed.Services.UserService m_userService;
		
		public virtual void Start(RequestManager requestManager, OnlineServiceManager serviceManager)
		{
			m_requestManager = requestManager;
			m_userService = serviceManager.GetPCubedService<MelriLor.PCubed.Services.UserService>();
		}
	}
}
