/*
 * A Unity component for local notifications whose Awake, Start and OnDestroy methods do no work.
 */
using UnityEngine;
using MelriLor.Core;

namespace MelriLor.Notifications.Component {
	/// <summary>
	/// Local notifications.
	/// </summary>
	public class LocalNotificationsComponent : MonoBehaviour {

		#region Private Methods

		private void Awake() {
		}

		private void Start() {
		}

		private void OnDestroy() {
		}

		#endregion
	}
}
