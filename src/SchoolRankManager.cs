/*
 * Holds each faction's event score, rank, underdog and top-faction flags and recruitment state,
 * and fetches them from the online EventService. Each request coroutine waits on RetryableWait,
 * stops silently on failure and reads keys from the response dictionary. Score maps go through
 * SetFactionScores, which sets each score and recomputes ranks. Every lookup takes the first entry
 * in schoolRankItems for a faction and falls back to a default (zero, false, recruiting or
 * Faction.Null) when there is none. Factions missing from the serialized list are never added.
 */
using System.Collections;
using System.Collections.Generic;
using AppServer;
using UnityEngine;
using UnityEngine.UI;
using ContextMenu = UnityEngine.ContextMenu;
using Random = UnityEngine.Random;

public class SchoolRankManager : SingletonInstance<SchoolRankManager>
{
	#region Sub Classes -------------------------------------------------------

	/// <summary>
	/// Base entry with virtual hooks. Here AnimateSlider returns null and ResetProgress does
	/// nothing, and SchoolRankRecruitment does not override them.
	/// </summary>
	[System.Serializable]
	public class SchoolRankItems
	{
		public Faction faction;
		public int score;
		public int ranking;
		/// <summary>
		/// Set only by SetUnderdog and never cleared in this class.
		/// </summary>
		public bool isUnderdog;
		/// <summary>
		/// Recomputed by IdentifyUpperCat and true only for the entry sorted first, when its score
		/// is nonzero.
		/// </summary>
		public bool isUppercat;

		public virtual IEnumerator AnimateSlider(int totalScore)
		{
			return null;
		}

		public virtual void ResetProgress()
		{

		}
	}
	[System.Serializable]
	public class SchoolRankRecruitment : SchoolRankItems
	{
		public Recruitment recruitment;
	}

	public class FactionEventResult
	{
		public bool isClaimed;
		public string itemRewardCode;

		public FactionEventResult()
		{

		}

		public FactionEventResult(bool isClaimed, string itemRewardCode)
		{
			this.isClaimed = isClaimed;
			this.itemRewardCode = itemRewardCode;
		}
	}



	#endregion Sub Classes ----------------------------------------------------

	public int conqueredRooms;
	#region Membory vars

	/// <summary>
	/// Entries come from the inspector; the setters look factions up here and never add new
	/// entries.
	/// </summary>
	[SerializeField]
	private List<SchoolRankRecruitment> schoolRankItems = new List<SchoolRankRecruitment>();//only setter to be used within script

	private GameObject schoolRankTabRef;

	public float underdogBonus = 10;

	#endregion Member vars

	/// <summary>
	/// Sum of all stored scores, and 0 for an empty list.
	/// </summary>
	public int TotalFactionScores
	{
		get
		{
			int totalScore = 0;
			SchoolRankItems sri;
			for (int index = 0; index < schoolRankItems.Count; index++)
			{
				sri = schoolRankItems[index];
				totalScore += sri.score;
			}
			return totalScore;
		}
	}

	#region Public Methods
	public SchoolRankItems GetFactionCopy(int factionId)
	{
		return GetFactionCopy((Faction)factionId);
	}
	/// <summary>
	/// Returns the stored entry itself, so edits to it change this manager's state. An unknown
	/// faction gets a new, unattached entry with default values.
	/// </summary>
	public SchoolRankItems GetFactionCopy(Faction faction)
	{
		SchoolRankItems oCopy = schoolRankItems.Find(obj => obj.faction == faction);

		if (oCopy == null)
		{
			oCopy = new SchoolRankItems();
		}

		return oCopy;
	}

	/// <summary>
	/// The list is new, but it holds the same entry objects as schoolRankItems.
	/// </summary>
	public List<SchoolRankItems> GetFactionCopies()
	{
		List<SchoolRankItems> oCopies = new List<SchoolRankItems>();

		foreach (SchoolRankRecruitment val in schoolRankItems)
		{
			oCopies.Add(val);
		}

		return oCopies;
	}

	public int GetFactionScore(int factionId)
	{
		return GetFactionScore((Faction)factionId);
	}
	public int GetFactionScore(Faction faction)
	{
		var oSchoolRankItems = schoolRankItems.Find(obj => obj.faction == faction);

		if (oSchoolRankItems == null)
		{
			return 0;
		}

		return oSchoolRankItems.score;
	}

	public int GetFactionRank(int factionId)
	{
		return GetFactionRank((Faction)factionId);
	}
	public int GetFactionRank(Faction faction)
	{
		var oSchoolRankItems = schoolRankItems.Find(obj => obj.faction == faction);

		if (oSchoolRankItems == null)
		{
			return 0;
		}

		return oSchoolRankItems.ranking;
	}

	/// <summary>
	/// Ranks start at 1. While every score is zero all ranks are 0, so place 0 returns the first
	/// entry and place 1 returns Faction.Null.
	/// </summary>
	public Faction GetFactionAtRank(int place)
	{
		var oSchoolRankItems = schoolRankItems.Find(obj => obj.ranking == place);

		if (oSchoolRankItems == null)
		{
			return Faction.Null;
		}

		return oSchoolRankItems.faction;
	}

	public Recruitment GetFactionRecruitmentState(int factionId)
	{
		return GetFactionRecruitmentState((Faction)factionId);
	}
	public Recruitment GetFactionRecruitmentState(Faction faction)
	{
		var oSchoolRankItems = schoolRankItems.Find(obj => obj.faction == faction);

		if (oSchoolRankItems == null)
		{
			return Recruitment.recruiting;
		}

		return oSchoolRankItems.recruitment;
	}

	/// <summary>
	/// Returns the first faction marked badly_needed, or Faction.Null.
	/// </summary>
	public Faction GetFactionRecruitmentState(Recruitment recruitment)
	{
		var oSchoolRankItems = schoolRankItems.Find(obj => obj.recruitment == Recruitment.badly_needed);

		if (oSchoolRankItems == null)
		{
			return Faction.Null;
		}

		return oSchoolRankItems.faction;
	}

	public bool GetUnderdogState(int factionId)
	{
		return GetUnderdogState((Faction)factionId);
	}
	public bool GetUnderdogState(Faction faction)
	{
		var oSchoolRankItems = schoolRankItems.Find(obj => obj.faction == faction);

		if (oSchoolRankItems == null)
		{
			return false;
		}

		return oSchoolRankItems.isUnderdog;
	}
	public bool GetUppercatState(int factionId)
	{
		return GetUppercatState((Faction)factionId);
	}
	public bool GetUppercatState(Faction faction)
	{
		var oSchoolRankItems = schoolRankItems.Find(obj => obj.faction == faction);

		if (oSchoolRankItems == null)
		{
			return false;
		}

		return oSchoolRankItems.isUppercat;
	}

	/// <summary>
	/// Unknown ids are ignored. Each successful set re-sorts and re-ranks, so SetFactionScores
	/// ranks once per key.
	/// </summary>
	public void SetFactionScore(int factionId, int score)
	{
		var oSchoolRankItems = schoolRankItems.Find(obj => (int)obj.faction == factionId);

		if (oSchoolRankItems == null)
		{
			return;
		}
		oSchoolRankItems.score = score;
		IdentifyUpperCat();
	}

	/// <summary>
	/// Sorts a copy of the list by score in descending order with a bubble sort. When two
	/// neighbours have equal nonzero scores, one of them, picked at random, gains a point. The copy
	/// holds the same entries, so the stored score changes too. For example, scores 5,5,3 may
	/// become 6,5,3, ranked 1,2,3, with the 6 marked uppercat.
	/// </summary>
	private void IdentifyUpperCat()
	{
		var sortedSRI = new List<SchoolRankRecruitment>(schoolRankItems);
		foreach (SchoolRankRecruitment val in sortedSRI)
		{
			val.isUppercat = false;
		}

		//Bubble sort in descending order
		bool swapped = true;
		SchoolRankRecruitment temp;
		while (swapped)
		{
			swapped = false;
			for (int index = 0; index < sortedSRI.Count - 1; index++)
			{
				if (sortedSRI[index].score == sortedSRI[index + 1].score && sortedSRI[index].score != 0)
				{
					// The integer overload of Random.Range excludes its upper bound, so this picks
					// index or index + 1.
					var temporary = Random.Range(index, index + 2);
					sortedSRI[temporary].score++;
				}
				if (sortedSRI[index].score < sortedSRI[index + 1].score)
				{
					temp = sortedSRI[index];
					sortedSRI[index] = sortedSRI[index + 1];
					sortedSRI[index + 1] = temp;
					swapped = true;
				}
			}
		}
		// When every score is zero, all ranks become 0 instead of 1 through n.
		for (int index = 0; index < sortedSRI.Count; index++)
		{
			if (!IsAllZero())
			{
				sortedSRI[index].ranking = index + 1;
			}
			else
			{
				sortedSRI[index].ranking = 0;
			}
		}

		if (sortedSRI[0].score != 0)
		{
			sortedSRI[0].isUppercat = true;
		}
	}

	public void SetUnderdog(int factionId)
	{
		SetUnderdog((Faction)factionId);
	}
	public void SetUnderdog(Faction faction)
	{
		var oSchoolRankItems = schoolRankItems.Find(obj => obj.faction == faction);

		if (oSchoolRankItems == null)
		{
			return;
		}
		oSchoolRankItems.isUnderdog = true;
	}

	/// <summary>
	/// Also true for an empty list, since a zero count then equals the list count.
	/// </summary>
	public bool IsAllZero()
	{
		int count = 0;
		for (int index = 0; index < schoolRankItems.Count; index++)
		{
			if (schoolRankItems[index].score == 0)
			{
				count++;
			}
		}
		return count == schoolRankItems.Count;
	}
	#endregion // Public Methods

	#region School Rank Tab Interactions
	public GameObject SchoolRankTab
	{
		get { return schoolRankTabRef; }
	}

	public void RegisterSchoolRankTabRef(GameObject go)
	{
		schoolRankTabRef = go;
	}

	#endregion

	// API Interaction Methods
	#region API Specific Events

	private EventService m_eventService { get { return ManagerCollection.Get<OnlineServiceManager>().EventService; } }

	/// <summary>
	/// The ContextMenu attribute lets this run from the component's inspector menu, with no
	/// callback.
	/// </summary>
	[ContextMenu("GetEventFactionScores")]
	public void GetEventFactionScores(System.Action callback = null)
	{
		StartCoroutine(IEGetEventFactionScores(callback));
	}
	/// <summary>
	/// The callback runs only on success; a failed request ends without calling it.
	/// </summary>
	IEnumerator IEGetEventFactionScores(System.Action callback = null)
	{
		long eventId = ManagerCollection.Get<LeaderboardEventManager>().CurrentEventID;
		var operation = m_eventService.GetEventFactionScores(eventId);
		yield return StartCoroutine(operation.RetryableWait());
		if (operation == null || !operation.IsSuccessful)
		{
			yield break;
		}
		var data = operation.Request.ResponseData;

		object @value;
		// The fs value maps faction id strings to scores, which SetFactionScores parses.
		if (data.TryGetValue("fs", out value))
		{
			SetFactionScores(value as IDictionary<string, object>);
		}
		if (callback != null) callback();
	}

	[ContextMenu("GetFactionRecommendation")]
	public void GetFactionRecommendation()
	{
		StartCoroutine(IEGetFactionRecommendation());
	}
	IEnumerator IEGetFactionRecommendation()
	{
		long eventId = ManagerCollection.Get<LeaderboardEventManager>().CurrentEventID;
		var operation = m_eventService.GetFactionRecommendation();
		yield return StartCoroutine(operation.RetryableWait());
		if (operation == null || !operation.IsSuccessful)
		{
			yield break;
		}

		// Every faction is reset to recruiting first, so a faction absent from the response loses
		// an earlier badly_needed or not_recruiting state.
		foreach (SchoolRankRecruitment val in schoolRankItems)
		{
			val.recruitment = Recruitment.recruiting;
		}

		IDictionary<string, object> data = operation.Request.ResponseData;
		object @value;
		// Both values are faction ids. If both name the same faction, the reduce entry is applied
		// last and wins.
		if (data.TryGetValue("promote_faction", out value))
		{
			var oSchoolRankItems = schoolRankItems.Find(obj => (int)obj.faction == System.Convert.ToInt32(@value));

			if (oSchoolRankItems != null)
			{
				oSchoolRankItems.recruitment = Recruitment.badly_needed;
			}
		}
		if (data.TryGetValue("reduce_faction", out value))
		{
			var oSchoolRankItems = schoolRankItems.Find(obj => (int)obj.faction == System.Convert.ToInt32(@value));

			if (oSchoolRankItems != null)
			{
				oSchoolRankItems.recruitment = Recruitment.not_recruiting;
			}
		}
	}

	[ContextMenu("GetFactionEventResult")]
	void GetFactionEventResult()
	{
		StartCoroutine(IEGetFactionEventResult(null));
	}
	/// <summary>
	/// Fills the caller's FactionEventResult, so the caller can read claimed and reward after
	/// yielding on this coroutine. When null is passed, a local object is filled instead, and only
	/// the score update has effect outside.
	/// </summary>
	public IEnumerator IEGetFactionEventResult(FactionEventResult fer)
	{
		long eventId = ManagerCollection.Get<LeaderboardEventManager>().CurrentEventID;
		int factionId = (int)ManagerCollection.Get<FactionsManager>().GetFaction();
		var operation = m_eventService.GetFactionEventResult(eventId, factionId);
		yield return StartCoroutine(operation.RetryableWait());
		if (operation == null || !operation.IsSuccessful)
		{
			yield break;
		}

		if (fer == null)
		{
			fer = new FactionEventResult();
		}

		IDictionary<string, object> data = operation.Request.ResponseData;
		object @value;
		if (data.TryGetValue("fr", out value))
		{
			var frValue = value as IDictionary<string, object>;

			if (frValue != null)
			{
				object oData;
				if (frValue.TryGetValue("claimed", out oData))
				{
					fer.isClaimed = (bool)oData;
				}

				if (frValue.TryGetValue("reward", out oData))
				{
					IDictionary<string, object> rewardData = oData as IDictionary<string, object>;
					if (rewardData.ContainsKey("item"))
					{
						fer.itemRewardCode = rewardData["item"].ToString();
					}
				}
			}
		}

		// Scores in the same response are applied even when fr is missing.
		if (data.TryGetValue("fs", out value))
		{
			SetFactionScores(value as IDictionary<string, object>);
		}
	}

	[ContextMenu("ClaimFactionEventReward")]
	public void ClaimFactionEventReward()
	{
		StartCoroutine(IEClaimFactionEventReward());
	}
	IEnumerator IEClaimFactionEventReward()
	{
		long eventId = ManagerCollection.Get<LeaderboardEventManager>().CurrentEventID;
		int factionId = (int)ManagerCollection.Get<FactionsManager>().GetFaction();
		var operation = m_eventService.ClaimFactionEventReward(eventId, factionId);
		yield return StartCoroutine(operation.RetryableWait());
		if (operation == null || !operation.IsSuccessful)
		{
			yield break;
		}

		IDictionary<string, object> data = operation.Request.ResponseData;
		object @value;
		if (data.TryGetValue("fs", out value))
		{
			SetFactionScores(value as IDictionary<string, object>);
		}
	}

	/// <summary>
	/// Flags the faction named by the response. Flags set earlier stay on, since nothing here
	/// clears them.
	/// </summary>
	[ContextMenu("IdentifyPreviousUnderdog")]
	public void IdentifyPreviousUnderdog(System.Action callback = null)
	{
		StartCoroutine(IEIdentifyPreviousUnderdog(callback));
	}

	IEnumerator IEIdentifyPreviousUnderdog(System.Action callback = null)
	{
		var operation = m_eventService.GetPreviousUnderdog();
		yield return StartCoroutine(operation.RetryableWait());
		if (operation == null || !operation.IsSuccessful)
		{
			yield break;
		}

		IDictionary<string, object> data = operation.Request.ResponseData;
		object @value;
		if (data.TryGetValue("underdog", out value))
		{
			SetUnderdog(System.Convert.ToInt32(@value));
		}
		if (callback != null) callback();
	}


	#endregion

	/// <summary>
	/// Keys and values both go through Convert.ToInt32, and a null map is ignored.
	/// </summary>
	public void SetFactionScores(IDictionary<string, object> fsData)
	{
		if (fsData == null)
		{
			return;
		}

		foreach (string key in fsData.Keys)
		{
			int factionId = System.Convert.ToInt32(key);
			int factionScore = System.Convert.ToInt32(fsData[key]);
			SetFactionScore(factionId, factionScore);
		}
	}
}
