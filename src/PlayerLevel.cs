/*
 * Turns a running XP total into a level using per-level costs from the level database, and
 * switches level perks on or off to match. LoadData builds the level list sorted by required level
 * and picks out the levels that carry a spell as perks. Each XP change reruns ApplyPerks, fires
 * XpAdded and queues a save. ApplyPerks also counts perks with one particular effect into
 * AttackDamageMultiplier and reports newly reached perk counts to the mission tracker.
 */
using UnityEngine;
using System.Collections.Generic;
using MelriLor.Core.Storage;
using System;
using Clicker.Core;

public class PlayerLevel : MonoBehaviour, IInitialised, IProfileDelegate, IDataLoadable, IUpdatable
{
    private static string s_mainKey = "pl";
    private static string s_xpKey = "xp";
    private static string s_viewedKey = "viewed";
    private static string s_viewedXpKey = "xpviewed";
    private static string s_viewedLevelUp = "lvlviewed";

    /// <summary>
    /// Sorted by RequiredLevel, so index i holds the cost data of level i + 1.
    /// </summary>
    List<PlayerLevelInfo> m_levels = new List<PlayerLevelInfo>();
    /// <summary>
    /// The entries of m_levels whose SpellID is set, kept in the same order.
    /// </summary>
    List<PlayerLevelInfo> m_perks = new List<PlayerLevelInfo>();

     int m_totalXpAvailable;
    int m_viewedLevel;
    int m_viewedXp;

    bool m_viewedLevelUp;
    public int attackDamageMultiplier;

    /// <summary>
    /// Starts as an empty handler, so it can be invoked without a null check.
    /// </summary>
    public Action<PlayerLevel> XpAdded = (_) => { };

    public int TotalXP { get { return m_totalXpAvailable; } }

    public List<PlayerLevelInfo> Perks { get { return m_perks; } }
    public int ViewedLevel
    {
        get { return m_viewedLevel; }
        set
        {
            m_viewedLevel = value;
            Profile.Instance.QueueSave(this);
        }
    }

    public int ViewedXP
    {
        get { return m_viewedXp; }
        set
        {
            m_viewedXp = value;
            Profile.Instance.QueueSave(this);
        }
    }

    public bool ViewedLevelUp
    {
        get { return m_viewedLevelUp; }
        set
        {
            m_viewedLevelUp = value;
            Profile.Instance.QueueSave(this);
        }
    }

    public int AttackDamageMultiplier
    {
        get
        {
            return attackDamageMultiplier;
        }
        set
        {
            attackDamageMultiplier = value;
        }
    }

    public void Initialise()
    {

    }

    public void Shutdown()
    {

    }

    public void UpdateTime(double deltaTime)
    {
        for (int i = 0; i < m_perks.Count; i++)
        {
            PlayerLevelInfo perk = m_perks[i];
            // Only perks that have a spell with ongoing effects receive elapsed time.
            if (perk.Spell != null && 
                perk.Spell.HasOngoingEffects())
            {
                perk.UpdateTime(deltaTime);
            }        
        }
    }

    public void AddTime(double deltaTime)
    {

    }

    public int DetermineLevel()
    {
        int unspentXp;
        int requiredXpForNextLevel;

        return DetermineLevel(out unspentXp, out requiredXpForNextLevel);
    }

    public int DetermineLevel(out int unspentXp, out int requiredXpForNextLevel)
    {
        return DetermineLevel(m_totalXpAvailable, out unspentXp, out requiredXpForNextLevel);
    }

    /// <summary>
    /// Subtracts each level's NextLevelCost from the total while it can be paid. The last level's
    /// cost is never used, so the top level absorbs all remaining XP and requiredXpForNextLevel
    /// stays 0 there. For example, with costs 100, 200 and 300, 250 XP gives level 2 with 150
    /// unspent and 200 required, while 350 XP gives level 3 with 50 unspent and 0 required.
    /// </summary>
    public int DetermineLevel(int totalXpAvailable, out int unspentXp, out int requiredXpForNextLevel)
    {
        int matchingLevel = 1;
        requiredXpForNextLevel = 0;
        unspentXp = totalXpAvailable;
        for (int i = 0; i < m_levels.Count - 1; i++)
        {
            int xpForNextLevel = m_levels[i].NextLevelCost;
            if (unspentXp >= xpForNextLevel)
            {
                unspentXp = unspentXp - xpForNextLevel;
                matchingLevel = i + 2;
            }
            else
            {
                requiredXpForNextLevel = xpForNextLevel;
                break;
            }
        }

        return matchingLevel;
    }

    public void SetLevel(int level, double percent)
    {
        m_totalXpAvailable = 0;
        // Clamps to the top level; a level of 0 or less gives index -1 and leaves the total at
        // zero.
        int currentLevelIndex = Mathf.Min(level, m_levels.Count) - 1;
        for(int i = 0; i < currentLevelIndex; ++i)
        {
            m_totalXpAvailable += m_levels[i].NextLevelCost;
        }

        // Adds the fraction of the current level's cost, except at the top level, whose cost
        // DetermineLevel ignores.
        if(currentLevelIndex >= 0 && currentLevelIndex < m_levels.Count - 1)
        {
            // Math.Round rounds halves to even. For example, with costs 100, 200, 300 and 400,
            // level 3 with percent 0.5 gives 100 + 200 + 150 = 450.
            double levelEarned = Math.Round(m_levels[currentLevelIndex].NextLevelCost * percent);
            m_totalXpAvailable += (int)levelEarned;
        }

        // Marks the set level and XP as already viewed, so no level-up is pending.
        m_viewedLevelUp = false;
        m_viewedLevel = level;
        m_viewedXp = m_totalXpAvailable;
        ApplyPerks();
        XpAdded(this);
        Profile.Instance.QueueSave(this);
    }

    public void AddXP(int amount)
    {
        // Not clamped, so a negative amount lowers the total.
        m_totalXpAvailable += amount;
        ApplyPerks();
        XpAdded(this);
        Profile.Instance.QueueSave(this);
    }

    public void ResetXP()
    {
    }

    public string Id { get { return GetType().Name; } }

    public void SaveProfile()
    {
        DictionaryValue dict = KeyValueStorage.GrabDictionary(s_mainKey);
        // Clearing first means only these keys remain under the main key; each perk then saves
        // itself.
        dict.BulkClear();
        dict.BulkSet(s_xpKey, m_totalXpAvailable);
        dict.BulkSet(s_viewedKey, m_viewedLevel);
        dict.BulkSet(s_viewedXpKey, m_viewedXp);
        dict.BulkSet(s_viewedLevelUp, m_viewedLevelUp);
        dict.FinishBulk();

        // Save perks too
        for (int i = 0; i < m_perks.Count; i++)
        {
            m_perks[i].SaveProfile();
        }
    }

    public void LoadProfile()
    {
        // Missing values default to zero XP and nothing viewed. The perks loaded below are the
        // ones LoadData built, so LoadData must run first.
        KeyValueStorage.TryGetKeyValue(s_mainKey, out DictionaryValue dict);
        m_totalXpAvailable = dict.SafeGet(s_xpKey, 0);
        m_viewedLevel = dict.SafeGet(s_viewedKey, 0);
        m_viewedXp = dict.SafeGet(s_viewedXpKey, 0);
        m_viewedLevelUp = dict.SafeGet(s_viewedLevelUp, false);

        // Load perks too
        for (int i = 0; i < m_perks.Count; i++)
        {
            m_perks[i].LoadProfile();
        }
    }

    public void PostLoadProfile()
    {
        // Perks are applied only after all profile values have loaded.
        ApplyPerks();
    }

    public void LoadData(IDataLoader loader)
    {
        PlayerLevelDatabase playerLevelDatabase = null;
        loader.Load("Data/PlayerLevelDatabase", ref playerLevelDatabase);

        for(int i = 0; i < m_levels.Count; i++)
        {
            // Old levels are deactivated before the lists are rebuilt, so reloaded data leaves no
            // earlier perk active.
            m_levels[i].Deactivate();
        }

        m_levels.Clear();
        m_perks.Clear();

        for (int i = 0; i < playerLevelDatabase.Count; i++)
        {
            PlayerLevelDefinition playerLevelDefinition = playerLevelDatabase[i];
            PlayerLevelInfo playerLevelInfo = new PlayerLevelInfo(playerLevelDefinition);
            m_levels.Add(playerLevelInfo);
        }

        // Ascending by RequiredLevel; DetermineLevel relies on this order.
        m_levels.Sort((PlayerLevelInfo a, PlayerLevelInfo b) => {
            return a.RequiredLevel - b.RequiredLevel;
        });

        for (int i = 0; i < m_levels.Count; i++)
        {
            if (!string.IsNullOrEmpty(m_levels[i].SpellID))
            {
                m_perks.Add(m_levels[i]);
            }
        }

        ApplyPerks();
    }

    private void ApplyPerks()
    {
        int activatedPerkCount = 0;
        // With no XP, nothing is activated or deactivated and the multiplier keeps its previous
        // value.
        if (m_totalXpAvailable > 0)
        {
            // Rebuilt from scratch: one point for each active perk whose first effect is the
            // attack damage effect.
            AttackDamageMultiplier = 0;

            int level = DetermineLevel();
            for (int i = m_perks.Count - 1; i >= 0; i--)
            {
                PlayerLevelInfo perk = m_perks[i];
                if (perk.RequiredLevel <= level)
                {
                    // attack damage multiplier effect needs to be handled separately
                    if (perk.Spell.Definition.Effect1 == "player_level_attack_dmg_pvp_effect_1")
                    {
                        AttackDamageMultiplier++;
                    }

                    activatedPerkCount++;
                    perk.Activate();
                }
                else
                {
                    perk.Deactivate();
                }
            }
        }

        // PlayerPrefs holds the highest active perk count reported so far. Each perk above that
        // count triggers one UnlockAllPerks call; for example, a stored 2 with 5 active perks
        // gives 3 calls and stores 5. A lower count leaves the stored value unchanged.
        int count = PlayerPrefs.GetInt("perks", 0); 
        if (activatedPerkCount > count)
        {
            var x = activatedPerkCount - count;
            for (var i = 0; i < x; i++)
            {
                ManagerCollection.Get<MissionManager>().Tracker.UnlockAllPerks();
            }
            PlayerPrefs.SetInt("perks", activatedPerkCount);
        }
    }
}
