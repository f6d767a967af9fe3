namespace MelriLor.PCubed
{
	/// <summary>
	/// Base of every back-end service. Start is called once the manager has built all services;
	/// subclasses overriding it need to call base to get the request manager.
	/// </summary>
	public abstract class OnlineService
	{
		protected IRequestManager m_requestManager;

		public virtual void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
		{
			m_requestManager = requestManager;
		}
	}
}
