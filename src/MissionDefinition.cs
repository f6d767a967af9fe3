using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class MissionDefinition : DatabaseDefinition, System.IComparable<MissionDefinition>
{
	/// <summary>
	/// Column-to-field map for CSV import; a trailing "|" marks a field that takes a list of values
	/// from one cell.
	/// </summary>
	public static string[] CSVMappings =
		new string[]{ "m_missionID",
			"m_isUsed",
			"m_type",
			"m_typeParameter",
			"m_values|",
			"m_rewardIds|"};

	[System.Serializable]
	public class MissionValueReward
	{
		[SerializeField]private int m_value;
		[SerializeField]private string m_rewardID;

		public int Value{
			get  { return m_value; }
		}

		public string RewardID{
			get { return m_rewardID; }
		}
	}

	/// <summary>
	/// Each type is a single bit of a uint, so types can be combined as flags; bit 31 is the
	/// highest used. The names after DojoCustomConditions are the ones MissionTracker counts
	/// with: each shares the bit of the type it counts, except the two with bits of their own.
	/// </summary>
	public enum Type : uint
	{
		NONE = 0,
		UpgradeRoomsTo = 1 << 0,
		UpgradeLocation = 1 << 1,
		TotalRaidLadders = 1 << 2,
		TapRaiders = 1 << 3,
		TotalAuditorRaidersDestroyed = 1 << 4,
		DestroyRaiderType = 1 << 5,
		TotalMonstersRaidedWith = 1 << 6,
		TotalOpponentsRaided = 1 << 7,
		TotalRaidsWon = 1 << 8,
		TotalRaidsLost = 1 << 9,
		TotalGoldMined = 1 << 10,
		GoldPerSecond = 1 << 11,
		TotalMonstersCollected = 1 << 12,
		UpgradeMonstersToLevel = 1 << 13,
		TotalChestsOpened = 1 << 14,
		TotalPrestiges = 1 << 15,
		UnlockLocation = 1 << 16,
		TotalMaxBoostWheelSpins = 1 << 17,
		TotalTaps = 1 << 18,
		ConjureRelics = 1 << 19,
		UpgradeRelics = 1 << 20,
		TotalSpellCardsCollected = 1 << 21,
		TotalTrapsCollected = 1 << 22,
		UpgradeTrapsToLevel = 1 << 23,
		UpgradeSpellCardsToLevel = 1 << 24,
		TotalKeysCollected = 1 << 25,
		LeaderboardsCompetedIn = 1 << 26,
		CompletedMastersOfArea = 1 << 27,
		RoomsOccupied = 1 << 28,
        DojoCustomConditions = 1 << 29,

		RaidKeysCollected = TotalKeysCollected,
		CompetedInLeaderBoard = LeaderboardsCompetedIn,
		CompleteMastersOfArea = CompletedMastersOfArea,
		/// <summary> Custom conditions told apart by the parameter, such as "JoinedFaction". </summary>
		CharacterTacticsUsed = DojoCustomConditions,
		LocationUnlocked = UnlockLocation,
		TappedNewRaider = TapRaiders,
		SpellCardUpgraded = UpgradeSpellCardsToLevel,
		TrapUpgraded = UpgradeTrapsToLevel,
		DefenderUpgraded = UpgradeMonstersToLevel,
		SpellCardUnlocked = TotalSpellCardsCollected,
		TrapUnlocked = TotalTrapsCollected,
		DefenderUnlocked = TotalMonstersCollected,
		RelicUpgraded = UpgradeRelics,
		RelicBought = ConjureRelics,
		PrestigedTheBase = TotalPrestiges,
		OpenedChest = TotalChestsOpened,
		/// <summary> Parameter is the room rarity reached. </summary>
		RoomUpgraded = UpgradeRoomsTo,
		SuperChargedARoom = TotalMaxBoostWheelSpins,
		/// <summary> Every PvP raid. </summary>
		DefendedDirectly = TotalOpponentsRaided,
		/// <summary> Both count the monsters taken into a PvP attack, won or lost. </summary>
		PVPWin = TotalMonstersRaidedWith,
		PVPLose = TotalMonstersRaidedWith,
		TotalPvPWins = TotalRaidsWon,
		LoseDefence = TotalRaidsLost,
		TotalTapsMade = TotalTaps,
		/// <summary> Defenders killed in PvP; parameter is the monster type. </summary>
		EnemiesKilled = 1u << 30,
		/// <summary> Room count changes. </summary>
		CharacterUnlocked = 1u << 31
	}

	[SerializeField] private string m_missionID;
	[SerializeField] private bool m_isUsed;
	[SerializeField] private MissionDefinition.Type m_type;
	[SerializeField] private string m_typeParameter;
	[SerializeField] private List<double> m_values;
	[SerializeField] private List<string> m_rewardIds;

	override public string ID
	{
		get { return m_missionID; }
	}

	public bool IsUsed
	{
		get{ return m_isUsed; }
	}

	public MissionDefinition.Type MissionType
	{
		get{ return m_type; }
	}

	public string MissionTypeParameter
	{
		get { return m_typeParameter; }
	}

	public List<double> Values
	{
		get{ return m_values; }
	}

	public List<string> Rewards
	{
		get{ return m_rewardIds; }
	}

	/// <summary>
	/// Ordinal ordering by ID string, e.g. "M10" sorts before "M2".
	/// </summary>
	public int CompareTo(MissionDefinition other)
	{
		return ID.CompareTo(other.ID);
	}
}
