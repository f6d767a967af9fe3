/*
 * A scriptable asset that holds the app-server base URL and the two secret byte arrays used to
 * derive the POST and GET signing keys.
 */
using UnityEngine;
using PCubed = MelriLor.PCubed;

namespace AppServer
{
    [System.Serializable]
    public class ConnectionConfig : ScriptableObject
    {
        public PCubed.ConnectionConfig.SpecialByteArray PSecretBytes;
        public PCubed.ConnectionConfig.SpecialByteArray GSecretBytes;
        public string ServerURL;
    }
}
