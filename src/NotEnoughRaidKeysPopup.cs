/*
 * Plays the popup-open sound on enable. Its store button queues the PvP hub keys position, closes
 * at once and opens that hub.
 */
using UnityEngine;

public class NotEnoughRaidKeysPopup : Popup
{
	private void OnEnable()
	{
		ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
	}

	public void _Store()
	{
		ManagerCollection.Get<PurchaseManager>().SetQueuePvpScoreState(PurchaseManager.PVPHubPosition.Keys);
		CloseNow();
		ManagerCollection.Get<SceneTransitionManager>().ShowPopup(PopupType.PvPHub);
	}
}
