using System;
using System.Collections.Generic;
using UnityEngine.Networking;

namespace MelriLor.PCubed.Services
{
	/// <summary>
	/// One named remote config: a version, a set of values, and optionally a payload to download.
	/// Its data tree has "resource_name", "version", "data" (the values) and "payload".
	/// </summary>
	public class RemoteConfigResource
	{
		public enum PayloadState
		{
			/// <summary>
			/// Not downloaded, or unloaded since; also the state of a resource without a payload.
			/// </summary>
			NotLoaded,
			Pending,
			Loaded,
			Error
		}

		private IDictionary<string, object> m_values = new Dictionary<string, object>();
		private IDictionary<string, object> m_payloadTree;
		private PayloadDescription m_payloadDescription;

		public string Name { get; private set; }
		public int Version { get; private set; }

		/// <summary>
		/// The finished download, or null until the payload is loaded.
		/// </summary>
		public UnityWebRequest Payload { get; private set; }
		public PayloadState PayloadLoadedState { get; private set; }

		/// <summary>
		/// resource_name is required. With updateOnly, fields missing from the tree keep their
		/// current values, as for a server reply listing an unchanged resource; otherwise version is
		/// required too and missing data or payload are cleared. A changed payload drops the one
		/// already downloaded.
		/// </summary>
		public bool LoadFromDataTree(IDictionary<string, object> dataTree, bool updateOnly)
		{
			string name;
			int version;
			if (!Helpers.TryGetTypedValue(dataTree, "resource_name", out name))
			{
				return false;
			}

			bool hasVersion = Helpers.TryGetTypedValue(dataTree, "version", out version);
			if (!hasVersion && !updateOnly)
			{
				return false;
			}

			Name = name;
			if (hasVersion)
			{
				Version = version;
			}

			IDictionary<string, object> values;
			if (Helpers.TryGetTypedValue(dataTree, "data", out values))
			{
				m_values = values;
			}
			else if (!updateOnly)
			{
				m_values = new Dictionary<string, object>();
			}

			IDictionary<string, object> payloadTree;
			if (Helpers.TryGetTypedValue(dataTree, "payload", out payloadTree))
			{
				PayloadDescription payload = PayloadDescription.CreateFromDataTree(payloadTree);
				if (!SamePayload(payload, m_payloadDescription))
				{
					UnloadPayload();
				}
				m_payloadTree = payloadTree;
				m_payloadDescription = payload;
			}
			else if (!updateOnly)
			{
				UnloadPayload();
				m_payloadTree = null;
				m_payloadDescription = null;
			}

			return true;
		}

		public IDictionary<string, object> ToDataTree()
		{
			var dataTree = new Dictionary<string, object>()
			{
				{ "resource_name", Name },
				{ "version", Version },
				{ "data", m_values }
			};

			if (m_payloadTree != null)
			{
				dataTree["payload"] = m_payloadTree;
			}

			return dataTree;
		}

		/// <summary>
		/// The value under key in the resource's data, or defaultValue when absent or of another
		/// type.
		/// </summary>
		public T GetResourceValue<T>(string key, T defaultValue)
		{
			T value;
			Helpers.TryGetTypedValue(m_values, key, defaultValue, out value);
			return value;
		}

		/// <summary>
		/// Starts downloading the payload. Nothing happens when there is no payload, or when it is
		/// loaded or downloading and force is not set. onDownloadFinished is called (with this
		/// resource as context) only for a download that was started, once it has finished.
		/// </summary>
		public void DownloadPayload(bool force, Action<object, UnityWebRequest> onDownloadFinished)
		{
			if (m_payloadDescription == null)
			{
				return;
			}

			if (!force && (PayloadLoadedState == PayloadState.Loaded || PayloadLoadedState == PayloadState.Pending))
			{
				return;
			}

			PayloadLoadedState = PayloadState.Pending;
			CoreObjectManager.Downloader.DownloadPayload(m_payloadDescription, this, (object context, UnityWebRequest www) =>
			{
				if (www.isNetworkError || www.isHttpError)
				{
					Core.Log.Warning("RemoteConfigResource {0}: payload download failed: {1}", Name, www.error);
					Payload = null;
					PayloadLoadedState = PayloadState.Error;
				}
				else
				{
					Payload = www;
					PayloadLoadedState = PayloadState.Loaded;
				}

				if (onDownloadFinished != null)
				{
					onDownloadFinished(context, www);
				}
			});
		}

		/// <summary>
		/// Releases the downloaded payload; it can be downloaded again later.
		/// </summary>
		public void UnloadPayload()
		{
			if (Payload != null)
			{
				Payload.Dispose();
				Payload = null;
			}

			PayloadLoadedState = PayloadState.NotLoaded;
		}

		private static bool SamePayload(PayloadDescription a, PayloadDescription b)
		{
			if (a == null || b == null)
			{
				return a == b;
			}

			return a.URL == b.URL && a.Version == b.Version && a.CRC == b.CRC;
		}
	}
}
