/*
 * Sets up the raid target screen: for the player's faction it shows the other two factions, one in
 * the left slot and one in the right, and puts a star on whichever of them strictly leads the
 * faction scores. If neither leads and bot raids are not done, a star goes on a random side, and
 * the oracle speech shows whenever a star is shown. Items call HighlightFaction, which sends the
 * chosen item to every subscribed item. SelectFactionToAttack then records the raid faction,
 * starts the raid and hides both slots.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using UnityEngine.Events;

public class FactionToAttackSelection : MonoBehaviour {

	/// <summary>
	/// One slot's list of faction-to-object pairs; only the object whose faction matches the id is
	/// shown, and an id with no pair leaves every object hidden.
	/// </summary>
	[Serializable]
	private class FactionSets
	{
		public List<FactionVisualElement.Pair> factionOptions = new List<FactionVisualElement.Pair>();

		public void DisableAll()
		{
			foreach(FactionVisualElement.Pair p in factionOptions)
			{
				p.element.SetActive(false);
			}
		}
		public void EnableFaction(int id)
		{
			FactionVisualElement.Pair fac = factionOptions.Find(obj => (int)obj.faction == id);
			if(fac != null)
			{
				fac.element.SetActive(true);
			}
		}
		public void EnableFactionDisableRest(int id)
		{
			DisableAll();
			EnableFaction(id);
		}
	}

	[SerializeField]
	private FactionSets leftSetGroup;

	[SerializeField]
	private FactionSets rightSetGroup;

	//This is the faction which is clicked on
	public Action<FactionToAttackItem> OnItemSelected;

	[SerializeField]
	private PVPHubRaidingTab pvpHubRaidTab;
	[SerializeField]
	private GameObject leftStar;
	[SerializeField]
	private GameObject rightStar;
	[SerializeField]
	private GameObject oracleSpeech;

	[SerializeField]
	private SFXAudioKey topAudioKey;
	[SerializeField]
	private SFXAudioKey bottomAudioKey;
	
	private SchoolRankManager srmanager;

	public void OnEnable ()
	{
		PrepareChoices();
	}

	/// <summary>
	/// Each score getter looks up the rank manager lazily and caches it, reading 0 when there is no
	/// manager; SelectFactionToAttack later reads this cached field directly.
	/// </summary>
	public int tigerScoreRank
	{
		get
		{
			if(srmanager == null)
			{
				srmanager = ManagerCollection.Get<SchoolRankManager>();
			}
			if(srmanager == null)
			{
				return 0;
			}
			return srmanager.GetFactionScore((int)Faction.Tiger);
		}
	}
	public int craneScoreRank
	{
		get
		{
			if(srmanager == null)
			{
				srmanager = ManagerCollection.Get<SchoolRankManager>();
			}
			if(srmanager == null)
			{
				return 0;
			}
			return srmanager.GetFactionScore((int)Faction.Crane);
		}
	}
	public int monkeyScoreRank
	{
		get
		{
			if(srmanager == null)
			{
				srmanager = ManagerCollection.Get<SchoolRankManager>();
			}
			if(srmanager == null)
			{
				return 0;
			}
			return srmanager.GetFactionScore((int)Faction.Monkey);
		}
	}

	/// <summary>
	/// Uses strict comparisons, so a tie for first gives false to every tied faction; e.g. Tiger
	/// 50, Crane 50, Monkey 10 gives false for both Tiger and Crane.
	/// </summary>
	private bool GetWhichIsHigher(Faction faction)
	{
		bool higher = false;
		switch(faction)
		{
		case Faction.Tiger:
			higher = (tigerScoreRank > craneScoreRank && tigerScoreRank > monkeyScoreRank);
			break;
		case Faction.Crane:
			higher = (craneScoreRank > monkeyScoreRank && craneScoreRank > tigerScoreRank);
			break;
		case Faction.Monkey:
			higher = (monkeyScoreRank > tigerScoreRank && monkeyScoreRank > craneScoreRank);
			break;
		}
		return higher;
	}
	private void PrepareChoices()
	{
		Faction currentUserFaction = ManagerCollection.Get<FactionsManager>().GetFaction();

		// Stars and speech are reset first so a random star from an earlier OnEnable cannot carry
		// over.
		leftStar.SetActive(false);
		rightStar.SetActive(false);
		oracleSpeech.SetActive(false);

		// A faction other than these three leaves both slots as they were, with no star unless the
		// random pick below adds one.
		switch(currentUserFaction)
		{
		case Faction.Tiger:
			leftStar.SetActive(GetWhichIsHigher(Faction.Crane));
			rightStar.SetActive(GetWhichIsHigher(Faction.Monkey));

			leftSetGroup.EnableFactionDisableRest((int)Faction.Crane);
			rightSetGroup.EnableFactionDisableRest((int)Faction.Monkey);
			break;
		case Faction.Crane:
			leftStar.SetActive(GetWhichIsHigher(Faction.Tiger));
			rightStar.SetActive(GetWhichIsHigher(Faction.Monkey));

			leftSetGroup.EnableFactionDisableRest((int)Faction.Tiger);
			rightSetGroup.EnableFactionDisableRest((int)Faction.Monkey);
			break;
		case Faction.Monkey:
			leftStar.SetActive(GetWhichIsHigher(Faction.Tiger));
			rightStar.SetActive(GetWhichIsHigher(Faction.Crane));

			leftSetGroup.EnableFactionDisableRest((int)Faction.Tiger);
			rightSetGroup.EnableFactionDisableRest((int)Faction.Crane);
			break;
		}

		// Random.Range with int bounds excludes the upper bound, so the pick below is 0 or 1, an
		// even left or right choice made only when bots are not done and neither faction leads.
		bool bots_done = ManagerCollection.Get<PVPAttackRaidManager>().IsBotsDone;

		//if none of them have a star at this point we can pick randomly
		if(!leftStar.activeSelf && !rightStar.activeSelf && !bots_done)
		{
			//left
			if(UnityEngine.Random.Range(0, 2) == 0)
			{
				leftStar.SetActive(true);
			}
			//right
			else
			{
				rightStar.SetActive(true);
			}
		}

		//we turn on oracle speech if any star is active
		oracleSpeech.SetActive(leftStar.activeSelf || rightStar.activeSelf);
	}


	public void HighlightFaction(FactionToAttackItem fai)
	{
		if(OnItemSelected != null)
		{
			OnItemSelected(fai);
		}
	}

	/// <summary>
	/// factionId is cast straight to Faction, and the raid faction is set before BeginRaid is
	/// called; the mission tracker gets AttackTheLeader only when the target's rank item has
	/// isUppercat set.
	/// </summary>
	public void SelectFactionToAttack (int factionId)
	{
		FactionsManager fm = ManagerCollection.Get<FactionsManager>();
		fm.SetRaidFaction((Faction)factionId);

		pvpHubRaidTab.BeginRaid();

		SchoolRankManager.SchoolRankItems fact_item = srmanager.GetFactionCopy(factionId);
		if(fact_item.isUppercat == true)
		{
			MissionManager mmanager = ManagerCollection.Get<MissionManager>();
			mmanager.Tracker.AttackTheLeader();
		}

		// Both slots stay hidden after the raid starts and come back on the next OnEnable.
		leftSetGroup.DisableAll();
		rightSetGroup.DisableAll();
	}

	public void PlayTopSFX()
	{
		SoundManager sm = ManagerCollection.Get<SoundManager>();
		sm.PlaySoundType(topAudioKey, null, null, false, false, false);//play from anywhere
	}

	public void PlayBottomSFX()
	{
		SoundManager sm = ManagerCollection.Get<SoundManager>();
		sm.PlaySoundType(bottomAudioKey, null, null, false, false, false);//play from anywhere
	}
}
