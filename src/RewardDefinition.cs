using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// One row of the reward table: the currency ranges and the collectable options a reward is
/// rolled from by RewardManager.
/// </summary>
[Serializable]
public class RewardDefinition : DatabaseDefinition
{
	/// <summary>
	/// Where a collectable reward came from. Chest is 0, so options read from data are Chest.
	/// </summary>
	public enum RewardOrigin
	{
		Chest,
		/// <summary> The featured collectable of a limited-time offer. </summary>
		Event,
		/// <summary> Merged in from another reward by RewardContent.AddContents. </summary>
		Appended
	}

	/// <summary>
	/// One roll for a collectable. With an ID the named collectable is given; without one, a random
	/// unlocked collectable of Rarity is picked.
	/// </summary>
	[Serializable]
	public class CharacterRewardOption
	{
		[SerializeField]
		private string m_id;
		[SerializeField]
		private Rarity m_rarity;
		/// <summary>
		/// 1 or more always hits.
		/// </summary>
		[SerializeField]
		private float m_chance = 1f;
		[SerializeField]
		private int m_minDuplicates;
		[SerializeField]
		private int m_maxDuplicates;

		private RewardOrigin m_origin;

		public CharacterRewardOption()
		{
		}

		/// <summary>
		/// Copies the rarity, chance and duplicate range of template for the collectable id.
		/// </summary>
		internal CharacterRewardOption(string id, CharacterRewardOption template, RewardOrigin origin)
		{
			m_id = id;
			m_rarity = template.m_rarity;
			m_chance = template.m_chance;
			m_minDuplicates = template.m_minDuplicates;
			m_maxDuplicates = template.m_maxDuplicates;
			m_origin = origin;
		}

		public string ID
		{
			get { return m_id; }
		}

		public bool HasSpecifiedCharacter
		{
			get { return !string.IsNullOrEmpty(m_id); }
		}

		public Rarity Rarity
		{
			get { return m_rarity; }
		}

		public float Chance
		{
			get { return m_chance; }
		}

		public int MinDuplicates
		{
			get { return m_minDuplicates; }
		}

		public int MaxDuplicates
		{
			get { return m_maxDuplicates; }
		}

		public RewardOrigin Origin
		{
			get { return m_origin; }
		}
	}

	[SerializeField]
	private string m_rewardId;

	[SerializeField]
	private double m_softCurrencyMin;
	[SerializeField]
	private double m_softCurrencyMax;
	/// <summary>
	/// Minutes of the player's gold output added on top of the flat soft currency.
	/// </summary>
	[SerializeField]
	private double m_softCurrencyMinutesMin;
	[SerializeField]
	private double m_softCurrencyMinutesMax;
	[SerializeField]
	private int m_premiumCurrencyMin;
	[SerializeField]
	private int m_premiumCurrencyMax;
	[SerializeField]
	private int m_prestigeCurrencyMin;
	[SerializeField]
	private int m_prestigeCurrencyMax;
	[SerializeField]
	private int m_raidKeysCurrencyMin;
	[SerializeField]
	private int m_raidKeysCurrencyMax;
	[SerializeField]
	private int m_poisonCurrencyMin;
	[SerializeField]
	private int m_poisonCurrencyMax;

	[SerializeField]
	private List<CharacterRewardOption> m_characterOptions = new List<CharacterRewardOption>();
	[SerializeField]
	private List<CharacterRewardOption> m_trapOptions = new List<CharacterRewardOption>();
	[SerializeField]
	private List<CharacterRewardOption> m_spellOptions = new List<CharacterRewardOption>();
	[SerializeField]
	private List<CharacterRewardOption> m_petOptions = new List<CharacterRewardOption>();

	/// <summary>
	/// Rolls given for an offer's featured collectable, one entry per rarity; their IDs are unused.
	/// </summary>
	[SerializeField]
	private List<CharacterRewardOption> m_eventCharacterOptions = new List<CharacterRewardOption>();
	[SerializeField]
	private List<CharacterRewardOption> m_eventTrapOptions = new List<CharacterRewardOption>();
	[SerializeField]
	private List<CharacterRewardOption> m_eventSpellOptions = new List<CharacterRewardOption>();

	public override string ID
	{
		get { return m_rewardId; }
	}

	public double SoftCurrencyMin { get { return m_softCurrencyMin; } }
	public double SoftCurrencyMax { get { return m_softCurrencyMax; } }
	public double SoftCurrencyMinutesMin { get { return m_softCurrencyMinutesMin; } }
	public double SoftCurrencyMinutesMax { get { return m_softCurrencyMinutesMax; } }
	public int PremiumCurrencyMin { get { return m_premiumCurrencyMin; } }
	public int PremiumCurrencyMax { get { return m_premiumCurrencyMax; } }
	public int PrestigeCurrencyMin { get { return m_prestigeCurrencyMin; } }
	public int PrestigeCurrencyMax { get { return m_prestigeCurrencyMax; } }
	public int RaidKeysCurrencyMin { get { return m_raidKeysCurrencyMin; } }
	public int RaidKeysCurrencyMax { get { return m_raidKeysCurrencyMax; } }
	public int PoisonCurrencyMin { get { return m_poisonCurrencyMin; } }
	public int PoisonCurrencyMax { get { return m_poisonCurrencyMax; } }

	/// <summary>
	/// The number of options that always hit, so the reward holds at least that many monsters.
	/// </summary>
	public int MinimumMonsterCollectableRewards
	{
		get { return CountGuaranteedOptions(m_characterOptions); }
	}

	public int MinimumSpellCardCollectableRewards
	{
		get { return CountGuaranteedOptions(m_spellOptions); }
	}

	public int MinimumTrapCollectableRewards
	{
		get { return CountGuaranteedOptions(m_trapOptions); }
	}

	/// <summary>
	/// Each call returns a new list, so callers may add options to it without changing the
	/// definition.
	/// </summary>
	public List<CharacterRewardOption> CreateListOfCharacterRewardOptions()
	{
		return new List<CharacterRewardOption>(m_characterOptions);
	}

	public List<CharacterRewardOption> CreateListOfTrapRewardOptions()
	{
		return new List<CharacterRewardOption>(m_trapOptions);
	}

	public List<CharacterRewardOption> CreateListOfSpellRewardOptions()
	{
		return new List<CharacterRewardOption>(m_spellOptions);
	}

	public List<CharacterRewardOption> CreateListOfPetRewardOptions()
	{
		return new List<CharacterRewardOption>(m_petOptions);
	}

	/// <summary>
	/// The option for an offer's featured monster of the given rarity, or null when this reward
	/// gives nothing extra for that rarity.
	/// </summary>
	public CharacterRewardOption GetEventCharacterRewardOption(string id, Rarity rarity)
	{
		return CreateEventOption(m_eventCharacterOptions, id, rarity);
	}

	public CharacterRewardOption GetEventTrapRewardOption(string id, Rarity rarity)
	{
		return CreateEventOption(m_eventTrapOptions, id, rarity);
	}

	public CharacterRewardOption GetEventSpellRewardOption(string id, Rarity rarity)
	{
		return CreateEventOption(m_eventSpellOptions, id, rarity);
	}

	private static CharacterRewardOption CreateEventOption(List<CharacterRewardOption> eventOptions, string id, Rarity rarity)
	{
		for (int i = 0; i < eventOptions.Count; ++i)
		{
			if (eventOptions[i].Rarity == rarity)
			{
				return new CharacterRewardOption(id, eventOptions[i], RewardOrigin.Event);
			}
		}
		return null;
	}

	private static int CountGuaranteedOptions(List<CharacterRewardOption> options)
	{
		int count = 0;
		for (int i = 0; i < options.Count; ++i)
		{
			if (options[i].Chance >= 1.0f)
			{
				++count;
			}
		}
		return count;
	}
}
