/*
 * Shows the not-enough-gems popup with optional CTA analytics and sends its store button to the
 * gem store. ShowCoroutine loads the popup and hands it the analytics fields. Populate then logs
 * an impression and plays the open sound. _Store logs a conversion and opens the store popup.
 */
using System.Collections;
using UnityEngine;

public class NotEnoughGemsPopup : Popup
{
	private string m_impressionName;
	private CTAAnalyticGenerator.CTACategory m_category;
	private string m_subcategory;

	public static IEnumerator ShowCoroutine(MonoBehaviour coroutineRunner, string impressionName = null,
		CTAAnalyticGenerator.CTACategory category = CTAAnalyticGenerator.CTACategory.IAP, string subcategory = null)
	{
		var sceneManager = ManagerCollection.Get<SceneTransitionManager>();
		yield return coroutineRunner.StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.NotEnoughGems));
		var popup = sceneManager.GetCurrentPopup<NotEnoughGemsPopup>();
		if(popup != null)
		{
			popup.m_impressionName = impressionName;
			popup.m_category = category;
			popup.m_subcategory = subcategory;
			popup.Populate();
			yield return popup.WaitForClose();
		}
	}

	private void Populate()
	{
		// Analytics are sent only when both the impression name and the subcategory are given.
		if(m_impressionName != null && m_subcategory != null)
		{
			CTAAnalyticGenerator.GenerateCTAAnalyticEvent(m_impressionName, CTAAnalyticGenerator.CountType.Impression,
				m_category, m_subcategory);
		}

		ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
	}

	public void _Store()
	{
		if(m_impressionName != null && m_subcategory != null)
		{
			CTAAnalyticGenerator.GenerateCTAAnalyticEvent(m_impressionName, CTAAnalyticGenerator.CountType.Conversion,
				m_category, m_subcategory);
		}

		ManagerCollection.Get<PurchaseManager>().SetQueueScoreState(PurchaseManager.StorePosition.Gems);
		// The store coroutine runs on the scene transition manager, not on this closing popup. A
		// null impression name still gives "_Store" as the store's impression name.
		CloseNow();
		// Show new popup the one in a bit to avoid a jarring transition
		ManagerCollection.Get<SceneTransitionManager>().StartCoroutine(StorePopup.ShowCoroutine(m_impressionName + "_Store",
			m_category, m_subcategory));
	}
}
