using System;
using UnityEngine;

namespace MelriLor.PCubed
{
	/// <summary>
	/// Where and as which app to connect: the server address, the app key sent with every
	/// request, and the app secret used to sign them. An asset found through ConfigManager, or the
	/// one set on PCubedManager.
	/// </summary>
	[Serializable]
	public class ConnectionConfig : ScriptableObject
	{
		/// <summary>
		/// A byte array kept as its own serialised object.
		/// </summary>
		[Serializable]
		public class SpecialByteArray
		{
			public byte[] Bytes;
		}

		/// <summary>
		/// Base URL that request paths are appended to; the handshake replaces it with the API
		/// server's address.
		/// </summary>
		public string ServerURL;
		public string AppKey;
		public SpecialByteArray AppSecretBytes;
	}
}
