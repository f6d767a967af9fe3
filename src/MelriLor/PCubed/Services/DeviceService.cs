using UnityEngine;

namespace MelriLor.PCubed.Services
{
	/// <summary>
	/// Tells the server which device the current user plays on.
	/// </summary>
	public class DeviceService : OnlineService
	{
		private UserService m_userService;

		public override void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
		{
			base.Start(requestManager, serviceManager);

			m_userService = serviceManager.GetService<UserService>();
		}

		/// <summary>
		/// Sends the device's model, operating system and identifier for the current user.
		/// </summary>
		public AsyncPCubedOperation<bool> RegisterDeviceInformation()
		{
			Request request = new Request("/device/register", m_userService.CurrentUser);
			request.SetArgument("platform", "android");
			request.SetArgument("model", SystemInfo.deviceModel);
			request.SetArgument("os", SystemInfo.operatingSystem);
			request.SetArgument("device_id", SystemInfo.deviceUniqueIdentifier);

			AsyncPCubedOperation<bool> op = new AsyncPCubedOperation<bool>(request);
			request.SetCompleteCallback((r) => { op.Complete(r.IsSuccessful); });

			m_requestManager.SendRequest(request);
			return op;
		}
	}
}
