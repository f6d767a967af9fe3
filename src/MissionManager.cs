/*
 * Owns the game's Mission objects. LoadData builds them from the MissionDatabase, LoadProfile
 * restores their saved state and wires their events, and Update ticks those that implement
 * IUpdatableMission. Stage changes go on to the AchievementManager, and upgrades and claims
 * refresh the Missions area badge. Initialise must run before any upgrade or PostLoadProfile,
 * because the badge refresh uses the GameAreaManager that Initialise looks up.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class MissionManager : MonoBehaviour, IInitialised, IProfileDelegate, IDataLoadable
{
    [SerializeField]
    private MissionTracker m_tracker;

    private List<Mission> m_missions = new List<Mission>();
    private List<IUpdatableMission> m_updatableMissions = new List<IUpdatableMission>();
    private List<Mission> m_tmpMissionCache = new List<Mission>();

    private GameAreaManager m_gameAreaManager;
    private AchievementManager m_achievementManager;

	public List<Mission> Missions { get { return m_missions; } }
	public MissionTracker Tracker { get { return m_tracker; } }

    public void Initialise()
    {
        m_tracker.Initialise(this);
        m_gameAreaManager = ManagerCollection.Get<GameAreaManager>();
        m_achievementManager = ManagerCollection.Get<AchievementManager>();
    }

    public void Shutdown()
    {
        m_tracker.Shutdown();
    }

    public void LoadData(IDataLoader loader)
    {
        // Detaches the old missions before clearing, so discarded instances no longer refresh the
        // badge.
        for(int i = 0 ; i < m_missions.Count; ++i)
        {
            m_missions[i].OnMissionUpgraded -= RefreshMissionCTA;
        }

        m_missions.Clear();
        m_updatableMissions.Clear();

        MissionDatabase database = loader.Load<MissionDatabase>("Data/MissionDatabase");

        for (int i = 0; i < database.Count; ++i)
        {
            if(database[i].IsUsed)
            {
                Mission mission = MissionFactory.CreateMission(database[i]);
                mission.OnMissionUpgraded += RefreshMissionCTA;
                m_missions.Add(mission);

                // Kept in a second list so Update ticks only the missions that have per-frame
                // work.
                if (mission is IUpdatableMission)
                    m_updatableMissions.Add(mission as IUpdatableMission);
            }
        }
    }

    public string Id { get { return this.GetType().Name; } }

    public void SaveProfile()
    {
        for (int i = 0; i < m_missions.Count; ++i)
            m_missions[i].SaveProfile();
    }

    public void LoadProfile()
    {
        for (int i = 0; i < m_missions.Count; ++i)
        {
            // Removing each handler before adding it leaves exactly one subscription of each, even
            // if LoadProfile runs more than once. The stage-change handler is attached only here,
            // so stage changes before the first LoadProfile do not reach achievements.
            m_missions[i].OnMissionUpgraded -= RefreshMissionCTA;
            m_missions[i].OnMissionStageChanged -= OnMissionStageChange;

            m_missions[i].LoadProfile();

            m_missions[i].OnMissionStageChanged += OnMissionStageChange;
            m_missions[i].OnMissionUpgraded += RefreshMissionCTA;
        }

        if (m_achievementManager != null)
        {
            StartCoroutine(m_achievementManager.CheckAllAchievements());
        }
    }

    public void PostLoadProfile()
    {
        for (int i = 0; i < m_missions.Count; ++i)
            m_missions[i].PostLoadProfile();

        RefreshMissionCTA();
    }

    public List<Mission> GetMissions(uint typeFlags)
    {
        // Returns a shared list that the next call overwrites, so callers must copy it to keep the
        // result.
        m_tmpMissionCache.Clear();
        for (int i = 0; i < m_missions.Count; ++i)
        {
            // A mission matches when its type shares any bit with the mask: flags 5 match a type
            // value of 4 but not 2.
            if ((typeFlags & (uint)m_missions[i].Definition.MissionType) > 0)
                m_tmpMissionCache.Add(m_missions[i]);
        }
        return m_tmpMissionCache;
    }

    public bool UpgradeMission(Mission mission, double upgradeTimes = 1)
    {
        if (upgradeTimes <= 0)
            return false;

        // The mission queues its own save and raises its own events; this only adds the
        // positive-amount guard.
        bool queueForSave = mission.Upgrade(upgradeTimes);

        return queueForSave;
    }

    void RefreshMissionCTA()
    {
        int areasWithRewards = 0;

        for (int i = m_missions.Count - 1; i >= 0; --i)
        {
            Mission mission = m_missions[i];
            if (mission.CanClaimReward)
                ++areasWithRewards;
        }

        // The badge depends only on whether any reward is claimable; the count is not passed on.
        if (areasWithRewards == 0)
            m_gameAreaManager.BadgeArea(GameAreas.Missions, BadgeTypes.None, -1);
        else
            m_gameAreaManager.BadgeArea(GameAreas.Missions, BadgeTypes.Exclaimation);
    }

    public void ResetMission(Mission mission)
    {
        mission.Reset();
        mission.SaveProfile();
    }

    public void OnMissionStageChange(Mission mission)
    {
        m_achievementManager.UpdateMission(mission.Definition.ID, mission.CurrentStageIndex);
    }

    public Mission FindMission(string missionID)
    {
        return m_missions.Find((Mission mission) => { return mission.Id == missionID; });
    }

    public bool CollectReward(Mission mission)
    {
        if (!mission.CanClaimReward)
            return false;

        // Read before CollectReward because the increment moves CurrentRewardIndex: with rewards
        // A, B, C and none collected this reads A, while reading afterwards would give B.
        string rewardId = mission.CurrentRewardId;

        if (!mission.CollectReward())
            return false;
       
        // An empty reward ID still uses up the claim but pays nothing.
        if(!string.IsNullOrEmpty(rewardId))
        {
            RewardDefinition reward = ManagerCollection.Get<RewardManager>().RewardLookup[rewardId];

            if (reward.SoftCurrencyMin > 0)
            {
                // Each currency pays only when its minimum is above zero. A minimum and maximum of
                // 10 pays exactly 10, and a larger maximum picks a random float in the range.
                double totalCurrency = reward.SoftCurrencyMin;

                if (reward.SoftCurrencyMin < reward.SoftCurrencyMax)
                    totalCurrency = UnityEngine.Random.Range((float)reward.SoftCurrencyMin, (float)reward.SoftCurrencyMax);

				Profile.Instance.GetWallet(Currency.SoftCurrency).Add(totalCurrency, EconomyTracking.Context.Missions);
            }

            if (reward.PremiumCurrencyMin > 0)
            {
                double totalCurrency = reward.PremiumCurrencyMin;
                if (reward.PremiumCurrencyMin < reward.PremiumCurrencyMax)
                    totalCurrency = UnityEngine.Random.Range((float)reward.PremiumCurrencyMin, (float)reward.PremiumCurrencyMax);

				Profile.Instance.GetWallet(Currency.PremiumCurrency).Add(totalCurrency, EconomyTracking.Context.Missions);
            }

            if (reward.PrestigeCurrencyMin > 0)
            {
                double totalCurrency = reward.PrestigeCurrencyMin;
                if (reward.PrestigeCurrencyMin < reward.PrestigeCurrencyMax)
                    totalCurrency = UnityEngine.Random.Range((float)reward.PrestigeCurrencyMin, (float)reward.PrestigeCurrencyMax);
				
				Profile.Instance.GetWallet(Currency.PrestigeCurrency).Add(totalCurrency, EconomyTracking.Context.Missions);
            }
        }

        // The claim may leave no rewards pending, so the badge is refreshed; the save is queued
        // here because Mission.CollectReward does not queue one.
        RefreshMissionCTA();
        Profile.Instance.QueueSave(mission);
        return true;
    }

    void Update()
    {
        for (int i = 0; i < m_updatableMissions.Count; ++i)
            m_updatableMissions[i].Update();
    }
}
