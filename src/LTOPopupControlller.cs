/*
 * Decides which limited time offer popups may be shown, queues them and shows them one at a time.
 * Frequency checks read a map from product ID to the raw server time of the last display.
 * OnDisplayPopup fills that map when a popup appears, and the profile delegate methods save and
 * load it. Callers queue offers and later run DisplayCoroutine, but forceShow starts it at once.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;


public class LTOPopupControlller : MonoBehaviour, IProfileDelegate
{
	[SerializeField] private OfferVisualCollection m_popupCollection;
	/// <summary>
	/// Keyed by product ID, with raw server times that are converted with DKCTime.ToDateTime when
	/// read. OnLTOExpired removes entries.
	/// </summary>
	private Dictionary<string, double> m_lastShowTimes = new	Dictionary<string, double>();
	/// <summary>
	/// Pending entries. DisplayCoroutine moves them to m_beingDisplayed, and while that list is
	/// non-empty any other display run waits.
	/// </summary>
	private List<ToDisplay> m_toDisplay = new List<ToDisplay>();
	private List<ToDisplay> m_beingDisplayed = new List<ToDisplay>();
	bool m_bootLoad = true;
	
	public bool OfferPopupQueued
	{
		get { return m_toDisplay.Count > 0; }
	}

	public void QueueToDisplayOfferPopup(LimitedTimeOffer offer, LimitedTimeOfferPopup.Origin origin, bool forceShow = false)
	{
		if(offer == null || offer.IsExpired)
		{
			return;
		}
		
		MelriLor.PCubed.Services.TimeService timeService = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<MelriLor.PCubed.Services.TimeService>();
		// get last show time for this LTO
		double lastShownTimeRaw = 0;
		System.DateTime lastShownTime = System.DateTime.MinValue;
		System.DateTime now = timeService.ComputedCurrentServerTime;
		System.TimeSpan sinceLastShown = System.TimeSpan.MinValue;
		bool hasBeenShown = false;
		// An offer absent from the map counts as never shown, and every frequency rule below
		// except Never then allows it.
		if(m_lastShowTimes.TryGetValue(offer.ProductId, out lastShownTimeRaw))
		{
			lastShownTime = DKCTime.ToDateTime(lastShownTimeRaw);
			sinceLastShown = now.Subtract(lastShownTime);
			hasBeenShown = true;
		}
		
		// check frequency
		bool allowDisplay = true;
		
		// if we need to check frequency
		if(!forceShow)
		{
			switch(offer.DisplayFrequency)
			{
				case PopupDisplayFrequency.EverySession:
					// m_bootLoad is cleared after the first batch that queues an offer, so only
					// that batch bypasses the already shown check this session.
					allowDisplay = m_bootLoad || !hasBeenShown;
					break;
					
				case PopupDisplayFrequency.Never:
					allowDisplay = false;
					break;
					
				case PopupDisplayFrequency.FirstSessionOfDay:
					// Compares the calendar dates of the server times, so an offer shown late one
					// day may show again shortly after midnight.
					allowDisplay = !hasBeenShown || now.Date != lastShownTime.Date;
					break;
					
				case PopupDisplayFrequency.FirstEventSession:
					allowDisplay = !hasBeenShown;
					break;
				
				// Unlisted frequencies leave allowDisplay true.
				default:
					break;
			}
		}
		
		if(!allowDisplay)
		{
			return;
		}

		QueueToDisplay(offer, origin);

		// A forced offer is shown right away together with anything else already queued, since
		// DisplayCoroutine takes the whole queue.
		if (forceShow)
		{
			StartCoroutine(DisplayCoroutine());
		}
	}



	private void QueueToDisplay(LimitedTimeOffer offer, LimitedTimeOfferPopup.Origin origin)
	{
		if(offer == null || offer.IsExpired)
		{
			if (offer != null)
			{
				DKCLog.Debug("**LTO** Offer expired for " + offer.ProductId);
			}

			return;
		}

		DKCLog.Debug("**LTO** Queueing offer popup for " + offer.ProductId);
		

		// Searching from the end, only the first entry for the same event is removed, so a newer
		// offer for that event replaces it at the back of the queue.
		for (int i = m_toDisplay.Count - 1; i >= 0; i--)
		{
			if (m_toDisplay[i].offer.EventID == offer.EventID)
			{
				m_toDisplay.RemoveAt(i);
				break;
			}
		}
		
		m_toDisplay.Add(new ToDisplay{offer = offer, origin = origin});
	}
	
	private struct ToDisplay
	{
		public	LimitedTimeOffer			offer;
		public	LimitedTimeOfferPopup.Origin	origin;
	}
	
	private IEnumerator DisplayOfferPopup(LimitedTimeOffer offer, LimitedTimeOfferPopup.Origin origin)
	{
		// An offer without bundle data (a Once offer already bought) has nothing to show, as in
		// LimitedTimeOfferPopup.
		if(offer == null || offer.IsExpired || offer.BundleData == null)
		{
			DKCLog.Warning("**LTO** Offer expired or not valid");
			yield break;
		}

		DKCLog.Debug("**LTO** Displaying offer popup for " + offer.ProductId);
		
		// The tutorial blocks every origin except NUFpopup.
		if(origin != LimitedTimeOfferPopup.Origin.NUFpopup && ManagerCollection.Get<TutorialManager>().IsTutorialActive())
		{
			DKCLog.Debug("**LTO** Tutorial active, cant show offer " + offer.ProductId);
			yield break;
		}
		
		// The bundle's popup ID wins over the event's. With neither set, or with no matching
		// definition or template, nothing is shown and an error is logged.
		string popupVisualsId = null;
		if(!string.IsNullOrEmpty(offer.BundleData.PopupID))
		{
			popupVisualsId = offer.BundleData.PopupID;
		}
		else if(!string.IsNullOrEmpty(offer.EventData.PopupID))
		{
			popupVisualsId = offer.EventData.PopupID;
		}
		
		OfferVisualDefinition visualDefinition = null;
		if(popupVisualsId != null)
		{
			visualDefinition = m_popupCollection.GetDefinitionByStringId(popupVisualsId, true);
		}
		
		GameObject visualsPrefab = null;
		if(visualDefinition != null)
		{
			visualsPrefab = visualDefinition.Template;
		}
		
		if(visualsPrefab != null)
		{
			PopupType popupType = PopupType.LimitedTimeEvent;
			// OnDisplayPopup is passed as the callback so the show time is recorded once the popup
			// is populated.
			yield return StartCoroutine(LimitedTimeOfferPopup.ShowCoroutine(this, popupType, visualsPrefab, origin, offer, OnDisplayPopup));
		}
		else
		{
			DKCLog.Error("**LTO** No visual prefab defined for offer " + offer.ProductId + ", PopupID: " + (popupVisualsId ?? string.Empty));
			yield break;
		}
	}
	public void OnDisplayPopup(string productID)
	{
		// Stores the current server time for this product and asks the profile to queue a save for
		// this delegate.
		m_lastShowTimes[productID] = ManagerCollection.Get<OnlineServiceManager>().GetPCubedService<MelriLor.PCubed.Services.TimeService>().ComputedCurrentServerTimeRaw;
		SingletonInstance<Profile>.Instance.QueueSave(this);
	}
	
	public IEnumerator DisplayCoroutine(LimitedTimeOfferPopup.Origin originOverride = LimitedTimeOfferPopup.Origin.none)
	{
		// already displaying another offer, wait until it's complete
		while(m_beingDisplayed.Count > 0)
		{
			yield return 0;	
		}

		// populate display list
		m_beingDisplayed.AddRange(m_toDisplay);
		m_toDisplay.Clear();

		DKCLog.Debug("**LTO** DisplayCoroutine called");

		// display one by one
		for(int i = 0; i < m_beingDisplayed.Count; ++i)
		{
			LimitedTimeOffer offer = m_beingDisplayed[i].offer;
			// Origin.none means no override, so each entry keeps the origin it was queued with.
			LimitedTimeOfferPopup.Origin origin = originOverride == LimitedTimeOfferPopup.Origin.none ? m_beingDisplayed[i].origin : originOverride;
			
			// Waiting on each popup keeps them sequential: the next one opens only after the
			// previous coroutine ends.
			yield return StartCoroutine(DisplayOfferPopup(offer, origin));
		}
		
		// remove the ones displayed from the queue
		m_beingDisplayed.Clear();
	}
	
	public void QueueToDisplayOfferPopups(List<LimitedTimeOffer> m_availableOffers, LimitedTimeOfferPopup.Origin origin, bool forceShow = false)
	{
		DKCLog.Debug("**LTO** ShowOfferPopups called");
		
		for (int i = 0; i < m_availableOffers.Count; ++i)
		{
			QueueToDisplayOfferPopup(m_availableOffers[i], origin, forceShow);
		}
		// m_bootLoad is cleared whenever the queue holds anything after the loop, even if this
		// call rejected every offer but earlier entries were waiting.
		if (OfferPopupQueued)
		{
			m_bootLoad = false;
		}
	}

	public void OnLTOExpired(LimitedTimeOffer offer)
	{
		if(m_lastShowTimes.ContainsKey(offer.ProductId))
		{
			m_lastShowTimes.Remove(offer.ProductId);
		}
	}


	#region IProfileDelegate

	public string Id { get { return GetType().Name; } }
	
	public void SaveProfile()
	{
		MelriLor.Core.Storage.DictionaryValue	targetDictionary = MelriLor.Core.Storage.KeyValueStorage.GrabDictionary("dojo:ltopc");
		// Clearing first makes the stored dictionary match the map exactly, so removed product IDs
		// do not linger.
		targetDictionary.BulkClear();
		foreach(string key in m_lastShowTimes.Keys)
		{
			targetDictionary.BulkSet(key, m_lastShowTimes[key]);
		}
		targetDictionary.FinishBulk();
	}
	
	public void LoadProfile()
	{
		// Clearing first means a load replaces the in-memory times rather than merging with them.
		m_lastShowTimes.Clear();
		
		MelriLor.Core.Storage.DictionaryValue	loadedDictionary;
		if(MelriLor.Core.Storage.KeyValueStorage.TryGetKeyValue("dojo:ltopc", out loadedDictionary))
		{
			foreach(string key in loadedDictionary.Keys)
			{
				m_lastShowTimes.Add(key, (double)loadedDictionary[key]);
			}
		}
	}
	
	public void PostLoadProfile() {}
	

	#endregion
}
