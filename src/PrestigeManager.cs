/*
 * Computes the prestige reward and applies it when the player prestiges. LoadData must run before
 * any reward is computed, because all balancing values come from the first entry of the loaded
 * database. Prestige credits the computed total to the prestige wallet. It then resets the soft
 * and pre-transcend wallets to their defaults, resets the generators, fires the data callback and
 * then the visual callback, notifies the mission tracker and saves. The reward sums floored
 * amounts for rooms unlocked, total room level, audit wins and PVP wins with the current
 * pre-transcend balance, and then scales the sum by a global multiplier.
 */
using UnityEngine;
using System;
using MelriLor.Core;
using MelriLor.Core.Storage;

public class PrestigeManager : MonoBehaviour, IDataLoadable
{
    /// <summary>
    /// Invoked during Prestige after the generator manager's reset and before the visual pass, so
    /// listeners can update state before visuals refresh.
    /// </summary>
    public System.Action OnPrestigeDataPass = null;
    public System.Action OnPrestigeVisualPass = null;

    /// <summary>
    /// Upgrades + Audits + Raids + SpellBonus always equals Total, because SpellBonus is defined as
    /// the floored scaled total minus the unscaled sum.
    /// </summary>
    public struct PrestigeReward
    {
        public double Upgrades;
        public double Audits;
        public double Raids;
        public double SpellBonus;
        public double Total;
    }

    private bool m_alwaysAllowPrestige;

    public bool DEBUG_AlwaysAllowPrestige
    {
        get { return m_alwaysAllowPrestige; }
        set
        {
            m_alwaysAllowPrestige = value;
            // Each assignment also persists the flag to key-value storage.
            KeyValueStorage.SetValue("PrestigeManager.AlwaysAllowPrestige", m_alwaysAllowPrestige);
        }
    }

    [SerializeField]
    private PrestigeVisualDatabase m_visualDatabase;
    public PrestigeVisualDatabase VisualDatabase { get { return m_visualDatabase; } }

    private PrestigeDataDefinition m_balancing;

    //=============================================================================================
    private void Awake()
    {
    }
    #region IDataLoadable
    public void LoadData(IDataLoader loader)
    {
        PrestigeDatabase database = loader.Load<PrestigeDatabase>("Data/PrestigeDatabase");
        // Only the first entry of the database is used for balancing.
        m_balancing = database[0];
    }
    #endregion IDataLoadable

    //=============================================================================================
    public void Prestige()
    {
        // The reward reads the pre-transcend wallet, so it must be computed before that wallet is
        // reset two lines below; swapping the order would leave that balance out of the reward.
        SingletonInstance<Profile>.Instance.GetWallet(Currency.PrestigeCurrency).
            Add(GetCurrentPrestigeReward().Total, EconomyTracking.Context.Prestige_Event, null);
        SingletonInstance<Profile>.Instance.GetWallet(Currency.SoftCurrency).Set(Profile.DefaultSoftCurrency);
        SingletonInstance<Profile>.Instance.GetWallet(Currency.PreTranscendCurrency).Set(Profile.DefaultPreTranscendCurrency);

        SingletonInstance<Clicker.Core.CurrencyGeneratorManager>.Instance.OnPrestige();
        if (OnPrestigeDataPass != null)
            OnPrestigeDataPass();
        if (OnPrestigeVisualPass != null)
            OnPrestigeVisualPass();

        ManagerCollection.Get<MissionManager>().Tracker.OnPrestiged();

        SingletonInstance<Profile>.Instance.SaveAll();

        SingletonInstance<Profile>.Instance.ProcessSaveQueueNow(true, false);
    }

    public PrestigeReward GetCurrentPrestigeReward()
    {
        // The unlocked-rooms amount lands in upgradeValue and the room-level amount in roomsValue.
        // Each part is floored separately before summing, and both are reported together under
        // Upgrades.
        double upgradeValue = Math.Floor(PrestigeEarnedByUnlockingRooms());
        double roomsValue = Math.Floor(PrestigeEarnedByUpgradingRooms());
        double existingPrestige = SingletonInstance<Profile>.Instance.GetWallet(Currency.PreTranscendCurrency).Value;

        RaidManager raidManager = ManagerCollection.Get<RaidManager>();
        int auditsWon = raidManager.AuditRaidsWonThisPrestige;
        double raidValue = Math.Floor(PrestigeEarnedByRaids(auditsWon));

        int pvpsWon = raidManager.PVPRaidsWonThisPrestige;
        double raidPVPValue = Math.Floor(PrestigeEarnedByPVPRaids(pvpsWon));

        double totalPrestige = upgradeValue + roomsValue + raidValue + raidPVPValue + existingPrestige;

        double globalMulti = ManagerCollection.Get<CharacterEffectManager>().GlobalDungeonDollarsPrestigeMultiplier();

        // Worked example: total 105 with multiplier 1.5 gives floor(157.5) = 157, so addOn is 52.
        // A multiplier below 1 makes addOn negative.
        double tmp = Math.Floor(totalPrestige * globalMulti);
        double addOn = tmp - totalPrestige;
        totalPrestige = tmp;

        return new PrestigeReward()
        {
            Upgrades = upgradeValue + roomsValue + existingPrestige,
            Audits = raidValue,
            Raids = raidPVPValue,
            SpellBonus = addOn,
            Total = totalPrestige
        };

    }

    private double PrestigeEarnedByUnlockingRooms()
    {
        double roomsUnlocked = ManagerCollection.Get<Clicker.Core.CurrencyGeneratorManager>().GeneratorsUnlocked;
        double prestigePerRoomUnlocked = m_balancing.MultiplierPerRoom;
        return CalculateAmount(roomsUnlocked, prestigePerRoomUnlocked);
    }

    private double PrestigeEarnedByUpgradingRooms()
    {
        double starsAchieved = ManagerCollection.Get<Clicker.Core.CurrencyGeneratorManager>().CalculateTotalRoomLevel();
        double prestigePerRoomLevel = m_balancing.MultiplierPerStar;
        return CalculateAmount(starsAchieved, prestigePerRoomLevel);
    }

    private double PrestigeEarnedByRaids(int auditsWon)
    {
        double prestigePerAudit = m_balancing.MultiplierPerRaid;
        double lowPrestigePerAudit = m_balancing.BonusPerRaid;
        double addOnValue = ManagerCollection.Get<CharacterEffectManager>().GlobalDungeonDollarsAddOn(false);
        // Each raid type combines the cubic CalculateAmount term, a linear per-win bonus and a
        // flat add-on per win. The add-on call passes false for audits and true for PVP.
        return CalculateAmount(auditsWon, prestigePerAudit) +
            CalculateRaidBonus(auditsWon, lowPrestigePerAudit) +
            addOnValue * auditsWon;
    }

    private double PrestigeEarnedByPVPRaids(int pvpsWon)
    {
        double prestigePerPVP = m_balancing.BasePVPMultiplier;
        double lowPrestigePerPVP = m_balancing.BonusPerPVPRaid;
        double addOnValue = ManagerCollection.Get<CharacterEffectManager>().GlobalDungeonDollarsAddOn(true);
        return CalculateAmount(pvpsWon, prestigePerPVP) +
            CalculateRaidBonus(pvpsWon, lowPrestigePerPVP) +
            addOnValue * pvpsWon;
    }

    private double CalculateRaidBonus(double count, double muliplier)
    {
        // Linear term: count times multiplier, with no base multiplier applied.
        return count * muliplier;
    }

    private double CalculateAmount(double count, double muliplier)
    {
        double baseMultiplier = m_balancing.BaseMultiplier;
        // Computes count*(count+1)/2 * count, so the value grows roughly with the cube of count.
        // Example: count 3, multiplier 2, base 1 gives 6 * 3 * 2 = 36. A count of zero yields
        // zero.
        return count * (count + 1d) / 2d * count * muliplier * baseMultiplier;
    }

    public double GetLastRaidPrestigeEarnAmount()
    {
        RaidManager raidManager = ManagerCollection.Get<RaidManager>();
        // Marginal prestige from the latest audit win is the current value minus the value with
        // one fewer audit. The PVP term is identical on both sides, so it cancels.
        double lastRaidValue = (Math.Floor(PrestigeEarnedByRaids(raidManager.AuditRaidsWonThisPrestige - 1)) + Math.Floor(PrestigeEarnedByPVPRaids(raidManager.PVPRaidsWonThisPrestige)));
        double currentRaidValue = (Math.Floor(PrestigeEarnedByRaids(raidManager.AuditRaidsWonThisPrestige)) + Math.Floor(PrestigeEarnedByPVPRaids(raidManager.PVPRaidsWonThisPrestige)));

        double amount = (currentRaidValue - lastRaidValue);
        return Math.Floor(amount);
    }
    public double GetLastPVPRaidPrestigeEarnAmount()
    {
        RaidManager raidManager = ManagerCollection.Get<RaidManager>();
        // Mirrors the audit version: only the PVP count drops by one, so only the latest PVP win's
        // contribution remains.
        double lastRaidValue = (Math.Floor(PrestigeEarnedByRaids(raidManager.AuditRaidsWonThisPrestige)) + Math.Floor(PrestigeEarnedByPVPRaids(raidManager.PVPRaidsWonThisPrestige - 1)));
        double currentRaidValue = (Math.Floor(PrestigeEarnedByRaids(raidManager.AuditRaidsWonThisPrestige)) + Math.Floor(PrestigeEarnedByPVPRaids(raidManager.PVPRaidsWonThisPrestige)));

        double amount = (currentRaidValue - lastRaidValue);
        return Math.Floor(amount);
    }
}
