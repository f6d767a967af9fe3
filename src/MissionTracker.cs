/*
 * Turns game events into mission progress. Each handler picks a mission type flag, sometimes with
 * a parameter string, and calls UpgradeMissionsOfType or UpgradeMissionsOfTypeWithParameter. Those
 * fetch the matching missions from the stored MissionManager and advance each one. Initialise must
 * run before any handler, because it sets that manager and subscribes to generator and raid-key
 * wallet events; Shutdown removes those subscriptions. Several unrelated events share the
 * CharacterTacticsUsed type and are told apart only by their parameter string.
 */
using UnityEngine;
using System.Collections.Generic;
using Clicker.Core;

public class MissionTracker : MonoBehaviour
{
    private MissionManager                      m_manager;

    #region NewEvents
    public void Initialise(MissionManager manager)
    {
        m_manager = manager;

        // Shutdown looks these sources up again the same way to unsubscribe, so it must reach the
        // same manager and wallet instances.
        ManagerCollection.Get<CurrencyGeneratorManager>().OnGeneratorGroupPurchased += OnLocationUnlocked;
        ManagerCollection.Get<CurrencyGeneratorManager>().OnRoomRarityChanged += OnRoomRarityChanged;

        SingletonInstance<Profile>.Instance.GetWallet(Currency.RaidKeyCurrency).OnCurrencyAdded += RaidKeyCurrencyChanged;
    }

    public void Shutdown()
    {
        ManagerCollection.Get<CurrencyGeneratorManager>().OnGeneratorGroupPurchased -= OnLocationUnlocked;
        ManagerCollection.Get<CurrencyGeneratorManager>().OnRoomRarityChanged -= OnRoomRarityChanged;

        SingletonInstance<Profile>.Instance.GetWallet(Currency.RaidKeyCurrency).OnCurrencyAdded -= RaidKeyCurrencyChanged;
    }

    /// <summary>
    /// Progress grows by the number of raid keys added, not by one.
    /// </summary>
    private void RaidKeyCurrencyChanged(double amount)
    {
        UpgradeMissionsOfType(amount, (uint)MissionDefinition.Type.RaidKeysCollected);
    }

    public void CompetedInLeaderBoard()
    {
        UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.CompetedInLeaderBoard);
    }

    public void CompletedMastersOfArea(string dungeonId)
    {
        UpgradeMissionsOfTypeWithParameter(dungeonId, 1, (uint)MissionDefinition.Type.CompleteMastersOfArea);
    }

    public void RoomsOccupied(int noOfMastersAssigned)
    {
        // The count is matched as text, so a mission with parameter "3" advances only when exactly
        // three masters are assigned.
        UpgradeMissionsOfTypeWithParameter(noOfMastersAssigned.ToString(), 1, (uint)MissionDefinition.Type.RoomsOccupied);
    }

    public void PlayerLostPVE()
    {
        // The CharacterTacticsUsed handlers differ only in this string, which must equal the
        // mission's MissionTypeParameter exactly, with case, for progress to count.
        UpgradeMissionsOfTypeWithParameter("LosePVE", 1, (uint)MissionDefinition.Type.CharacterTacticsUsed);
    }

    public void PlayerJoinedFaction()
    {
        UpgradeMissionsOfTypeWithParameter("JoinedFaction", 1, (uint)MissionDefinition.Type.CharacterTacticsUsed);
    }

    public void MasterRevived()
    {
        UpgradeMissionsOfTypeWithParameter("MasterRevived", 1, (uint)MissionDefinition.Type.CharacterTacticsUsed);
    }

    public void AttackTheLeader()
    {
        UpgradeMissionsOfTypeWithParameter("AttackTheLeader", 1, (uint)MissionDefinition.Type.CharacterTacticsUsed);
    }

    public void FactionWins()
    {
        UpgradeMissionsOfTypeWithParameter("FactionWins", 1, (uint)MissionDefinition.Type.CharacterTacticsUsed);
    }

    public void DailyLoginStreak()
    {
        UpgradeMissionsOfTypeWithParameter("DailyLoginStreak", 1, (uint)MissionDefinition.Type.CharacterTacticsUsed);
    }

    public void UnlockAllPerks()
    {
        UpgradeMissionsOfTypeWithParameter("UnlockAllPerks", 1, (uint)MissionDefinition.Type.CharacterTacticsUsed);
    }

    public void TutorialCompleted()
    {
        UpgradeMissionsOfTypeWithParameter("TutorialCompleted", 1, (uint)MissionDefinition.Type.CharacterTacticsUsed);
    }

    private void OnLocationUnlocked(int locationUnlocked)
    {
        UpgradeMissionsOfTypeWithParameter(locationUnlocked.ToString(), 1, (uint)MissionDefinition.Type.LocationUnlocked);
    }

    public void OnTapRaider()
    {
        UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.TappedNewRaider);
    }

    /// <summary>
    /// The parameter is the collectable's current level as text, so each mission tracks upgrades at
    /// one level. Types other than SpellCard, Trap and Defender are logged and give no progress.
    /// </summary>
    public void OnICollectableLevelUp(ICollectable collectable, int upgradeAmount)
    {
        if (collectable is SpellCard)
        {
            UpgradeMissionsOfTypeWithParameter(collectable.Level.ToString(), upgradeAmount, (uint)MissionDefinition.Type.SpellCardUpgraded);
        }
        else if (collectable is Trap)
        {
            UpgradeMissionsOfTypeWithParameter(collectable.Level.ToString(), upgradeAmount, (uint)MissionDefinition.Type.TrapUpgraded);
        }
        else if (collectable is Defender)
        {
            UpgradeMissionsOfTypeWithParameter(collectable.Level.ToString(), upgradeAmount, (uint)MissionDefinition.Type.DefenderUpgraded);
        }
        else
        {
            DKCLog.Error("Unknown ICollectable Type {0}", collectable.GetType());
        }
    }

    public void OnOwnNewICollectable(ICollectable collectable)
    {
        if (collectable is SpellCard)
        {
            UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.SpellCardUnlocked);
        }
        else if (collectable is Trap)
        {
            UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.TrapUnlocked);
        }
        else if (collectable is Defender)
        {
            UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.DefenderUnlocked);
        }
        else
        {
            DKCLog.Error("Unknown ICollectable Type {0}", collectable.GetType());
        }
    }

    public void OnArtifactUpgraded()
    {
        UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.RelicUpgraded);
    }

    public void OnArtifactPurchased()
    {
        UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.RelicBought);
    }

    /// <summary>
    /// Advances by one per call; the changed amount passed in is not used.
    /// </summary>
    public void OnRoomCountChanged(CurrencyGenerator generator, double changeChangeAmount)
    {
        UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.CharacterUnlocked);
    }

    public void OnPrestiged()
    {
        UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.PrestigedTheBase);
    }

    public void OnChestOpened()
    {
        UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.OpenedChest);
    }

    /// <summary>
    /// For each step from oldRarity through newRarity, counts purchased generators whose rarity is
    /// at least newRarity. If that count beats the lifetime maximum stored for newRarity, it raises
    /// the maximum and advances RoomUpgraded missions for that rarity by the difference. For
    /// example, stored 2 and counted 5 advances by 3 and stores 5; later steps then find 5 already
    /// stored and add nothing.
    /// </summary>
    public void OnRoomRarityChanged(
        CurrencyGenerator           generator,
        CurrencyGeneratorRarity     oldRarity,
        CurrencyGeneratorRarity     newRarity)
    {
        for (CurrencyGeneratorRarity rarity = oldRarity; rarity <= newRarity; ++rarity)
        {
            int currentCount = 0;
            CurrencyGeneratorManager manager = SingletonInstance<CurrencyGeneratorManager>.Instance;
            for (int i = 0; i < manager.MaxGeneratorGroups; ++i)
            {
                for (int j = 0; j < manager.MaxGeneratorsPerGroup; ++j)
                {
                    CurrencyGenerator candidate = manager.GetGenerator(i, j);
                    // Within a group, slots after the first unpurchased one are not counted.
                    if (!candidate.IsPurchased)
                        break;
                
                    if (candidate.CurrentLevel.Rarity >= newRarity)
                    {
                        ++currentCount;
                    }
                }
            }
            
            var maxRoomUpgrades = SingletonInstance<LifetimeStats>.Instance.MaxRoomUpgrades;
            uint oldMax = maxRoomUpgrades[newRarity];
            // Comparing uint with int and subtracting them widens both to long, so the difference
            // passed on can't wrap.
            if (oldMax < currentCount)
            {
                maxRoomUpgrades[newRarity] = (uint)currentCount;
                UpgradeMissionsOfTypeWithParameter(
                    newRarity.ToString(),
                    currentCount - oldMax,
                    (uint)MissionDefinition.Type.RoomUpgraded);
            }
        }
    }

    public void SuperChargerMaxGained()
    {
        UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.SuperChargedARoom);
    }
    #endregion

    public void OnRaidFinished(Raid raid)
    {
        // We don't currently count conflicts as completed raids
        if (raid.WinCondition == Raid.WinState.Conflict)
        {
            return;
        }

        bool wasDefeat = false;
        if (raid.IsPvP())
        {
            UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.DefendedDirectly);

            if (raid.PlayerIsAttacker)
            {
                // The two flags are OR'd, so missions of either type advance by the size of the
                // raiding party.
                UpgradeMissionsOfType(raid.RaidingParty.TotalRaiderCount, (uint)MissionDefinition.Type.PVPWin | (uint)MissionDefinition.Type.PVPLose);
                if (raid.IsVictorious())
                {
                    UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.TotalPvPWins);
                    // Because this flag is set on a PvP attacker win, TotalTapsMade advances only
                    // for PvP defences, PvP attacks that were lost, and non-PvP raids that were
                    // not defeated.
                    wasDefeat = true;
                }
            }
        }
        else
        {
            if (raid.IsDefeated())
            {
                UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.LoseDefence);
                wasDefeat = true;
            }
        }

        if (wasDefeat)
        {

        }
        else
        {
            UpgradeMissionsOfType(1, (uint)MissionDefinition.Type.TotalTapsMade);
        }
    }

    /// <summary>
    /// Counts only in PvP, and only for EnemiesKilled missions whose parameter equals the killed
    /// character's MonsterType.
    /// </summary>
    public void OnRaidDefenderKilled(Character character)
    {
        var isPvP = ManagerCollection.Get<RaidManager>().IsPvP();
        if (!isPvP)
            return;

        var missions = m_manager.GetMissions((uint)MissionDefinition.Type.EnemiesKilled);
        for (var i = 0; i < missions.Count; ++i)
        {
            var mission = missions[i];
            if (mission.Definition.MissionTypeParameter == character.Definition.MonsterType)
            {
                m_manager.UpgradeMission(missions[i], 1);
            }
        }
    }

    public void OnRaidAttackerKilled(Character monster)
    {
        var isPvP = ManagerCollection.Get<RaidManager>().IsPvP();
        if (isPvP)
            return;
       
        // Missions of both types come back together and are split here.
        // TotalAuditorRaidersDestroyed counts every kill, while DestroyRaiderType counts only
        // kills of its parameter's monster type. None of this applies in PvP.
        var missions = m_manager.GetMissions((uint)MissionDefinition.Type.DestroyRaiderType | (uint)MissionDefinition.Type.TotalAuditorRaidersDestroyed);
        for (var i = 0; i < missions.Count; ++i)
        {
            var mission = missions[i];
            if (mission.Definition.MissionType == MissionDefinition.Type.TotalAuditorRaidersDestroyed)
            {
                m_manager.UpgradeMission(missions[i], 1);
            }
            else if (mission.Definition.MissionType == MissionDefinition.Type.DestroyRaiderType &&
                mission.Definition.MissionTypeParameter == monster.Definition.MonsterType)
            {
                m_manager.UpgradeMission(missions[i], 1);
            }
        }        
    }

    /// <summary>
    /// typeFlags may OR several types, and every mission returned for them advances by the same
    /// amount.
    /// </summary>
    private void UpgradeMissionsOfType(double upgradeAmount, uint typeFlags)
    {
        List<Mission> missions = m_manager.GetMissions(typeFlags);

        for (int i = 0; i < missions.Count; ++i)
        {
            Mission mission = missions[i];

            m_manager.UpgradeMission(mission, upgradeAmount);
        }
    }

    private void UpgradeMissionsOfTypeWithParameter(string parameter, double upgradeAmount, uint typeFlags)
    {
        List<Mission> missions = m_manager.GetMissions(typeFlags);

        for (int i = 0; i < missions.Count; ++i)
        {
            Mission mission = missions[i];

            // Plain string equality: case matters, and a null parameter matches only a mission
            // whose parameter is null.
            string missionOjbectiveParameter = mission.Definition.MissionTypeParameter;

            if (parameter == missionOjbectiveParameter)
            {
                m_manager.UpgradeMission(mission, upgradeAmount);
            }
        }
    }
}
