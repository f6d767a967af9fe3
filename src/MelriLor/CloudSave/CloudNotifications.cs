/*
 * Forwards a key passed to OnKeyValueChanged to the static OnKeyValueChangedEvent handler, doing
 * nothing when no handler is assigned.
 */
using UnityEngine;
using MelriLor.Core;
using MelriLor.Core.Storage;

namespace MelriLor.CloudSave
{
    public class CloudNotifications : MonoBehaviour
    {
        public static System.Action<string> OnKeyValueChangedEvent;

        public void OnKeyValueChanged(string key)
        {
            if (OnKeyValueChangedEvent != null)
            {
                OnKeyValueChangedEvent(key);
            }
        }
    }

}
