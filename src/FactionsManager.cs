/*
 * Holds the player's faction, which is saved and sent to the online service, and a separate raid
 * faction. It also keeps tallies of how many raiders and defenders belong to each faction.
 * IdentifyDominantFaction turns a tally plus a list of count thresholds into a winning faction and
 * its modifier. DistributeDmgBuff and DistributeHpBuff first set the previously buffed faction
 * back to the default modifier, then buff the new winner through the delegate fields.
 * ComputeRpsDamage applies a separate rock-paper-scissors bonus, and every delegate is
 * null-checked, so having no listeners is allowed.
 */
using System.Collections.Generic;
using MelriLor.Core.Storage;
using System;
using UnityEngine;

public class FactionsManager : SingletonInstance<FactionsManager>, IProfileDelegate
{
    [Serializable]
    public class DominantFaction 
    {
        /// <summary>
        /// Holds the faction, its tally count and its modifier. A new instance has a count of 0 and
        /// a modifier of 1.
        /// </summary>
        public Faction dominantFaction;
        public int factionCount;
        public float modifier = 1f;

        public DominantFaction(){}

        public DominantFaction(Faction dominantFaction, int factionCount, float modifier)
        {
            this.dominantFaction = dominantFaction;
            this.factionCount = factionCount;
            this.modifier = modifier;
        }
    }

    [Serializable]
    public class ModifierRange
    {
        /// <summary>
        /// The minimum tally count needed for this modifier to apply.
        /// </summary>
        public int range;
        public float modifier;

        public ModifierRange(){}
    }

    public enum UpdateType
    {
        /// <summary>
        /// These numeric values are added directly to a tally, giving a change of -1 or +1.
        /// </summary>
        decrement = -1,
        increment = 1
    }

    public Action<Faction> OnFactionUpdate;
    public Action<Faction, float> RaiderBuffs;
    public Action<Faction, float> DefenderBuffs;
    public Action<DominantFaction> ShowDefenderBonus; 
    public Action<Faction, int> UpdateRoomFaction;

    [SerializeField]
    private Faction m_faction;
    [SerializeField]
    private Faction m_raidFaction;

    /// <summary>
    /// The last faction that was given a buff, so the next distribution can set it back to the
    /// default modifier.
    /// </summary>
    private Faction storedDefFaction;
    private Faction storedAtkFaction;

    private readonly string m_profileKey = "dojo:fac";
    private readonly string m_factionKey = "faction";    

    Dictionary<Faction, int> raiderCount = new Dictionary<Faction, int>();
    Dictionary<Faction, int> defenderCount = new Dictionary<Faction, int>();

    [SerializeField]
    float m_rpsAttackModifier = 1.5f;
    [SerializeField]
    float m_defaultHealthModifier = 1f;
    [SerializeField]
    float m_defaultAttackModifier = 1f;

    [SerializeField]
    private List<ModifierRange> dmgModifierList = new List<ModifierRange>();
    [SerializeField]
    private List<ModifierRange> hpModifierList = new List<ModifierRange>();

    #region Data setters and getters
    public Faction GetFaction()
    {
        return m_faction;
    }

    public Faction GetRaidFaction()
    {
        return m_raidFaction;
    }

    public void SetFaction(Faction f)
    {
        m_faction = f;
        // Writes to storage immediately rather than through the profile save queue, then submits
        // the state and notifies listeners.
        SaveProfile();
        SubmitDungeonState();
        UpdateFactionRooms(f);
    }

    public void SubmitDungeonState()
    {
        // A Null faction is never submitted.
        if (m_faction != Faction.Null)
        {
            ManagerCollection.Get<OnlineServiceManager>().SubmitDungeonState(m_faction);
        }
    }

    public void SetRaidFaction(Faction f)
    {
        m_raidFaction = f;
        UpdateFactionRooms(f);
    }
    #endregion

    // Notify listeners of the room's faction.
    public void UpdateFactionRooms(Faction f)
    {
        if(OnFactionUpdate != null)
        {
            OnFactionUpdate(f);
        }
    }

    public void Initialise()
    {
        Debug.Log("Init factions");
    }

    public void Shutdown()
    {
        Debug.Log("Shutdown factions");
    }

    public string Id
    {
        get { return GetType().Name; }
    }

    #region Persistance
    public void SaveProfile()
    {
        Debug.Log("Save factions profile");

        var fm = KeyValueStorage.GrabDictionary(m_profileKey);
        fm.BulkClear();
        fm.BulkSet(m_factionKey, (int)m_faction);
        fm.FinishBulk();
    }

    public void LoadProfile()
    {
        Debug.Log("Load factions profile");

        DictionaryValue d = null;
        if (KeyValueStorage.TryGetKeyValue(m_profileKey, out d))
        {
            // The faction is stored as its integer value and cast back to the enum here.
            m_faction = (Faction)d.Get<int>(m_factionKey);
        }
        else
        {
            m_faction = Faction.Null;
        }
    }

    public void PostLoadProfile()
    {
        if(OnFactionUpdate != null)
        {
            OnFactionUpdate(GetFaction());
        }
    
        Debug.Log("POSTLoad factions profile, got " + m_faction);
    }
    #endregion

    #region Faction Bonus Updates
    public void UpdateRaiderFactions(Faction faction, UpdateType updateType)
    {
        UpdateFactionEntries(raiderCount, faction, updateType);
    }

    public void UpdateDefenderFactions(Faction faction, UpdateType updateType)
    {
        UpdateFactionEntries(defenderCount, faction, updateType);
    }

    public void ResetFactionEntries()
    {
        // storedAtkFaction and storedDefFaction are kept, so the next distribution still resets
        // the last buffed factions.
        raiderCount.Clear();
        defenderCount.Clear();
    }

    // Computes RPS damage bonus.
    public int ComputeRpsDamage(Faction attackerFaction, Faction defenderFaction, int damageReceived)
    {
        float calculatedDamage = damageReceived;
        // Tiger beats Crane, Crane beats Monkey, and Monkey beats Tiger.
        if ((attackerFaction == Faction.Tiger && defenderFaction == Faction.Crane) ||
             attackerFaction == Faction.Crane && defenderFaction == Faction.Monkey ||
             attackerFaction == Faction.Monkey && defenderFaction == Faction.Tiger)
        {
            calculatedDamage = damageReceived * m_rpsAttackModifier;
        }

        // Example with a modifier of 1.5: 7 damage gives 10.5, which is floored to 10. A matchup
        // without a winner returns the damage unchanged.
        return Mathf.FloorToInt(calculatedDamage);
    }
    #endregion

    // Adding to the faction tally.
    private void UpdateFactionEntries(Dictionary<Faction, int> dict, Faction faction, UpdateType updateType)
    {
        // Null members are never added to a tally.
        if(faction == Faction.Null)
        {
            return;
        }

        if(!dict.ContainsKey(faction))
        { 
            // A faction that is not yet in the tally is entered at 1, whatever the update type.
            dict.Add(faction, 1);
        }
        else
        {
            int currentCount = dict[faction];
            dict[faction] = currentCount + (int)updateType;
        }
    }

    /// <summary>
    /// A faction replaces the result for every range it meets, so with ranges ordered ascending it
    /// ends on its highest qualifying modifier. Across factions, the qualifying one with the
    /// highest count is chosen; dictionary order decides ties.
    /// </summary>
    public DominantFaction IdentifyDominantFaction(Dictionary<Faction, int> dict, List<ModifierRange> modifierList)
    {
        DominantFaction dominantFaction = new DominantFaction();
        
        foreach(Faction faction in dict.Keys)
        {
            foreach(ModifierRange range in modifierList)
            {
                // Example with ranges 2→1.1 and 4→1.25, and tallies Tiger 3 and Crane 5. Tiger
                // first qualifies for range 2. Crane then passes range 2 and range 4, so the
                // result ends as Crane with 1.25. With an empty tally the result keeps a count of
                // 0, a modifier of 1 and the default Faction value.
                if(dict[faction] >= range.range && dict[faction] >= dominantFaction.factionCount)
                {
                    dominantFaction = new DominantFaction(faction, dict[faction], range.modifier);
                }
            }
        }

        return dominantFaction;        
    }

    public DominantFaction IdentifyRaiderFaction(Dictionary<Faction, int> dict)
    {
        // Applies the damage ranges to a tally supplied by the caller and notifies no one.
        DominantFaction dominantFaction = IdentifyDominantFaction(dict, dmgModifierList);
        return dominantFaction;
    }

    public DominantFaction IdentifyDefenderFaction()
    {
        DominantFaction dominantFaction = IdentifyDominantFaction(defenderCount, hpModifierList);

        if(ShowDefenderBonus != null)
        {
            ShowDefenderBonus(dominantFaction);
        }

        return dominantFaction;
    }

    public void DistributeDmgBuff()
    {
        DominantFaction dominantFaction = IdentifyDominantFaction(raiderCount, dmgModifierList);

        if(RaiderBuffs != null)
        {
            // Because the reset comes before the new buff, a faction that stays dominant ends with
            // the new modifier rather than the default. The stored faction is only updated when a
            // listener exists.
            RaiderBuffs(storedAtkFaction, m_defaultAttackModifier);
            storedAtkFaction = dominantFaction.dominantFaction;

            RaiderBuffs(dominantFaction.dominantFaction, dominantFaction.modifier);
        }
    }

    public void DistributeHpBuff()
    {
        DominantFaction dominantFaction = IdentifyDominantFaction(defenderCount, hpModifierList);

        if(ShowDefenderBonus != null)
        {
            ShowDefenderBonus(dominantFaction);
        }

        if(DefenderBuffs != null)
        {
            // Uses the same reset-then-apply order as the damage buff, after the bonus display has
            // been told about the winner.
            DefenderBuffs(storedDefFaction, m_defaultHealthModifier);
            storedDefFaction = dominantFaction.dominantFaction;

            DefenderBuffs(dominantFaction.dominantFaction, dominantFaction.modifier);
        }
    }

    public void AssignMasterDefender(Faction faction, int room)
    {
        if (UpdateRoomFaction != null)
        {
            UpdateRoomFaction(faction, room);
        }
    }
}
