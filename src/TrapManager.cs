/*
 * Builds and holds the player's traps from six data tables, and links them to profile saving,
 * raids and the collection UI. LoadData must run first: it fills the tables, then creates one Trap
 * for each ownable definition and keeps it in a list, a collectable list and an ID lookup. Profile
 * calls are passed on to each trap. Raid end and raid cleanup events stop each trap's effects and
 * recast its passive. When any trap's new status changes, the change is relayed through
 * OnNewStatusChanged.
 */
using Clicker.Core;
using Clicker.Data;
using System;
using System.Collections.Generic;
using UnityEngine;

public class TrapManager : MonoBehaviour, IInitialised, IProfileDelegate, IUpdatable, IDataLoadable, ICollectableManager
{
    /// <summary>
    /// Starts as an empty delegate, so it can be invoked without a null check unless a subscriber
    /// assigns null. It fires on a trap's own status change, once after PostLoadProfile, and once
    /// after MarkAllSeenInCollection.
    /// </summary>
    public System.Action OnNewStatusChanged = () => { };
    public System.Action<Trap, int> OnTrapPurchased = (trap, upgradeAmount) => { };

    /// <summary>
    /// m_traps, m_collectables and m_trapLookup hold the same Trap objects and are rebuilt together
    /// in LoadData, in TrapDatabase order with unownable definitions skipped.
    /// </summary>
    private List<Trap> m_traps = new List<Trap>();
    public List<Trap> Traps { get { return m_traps; } }

    private List<ICollectable> m_collectables = new List<ICollectable>();
    public List<ICollectable> Collectables { get { return m_collectables; } }

    /// <summary>
    /// Keyed by definition ID. Dictionary.Add in LoadData throws if the trap database has two
    /// ownable definitions with the same ID.
    /// </summary>
    private Dictionary<string, Trap> m_trapLookup = new Dictionary<string, Trap>();

    private TrapDatabase m_trapDatabase;
    private TrapLevelDatabase m_levelDatabase;
    private TrapChargeDatabase m_chargeDatabase;
    private TrapRetriggerDatabase m_retriggerDatabase;
    private TrapUnlockDatabase m_unlockDatabase;
    private TrapVisualDatabase m_visualsDatabase;

    public TrapDatabase TrapDatabase { get { return m_trapDatabase; } }
    public TrapLevelDatabase TrapLevelDatabase { get { return m_levelDatabase; } }
    public TrapChargeDatabase TrapChargeDatabase { get { return m_chargeDatabase; } }
    public TrapRetriggerDatabase TrapRetriggerDatabase { get { return m_retriggerDatabase; } }
    public TrapUnlockDatabase TrapUnlockDatabase { get { return m_unlockDatabase; } }

    /// <summary>
    /// Each subscription here is removed in Shutdown. PrestigeManager and RaidManager must already
    /// be registered in ManagerCollection.
    /// </summary>
    public void Initialise()
    {
        ManagerCollection.Get<PrestigeManager>().OnPrestigeDataPass += OnPrestige;
        ManagerCollection.Get<RaidManager>().OnRaidEnded += CleanUpTraps;
        ManagerCollection.Get<RaidManager>().OnRaidCleanUp += RecastTrapPassives;
    }

    public void Shutdown()
    {
        ManagerCollection.Get<PrestigeManager>().OnPrestigeDataPass -= OnPrestige;
        ManagerCollection.Get<RaidManager>().OnRaidEnded -= CleanUpTraps;
        ManagerCollection.Get<RaidManager>().OnRaidCleanUp -= RecastTrapPassives;
    }

    /// <summary>
    /// Uses the runtime type name, so it is "TrapManager" here, or a subclass's own name.
    /// </summary>
    public string Id { get { return GetType().Name; } }

    public void SaveProfile()
    {
        for (int i = 0; i < m_traps.Count; i++)
        {
            m_traps[i].SaveProfile();
        }
    }

    public void LoadProfile()
    {
        for (int i = 0; i < m_traps.Count; i++)
        {
            Trap trap = m_traps[i];
            trap.LoadProfile();
        }
    }
    /// <summary>
    /// Only owned traps are post-loaded and have their charges restored. The event fires once after
    /// the loop, even when no trap is owned.
    /// </summary>
    public void PostLoadProfile()
    {
        for (int i = 0; i < m_traps.Count; i++)
        {
            if (!m_traps[i].IsOwned)
            {
                continue;
            }
            m_traps[i].PostLoadProfile();
            m_traps[i].UpdateAndRestoreCharges();
        }
        OnNewStatusChanged();
    }

    public void UpdateTime(double deltaTime)
    {

    }

    public void AddTime(double deltaTime)
    {

    }

    /// <summary>
    /// locationId stays empty when the group is null or has no ID. Each trap that is still locked
    /// is unlocked if its unlock definition's LocationId equals locationId. Traps that are already
    /// unlocked are not touched.
    /// </summary>
    public void UnlockStartingTraps(int environmentIndex)
    {
        string locationId = string.Empty;

        CurrencyGeneratorGroupDefinition group = ManagerCollection.Get<CurrencyGeneratorManager>().CurrencyGeneratorGroupDatabase[environmentIndex];
        if (group != null && !string.IsNullOrEmpty(group.ID))
        {
            locationId = group.ID;
        }

        for (int i = 0; i < m_traps.Count; i++)
        {
            if (!m_traps[i].IsUnlocked)
            {
                TrapUnlockDefinition def = m_unlockDatabase.GetDefinitionByStringId(m_traps[i].Definition.ID, false);
                if (def != null && def.LocationId == locationId)
                {
                    m_traps[i].Unlock();
                }
            }
        }
    }

    public void OnTrapPurchasedEvent(Trap trap, int upgradeAmount)
    {
        if (OnTrapPurchased != null)
        {
            OnTrapPurchased(trap, upgradeAmount);
        }
    }

    /// <summary>
    /// Returns null and logs an error for an unknown ID. A null id makes TryGetValue throw
    /// ArgumentNullException.
    /// </summary>
    public Trap GetTrapByStringId(string id)
    {
        Trap returnValue = null;
        if (!m_trapLookup.TryGetValue(id, out returnValue))
        {
            DKCLog.Error("Tried to get Trap with id {0} but it doesn't exist.", id);
        }

        return returnValue;
    }

    public ICollectable GetCollectableById(string id)
    {
        return GetTrapByStringId(id);
    }

    /// <summary>
    /// Tries to spend premium currency equal to the trap's total recharge price. If the spend
    /// succeeds, it records analytics, recharges the trap and then plays the sound. If not, it
    /// shows the not-enough-gems popup and does not recharge the trap.
    /// </summary>
    public void RechargeTrap(Trap trap, string cause = "")
    {
        Wallet premiumCurrencyWallet = Profile.Instance.GetWallet(Currency.PremiumCurrency);
        if (premiumCurrencyWallet.Spend(trap.CalculateTotalRechargePrice(), EconomyTracking.Context.Quick_RechargeTrap))
        {
            Tracking.TrackRechargeTrapAnalytics(trap, cause);
            trap.Recharge();

            ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Button_Revive, null);
        }
        else
        {
            ManagerCollection.Get<SceneTransitionManager>().ShowPopup(PopupType.NotEnoughGems);
        }
    }

    /// <summary>
    /// Reloading replaces all six tables and all trap objects. Any Trap reference held elsewhere
    /// from before the call is no longer in these collections.
    /// </summary>
    public void LoadData(IDataLoader loader)
    {
        loader.Load<TrapDatabase>("Data/TrapDatabase", ref m_trapDatabase);
        loader.Load<TrapLevelDatabase>("Data/TrapLevelDatabase", ref m_levelDatabase);
        loader.Load<TrapChargeDatabase>("Data/TrapChargeDatabase", ref m_chargeDatabase);
        loader.Load<TrapRetriggerDatabase>("Data/TrapRetriggerDatabase", ref m_retriggerDatabase);
        loader.Load<TrapUnlockDatabase>("Data/TrapUnlockDatabase", ref m_unlockDatabase);
        loader.Load<TrapVisualDatabase>("Data/TrapVisualDatabase", ref m_visualsDatabase);


        // Removes the handler from the old traps before they are dropped. Otherwise their status
        // changes would still reach OnNewStatusChanged.
        if (m_traps.Count > 0)
        {
            for (int i = 0; i < m_traps.Count; i++)
            {
                Trap trap = m_traps[i];
                trap.NewStatusChanged -= OnTrapNewStatus;
            }
        }

        m_traps.Clear();
        m_collectables.Clear();
        m_trapLookup.Clear();
        for (int i = 0; i < m_trapDatabase.Count; i++)
        {
            TrapDefinition definition = m_trapDatabase[i];
            if (!definition.CanBeOwned)
            {
                continue;
            }
           
            Trap trap = CreateTrap(definition);
            m_trapLookup.Add(definition.ID, trap);
            m_traps.Add(trap);
            m_collectables.Add(trap);
            trap.NewStatusChanged += OnTrapNewStatus;
        }
    }

    private void OnTrapNewStatus()
    {
        OnNewStatusChanged();
    }

    

    /// <summary>
    /// Looks up the definition by ID and builds a new trap at the given level, 0 by default. The
    /// new trap is not added to m_traps or the lookup.
    /// </summary>
    public Trap CreateTrap(string trapId, int level = 0)
    {
        TrapDefinition definition = m_trapDatabase.GetDefinitionByStringId(trapId, true);
        return CreateTrap(definition, level);
    }

    /// <summary>
    /// The charge, retrigger, unlock and visual definitions are all looked up by the trap
    /// definition's ID.
    /// </summary>
    Trap CreateTrap(TrapDefinition definition, int level = 0)
    {
        TrapChargeDefinition chargeDefinition = m_chargeDatabase.GetDefinitionByStringId(definition.ID, true);
        TrapRetriggerDefinition retriggerDefinition = m_retriggerDatabase.GetDefinitionByStringId(definition.ID, true);
        TrapUnlockDefinition unlockDefinition = m_unlockDatabase.GetDefinitionByStringId(definition.ID, true);

        TrapVisualDefinition visualsDefinition = m_visualsDatabase.GetDefinitionByStringId(definition.ID, true);

        Trap trap = new Trap(this, definition, visualsDefinition, chargeDefinition, retriggerDefinition, unlockDefinition, level);

        return trap;
    }

    void OnPrestige()
    {

    }

    /// <summary>
    /// Counts traps below max level, whether or not they are unlocked or owned. For example, five
    /// traps with two maxed gives 3.
    /// </summary>
    public int GetUnmaxedCollectablesCount()
    {
        int count = 0;
        for (int i = 0; i < m_traps.Count; i++)
        {
            if (!m_traps[i].IsLevelMaxed())
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Uses the same filter as GetUnmaxedCollectablesCount, so its Count equals that method's
    /// result.
    /// </summary>
    public List<ICollectable> GetUnmaxedCollectables()
    {
        List<ICollectable> returnValue = new List<ICollectable>();
        for (int i = 0; i < m_traps.Count; i++)
        {
            if (!m_traps[i].IsLevelMaxed())
            {
                returnValue.Add(m_traps[i]);
            }
        }
        return returnValue;
    }

    /// <summary>
    /// Includes only traps that are both unlocked and below max level.
    /// </summary>
    public List<ICollectable> GetUnlockedCollectables()
    {
        List<ICollectable> returnValue = new List<ICollectable>();
        for (int i = 0; i < m_traps.Count; i++)
        {
            if (m_traps[i].IsUnlocked && !m_traps[i].IsLevelMaxed())
            {
                returnValue.Add(m_traps[i]);
            }
        }
        return returnValue;
    }

    /// <summary>
    /// Ignores the raid argument and stops effects on every trap, owned or not.
    /// </summary>
    void CleanUpTraps(Raid raid)
    {
        for (int i = 0; i < m_traps.Count; i++)
        {
            m_traps[i].StopAllEffects();
        }
    }

    /// <summary>
    /// Ignores the raid argument and recasts passives on every trap.
    /// </summary>
    void RecastTrapPassives(Raid raid)
    {
        for (int i = 0; i < m_traps.Count; i++)
        {
            m_traps[i].RecastPassive();
        }
    }

    /// <summary>
    /// Counts new traps. When ignoreSeenInCollection is true, it skips new traps already seen in
    /// the collection. For example, three new traps with one seen gives 3 for false and 2 for true.
    /// </summary>
    public int NewTrapCount(bool ignoreSeenInCollection)
    {
        int count = 0;
        for (int i = 0; i < m_traps.Count; i++)
        {
            if (m_traps[i].IsNew)
            {
                if (ignoreSeenInCollection && m_traps[i].HasSeenInCollection)
                {
                    continue;
                }
                count++;
            }
        }
        return count;
    }
    /// <summary>
    /// Marks every trap, then raises OnNewStatusChanged once for the whole batch.
    /// </summary>
    public void MarkAllSeenInCollection()
    {
        for (int i = 0; i < m_traps.Count; i++)
        {
            m_traps[i].MarkSeenInCollection();
        }
        OnTrapNewStatus();
    }

    /// <summary>
    /// Counts traps whose CanLevelUp returns true.
    /// </summary>
    public int ReadyToLevelTrapCount()
    {
        int count = 0;
        for (int i = 0; i < m_traps.Count; i++)
        {
            Trap trap = m_traps[i];
            if (trap.CanLevelUp())
            {
                count++;
            }
        }
        return count;
    }

    /// <summary>
    /// Returns a new list on each call, so callers can change it without touching m_traps.
    /// </summary>
    public List<Trap> GetOwnedTraps()
    {
        List<Trap> owned = new List<Trap>();
        for (int i = 0; i < m_traps.Count; i++) 
        {
            if (m_traps[i].IsOwned)
            {
                owned.Add(m_traps[i]);
            }
        }
        return owned;
    }

    /// <summary>
    /// Uses the same IsOwned filter as GetOwnedTraps but builds no list.
    /// </summary>
    public int OwnedTrapsCount()
    {
        int count = 0;
        for (int i = 0; i < m_traps.Count; i++) 
        {
            if (m_traps[i].IsOwned)
            {
                count++;
            }
        }
        return count;
    }
      

}
