/*
 * Models one relic: its level, the spell ability it drives, and its save state. The constructor
 * builds the ability and derives two storage keys from the definition ID. Every level change stops
 * the ability's effects first, then restarts them with OnTimer when the new level allows it. A
 * relic loaded from another player's dungeon becomes enemy-owned and is never saved. Local state
 * is read with LoadProfile, and PostLoadProfile must follow it to restart the ability.
 */
using System;
using UnityEngine;
using MelriLor.Core.Storage;

public sealed class Artifact : NonCharacterCaster, IWeighted
{
    ArtifactDefinition m_definition;
    int m_level;
    string m_profileKey;
    Sprite m_sprite;
    string m_abilityProfileKey;
    ISpell m_ability;
    /// <summary>
    /// Decides Team and whether SaveProfile writes anything.
    /// </summary>
    bool m_ownedByPlayer = true;

    public Artifact(ArtifactDefinition definition, SpellDatabase spellDatabase, SpellEffectDatabase spellEffectDatabase, ArtifactVisualDatabase visualDatabase)
    {
        m_ownedByPlayer =    true;
        m_definition = definition;
        m_ability = SpellFactory.CreateFromDefinitionID(this, m_definition.SpellID);
        // An ID of "bolt" gives "ART-bolt" for the level and "ART-bolt_s" for the ability data.
        m_profileKey = string.Format("ART-{0}", m_definition.ID);
        m_abilityProfileKey = string.Format("{0}_s", m_profileKey);

        // A null visual database leaves Sprite null without logging. Only a missing entry is
        // logged.
        if (visualDatabase != null)
        {
            ArtifactVisualDefinition visualDefinition = visualDatabase.GetDefinitionByStringId(m_definition.ID);
            
            if (visualDefinition != null)
            {
                m_sprite = visualDefinition.Sprite;
            }
            else
            {
                DKCLog.Error("Missing visual definition for " + definition.ID);
            }
        }
    }

    public ArtifactDefinition Definition { get { return m_definition; } }
    public bool IsUnlocked { get { return (m_level > 0); } }
    public override int Level { get { return m_level; } }
    public bool IsMaxLevel { get { return m_level >= Definition.MaxLevel; } }
    public int NextUpgradeCost
    {
        get
        {
            // With three listed costs, levels 0–2 index the list, and level 3 returns int.MaxValue
            // so that no purchase check can pass.
            if (m_level >= Definition.UpgradeCostPerLevel.Count) return int.MaxValue;
            return Definition.UpgradeCostPerLevel[m_level];
        }
    }
    public bool IsOwnedByPlayer { get { return m_ownedByPlayer; } }
    public Sprite Sprite { get { return m_sprite; } }
    public int ItemWeight() { return Definition.UnlockWeight; }
    public ushort ItemPlayCount() { return 0; }

    public override Teams Team { get { return m_ownedByPlayer ? Teams.Player : Teams.Enemy; } }
    

    public void StopAllEffects()
    {
        m_ability.StopAllEffects();
    }

    public float DeterminePowerLevel()
    {
        // Level 0 gives 0. A base of 10 at level 3 with multiplier 1.5 gives 45.
        float powerLevel = m_definition.BasePowerLevel * m_level * m_definition.RelicPowerLevelMultiplier;
        return powerLevel;
    }

    /// <summary>
    /// Effects are stopped before the increment and restarted after it, so running effects never
    /// mix two levels. A locked or maxed relic is left untouched.
    /// </summary>
    public bool LevelUp ()
	{
        if (IsUnlocked == true && m_level < Definition.MaxLevel)
        {
            m_ability.StopAllEffects();
            ++m_level;
            m_ability.OnTimer();
            m_ability.RecalculateLevelMultipliers();
            return true;
        }

        return false;
	}

    /// <summary>
    /// Only a locked relic (level 0) can be bought. Buying sets the level straight to 1.
    /// </summary>
    public bool Buy()
    {
        if (IsUnlocked==false)
        {
            m_ability.StopAllEffects();
            m_level = 1;
            m_ability.OnTimer();
            return true;
        }

        return false;
    }

	/// <summary>
	/// Stops effects without calling OnTimer, so the ability stays idle until Buy or a profile
	/// reload.
	/// </summary>
	public void ResetArtifact()
	{
		m_level = 0;
		m_ability.StopAllEffects();
	}

    public void UpdateTime(double deltaTime)
    {
        if (IsUnlocked == true)
        {
            m_ability.UpdateTime(deltaTime);
        }
    }

    /// <summary>
    /// Nulling the profile key and clearing ownership makes the team Enemy and makes SaveProfile a
    /// no-op.
    /// </summary>
    public void LoadRemoteDungeonState(AppServer.Relic userStateRelic, int playerLevel)
    {
        m_profileKey = null;
        m_ownedByPlayer = false;
        int level = userStateRelic.lvl;
        if(m_ability.Definition.TargetLocation == SpellTargetLocation.PlayersDungeon)
        {
            // For abilities that target the player's dungeon, a relic at level 8 against a player
            // at level 5 runs at 5.
            level = Mathf.Min(level, playerLevel);
        }
        m_ability.StopAllEffects();
        m_level = level;
        if (m_level > 0)
        {
            m_ability.OnTimer();
        }
    }

    public void LoadProfile()
    {
        m_ability.StopAllEffects();
        // A missing key reads as level 0, which means locked.
        m_level = (int)KeyValueStorage.GetValue(m_profileKey, (Value)0);
        DictionaryValue abilityData;
        if (KeyValueStorage.TryGetKeyValue<DictionaryValue>(m_abilityProfileKey, out abilityData))
        {
            m_ability.LoadProfile(abilityData);
        }
    }

    /// <summary>
    /// LoadProfile stops effects and never restarts them, so this call must follow it.
    /// </summary>
    public void PostLoadProfile()
    {
        if (IsUnlocked == true)
        {
            m_ability.OnTimer();
        }
    }

    public void SaveProfile()
    {
        if (IsOwnedByPlayer == true)
        {
            KeyValueStorage.SetValue(m_profileKey, m_level);
            if (m_ability.CanSaveProfile())
            {
                // BulkClear and FinishBulk bracket the write, so the stored dictionary holds only
                // what the ability saves this time.
                DictionaryValue abilityDict = KeyValueStorage.GrabDictionary(m_abilityProfileKey);
                abilityDict.BulkClear();
                m_ability.SaveProfile(abilityDict);
                abilityDict.FinishBulk();
            }
        }
    }
}
