/*
 * Plays the popup-open sound on enable. Its store button queues the gold store position, closes
 * the popup and opens the store.
 */
using UnityEngine;

public class NotEnoughGoldPopup : Popup
{
	private void OnEnable()
	{
		ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
	}

	public void _Store()
	{
		ManagerCollection.Get<PurchaseManager>().SetQueueScoreState(PurchaseManager.StorePosition.Gold);
		Close();
		ManagerCollection.Get<SceneTransitionManager>().ShowPopup(PopupType.Store);
	}
}
