/*
 * Turns push-registration results that arrive by method name into C# events. Each message constant
 * holds exactly the name of one private handler, so a Unity message sent with that name reaches
 * the handler. The handler passes the token or error text to DeviceRegistered or
 * DeviceRegistrationError subscribers. When there are no subscribers, it does nothing further.
 */
using System;
using UnityEngine;
using MelriLor.Core;

namespace MelriLor.Notifications.Component {

	/// <summary>
	/// Push notifications.
	/// </summary>
	public class PushNotificationsComponent : SingletonBehaviour<PushNotificationsComponent> {

		#region Messages

		internal const string DeviceRegisteredMessage = "OnPushNotificationsDeviceRegistered";
		internal const string DeviceRegistrationErrorMessage = "OnPushNotificationsDeviceRegistrationError";

		#endregion

		#region Events

		public event Action<String> DeviceRegistered;
		public event Action<String> DeviceRegistrationError;

		#endregion

		#region Private Methods

		private void Awake() {

		}

		private void Start() {
		}

		private void OnDestroy() {
		}

		private void OnPushNotificationsDeviceRegistered( String pushToken ) {
			
			if (DeviceRegistered != null) {
				DeviceRegistered( pushToken );
			}
		}

		private void OnPushNotificationsDeviceRegistrationError( String error ) {
			
			// The error is logged even when nobody subscribes to DeviceRegistrationError.
			UnityEngine.Debug.Log("PUSH ERROR: " + error);


			if(DeviceRegistrationError != null) {
				DeviceRegistrationError( error );
			}
		}

		#endregion
	}
}
