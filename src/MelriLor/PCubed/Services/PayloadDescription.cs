using System.Collections.Generic;

namespace MelriLor.PCubed.Services
{
	/// <summary>
	/// Where to download a payload (a file or asset bundle attached to a message or config), with
	/// the version and CRC that asset bundle downloads check.
	/// </summary>
	public class PayloadDescription
	{
		public string URL { get; private set; }
		public uint Version { get; private set; }
		public uint CRC { get; private set; }

		/// <summary>
		/// Reads "url" (required), "version" and "crc" (0 when absent); null without a url.
		/// </summary>
		public static PayloadDescription CreateFromDataTree(IDictionary<string, object> dataTree)
		{
			string url;
			if (!Helpers.TryGetTypedValue(dataTree, "url", out url))
			{
				return null;
			}

			uint version;
			uint crc;
			Helpers.TryGetTypedValue(dataTree, "version", 0u, out version);
			Helpers.TryGetTypedValue(dataTree, "crc", 0u, out crc);

			return new PayloadDescription() { URL = url, Version = version, CRC = crc };
		}

		public override string ToString()
		{
			return string.Format("[PayloadDescription: URL={0}, Version={1}, CRC={2}]", URL, Version, CRC);
		}
	}
}
