using System.Globalization;
using MelriLor.Core;
using MelriLor.Localisation;

/// <summary>
/// String table keys of the game's named things, built from their ids in the pattern
/// CATEGORY_&lt;id&gt;_FIELD (as "LOCATION_{0}_DESCRIPTION"), enum names in upper case. The Get*
/// methods return keys; the GetFull* methods return the translated text with its values filled in.
/// </summary>
public static class LocalisationStrings
{
	public const string Assign = "ASSIGN";
	public const string Unassign = "UNASSIGN";
	public const string Reassign = "REASSIGN";
	public const string Choose = "PVP_CHOOSE";
	public const string Remove = "PVP_REMOVE";
	public const string PvpFull = "PVP_FULL";

	public const string Staff = "STAFF";
	public const string Trap = "TRAP";
	public const string Spell = "SPELL";

	/// <summary>
	/// Badge text with {0} the rarity and {1} the collectable type.
	/// </summary>
	public const string LimitedEdition = "LIMITED_EDITION";
	public const string EarlyAccess = "EARLY_ACCESS";

	/// <summary>
	/// {0} is the version text.
	/// </summary>
	public const string Version = "VERSION";

	#region Locations and rooms

	public static string GetLocationName(int environmentIndex)
	{
		return Key("LOCATION", environmentIndex, "NAME");
	}

	/// <summary>
	/// The name with the location's number, e.g. "1. The Cellar".
	/// </summary>
	public static string GetLocationNameNumbered(int environmentIndex)
	{
		return Key("LOCATION", environmentIndex, "NAME_NUMBERED");
	}

	public static string GetLocationDescription(int environmentIndex)
	{
		return Key("LOCATION", environmentIndex, "DESCRIPTION");
	}

	public static string GetRoomName(int environmentIndex, int roomIndex)
	{
		return string.Format(CultureInfo.InvariantCulture, "ROOM_{0}_{1}_NAME", environmentIndex, roomIndex);
	}

	#endregion

	#region Collectables

	public static string GetCharacterName(string characterId)
	{
		return Key("CHARACTER", characterId, "NAME");
	}

	public static string GetCharacterFlavour(string characterId)
	{
		return Key("CHARACTER", characterId, "FLAVOUR");
	}

	public static string GetSpellCardName(string spellCardId)
	{
		return Key("SPELLCARD", spellCardId, "NAME");
	}

	public static string GetSpellCardDescription(string spellCardId)
	{
		return Key("SPELLCARD", spellCardId, "DESCRIPTION");
	}

	public static string GetTrapName(string trapId)
	{
		return Key("TRAP", trapId, "NAME");
	}

	public static string GetArtifactName(string artifactId)
	{
		return Key("ARTIFACT", artifactId, "NAME");
	}

	/// <summary>
	/// The name key of a defender, spell card or trap; an empty key for anything else.
	/// </summary>
	public static string GetCollectableName(ICollectable collectable)
	{
		if (collectable is Defender)
		{
			return GetCharacterName(collectable.Id);
		}
		if (collectable is SpellCard)
		{
			return GetSpellCardName(collectable.Id);
		}
		if (collectable is global::Trap)
		{
			return GetTrapName(collectable.Id);
		}
		return string.Empty;
	}

	/// <summary>
	/// Staff, Trap or Spell; an empty key for anything else.
	/// </summary>
	public static string GetCollectableType(ICollectable collectable)
	{
		if (collectable is Defender)
		{
			return Staff;
		}
		if (collectable is SpellCard)
		{
			return Spell;
		}
		if (collectable is global::Trap)
		{
			return Trap;
		}
		return string.Empty;
	}

	public static string GetRarity(Rarity rarity)
	{
		return "RARITY_" + Upper(rarity.ToString());
	}

	/// <summary>
	/// The rarity with {0} the kind of item, e.g. "Rare {0}".
	/// </summary>
	public static string GetRarityItem(Rarity rarity)
	{
		return "RARITY_" + Upper(rarity.ToString()) + "_ITEM";
	}

	public static string GetCurrencyGeneratorRarity(Clicker.Core.CurrencyGeneratorRarity rarity)
	{
		return "ROOM_RARITY_" + Upper(rarity.ToString());
	}

	public static string GetAttackType(string attackRange)
	{
		return "ATTACK_TYPE_" + Upper(attackRange);
	}

	public static string GetMovementSpeed(string movementSpeedTypeId)
	{
		return "MOVEMENT_SPEED_" + Upper(movementSpeedTypeId);
	}

	#endregion

	#region Chests

	public static string GetChestName(ChestType chestType)
	{
		return Key("CHEST", Upper(chestType.ToString()), "NAME");
	}

	/// <summary>
	/// The longer name, e.g. "Golden Chest" where GetChestName gives "Golden".
	/// </summary>
	public static string GetChestNameFull(ChestType chestType)
	{
		return Key("CHEST", Upper(chestType.ToString()), "NAME_FULL");
	}

	/// <summary>
	/// The translated full name of the chest's type.
	/// </summary>
	public static string GetFullChestName(Chest chest)
	{
		return GetFullChestName(chest.Definition);
	}

	public static string GetFullChestName(ChestDefinition chestDefinition)
	{
		return Translate(GetChestNameFull(chestDefinition.Type));
	}

	#endregion

	#region Spells and perks

	public static string GetSpellName(string spellId)
	{
		return Key("SPELL", spellId, "NAME");
	}

	public static string GetSpellSpellName(string spellId)
	{
		return Key("SPELLCARD_SPELL", spellId, "NAME");
	}

	public static string GetTrapSpellName(string spellId)
	{
		return Key("TRAP_SPELL", spellId, "NAME");
	}

	public static string GetPerkName(int perkIndex)
	{
		return Key("PERK", perkIndex, "NAME");
	}

	/// <summary>
	/// The translated description of a monster's, relic's or pet's spell. The text's placeholders
	/// take the spell's values: {0} level, {1} success chance, {2} cooldown seconds, {3} maximum
	/// targets, {4} maximum stacks, {5} chance to chain. The level is the owner's unless level is
	/// zero or more. heroClass and heroTrait are accepted for the callers and do not change the
	/// text.
	/// </summary>
	public static string GetFullSpellDescription(ISpellCaster owner, SpellDefinition definition, double level = -1d, int heroClass = 3, int heroTrait = 0)
	{
		return GetFullDescription(Key("SPELL", definition.ID, "DESCRIPTION"), owner, definition, level);
	}

	public static string GetFullSpellCardSpellDescription(SpellCard spellCard, SpellDefinition definition)
	{
		return GetFullDescription(Key("SPELLCARD_SPELL", definition.ID, "DESCRIPTION"), spellCard, definition, -1d);
	}

	public static string GetFullTrapSpellDescription(global::Trap trap, SpellDefinition definition)
	{
		return GetFullDescription(Key("TRAP_SPELL", definition.ID, "DESCRIPTION"), trap, definition, -1d);
	}

	/// <summary>
	/// The perk's description with the same values as GetFullSpellDescription.
	/// </summary>
	public static string GetFullPerkDescription(PlayerLevelInfo perk, int perkIndex, SpellDefinition definition, double level = -1d, int heroClass = 3, int heroTrait = 0)
	{
		return GetFullDescription(Key("PERK", perkIndex, "DESCRIPTION"), perk, definition, level);
	}

	#endregion

	public static string GetMissionName(string missionId)
	{
		return Key("MISSION", missionId, "NAME");
	}

	/// <summary>
	/// Placeholders are filled by the caller with the mission's values.
	/// </summary>
	public static string GetMissionDescription(string missionId)
	{
		return Key("MISSION", missionId, "DESCRIPTION");
	}

	public static string GetTournamentTierName(int tierId)
	{
		return Key("PVP_TIER", tierId, "NAME");
	}

	private static string GetFullDescription(string key, ISpellCaster owner, SpellDefinition definition, double level)
	{
		double shownLevel = level >= 0d ? level : owner.Level;
		return Singleton<Localisation>.Instance.TranslateWithParameter(key,
			shownLevel,
			definition.SuccessChance,
			definition.CooldownSeconds,
			definition.MaxTargets,
			definition.Stacking,
			definition.ChanceToChain);
	}

	private static string Translate(string key)
	{
		return Singleton<Localisation>.Instance.Translate(key);
	}

	private static string Key(string category, object id, string field)
	{
		return string.Format(CultureInfo.InvariantCulture, "{0}_{1}_{2}", category, id, field);
	}

	private static string Upper(string name)
	{
		return name.ToUpperInvariant();
	}
}
