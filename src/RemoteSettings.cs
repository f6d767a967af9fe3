/*
 * Holds per-platform flags in a ScriptableObject asset: whether to submit profile updates and
 * losses, keep a profile backup and use remote verification. The backup and verification flags
 * default to true, and both submission flags default to false.
 */
using System;
using UnityEngine;

public class RemoteSettings : ScriptableObject
{
	[Serializable]
	public class PlatformSettings
	{
		[SerializeField]
		private bool m_submitProfileUpdates;

		[SerializeField]
		private bool m_submitProfileLoss;

		[SerializeField]
		private bool m_saveProfileBackup = true;

		[SerializeField]
		private bool m_remoteVerification = true;

		public bool IsSavingProfileBackup
		{
			get
			{
				return m_saveProfileBackup;
			}
		}

		public bool IsReportingProfileLossEnabled
		{
			get
			{
				return m_submitProfileLoss;
			}
		}

		public bool IsReportingProfileUpdatesEnabled
		{
			get
			{
				return m_submitProfileUpdates;
			}
		}

		public bool IsRemoteVerificationEnabled
		{
			get
			{
				return m_remoteVerification;
			}
		}
	}

	[SerializeField]
	private PlatformSettings m_androidSettings;

	[SerializeField]
	private PlatformSettings m_iosSettings;

	public PlatformSettings Settings
	{
		get
		{
			return m_androidSettings;
		}
	}
}
