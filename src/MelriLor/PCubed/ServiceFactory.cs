using System;
using System.Collections.Generic;
using MelriLor.PCubed.Services;

namespace MelriLor.PCubed
{
	/// <summary>
	/// Builds a service from its name and version, as a ServiceVersionConfig selects it.
	/// </summary>
	public class ServiceFactory
	{
		private static ServiceFactory s_instance;

		public static ServiceFactory Instance
		{
			get
			{
				if (s_instance == null)
				{
					s_instance = new ServiceFactory();
				}
				return s_instance;
			}
		}

		/// <summary>
		/// Keyed by "name/version".
		/// </summary>
		private readonly Dictionary<string, Func<OnlineService>> m_constructors = new Dictionary<string, Func<OnlineService>>()
		{
			{ "UserService/1", () => new UserService() },
			{ "TimeService/1", () => new TimeService() },
			{ "LeaderboardService/1", () => new LeaderboardService() },
			{ "RewardService/1", () => new RewardService() },
			{ "RemoteConfigService/1", () => new RemoteConfigService() },
			{ "PublicUserStateService/1", () => new PublicUserStateService() },
			{ "PrivateUserStateService/1", () => new PrivateUserStateService() },
			{ "BlobService/1", () => new BlobService() },
			{ "AWSServicesService/1", () => new AWSServicesService() },
			{ "MessagingService/1", () => new MessagingService() },
			{ "LimitedTimeEventService/1", () => new LimitedTimeEventService() },
			{ "DeviceService/1", () => new DeviceService() },
		};

		/// <summary>
		/// A new instance of the service, or null (with a warning) for a name or version that does
		/// not exist.
		/// </summary>
		public OnlineService ConstructService(string service, int version)
		{
			Func<OnlineService> constructor;
			if (m_constructors.TryGetValue(service + "/" + version, out constructor))
			{
				return constructor();
			}

			Core.Log.Warning("ServiceFactory: no service {0} of version {1}", service, version);
			return null;
		}
	}
}
