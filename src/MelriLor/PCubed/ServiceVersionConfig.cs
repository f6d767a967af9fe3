using System;
using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.PCubed
{
	/// <summary>
	/// Which services PCubedManager builds, and which version of each.
	/// </summary>
	public class ServiceVersionConfig : ScriptableObject
	{
		[Serializable]
		public class SelectedService
		{
			/// <summary>
			/// The service's class name, e.g. "UserService".
			/// </summary>
			public string Service;
			public int Version = 1;
		}

		private static readonly string[] s_defaultServices =
		{
			"UserService",
			"TimeService",
			"LeaderboardService",
			"RewardService",
			"RemoteConfigService",
			"PublicUserStateService",
			"PrivateUserStateService",
			"BlobService",
			"AWSServicesService",
			"MessagingService",
			"LimitedTimeEventService",
			"DeviceService",
		};

		public List<SelectedService> SelectedServices = new List<SelectedService>();

		/// <summary>
		/// A new config selecting version 1 of every service, for a manager with none set.
		/// </summary>
		public static ServiceVersionConfig DefaultConfig
		{
			get
			{
				ServiceVersionConfig config = CreateInstance<ServiceVersionConfig>();
				for (int i = 0; i < s_defaultServices.Length; ++i)
				{
					config.SelectedServices.Add(new SelectedService() { Service = s_defaultServices[i], Version = 1 });
				}
				return config;
			}
		}
	}
}
