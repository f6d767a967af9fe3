/*
 * Tracks one mission's progress as a single running total against the definition's Values
 * thresholds, and works out the stage index from that total instead of storing it. Progress
 * arrives through Upgrade or UpgradeTo. Each call recomputes the stage, raises
 * OnMissionStageChanged only when the stage moves, raises OnMissionUpgraded every time and queues
 * a profile save. Rewards are claimed one per reached stage and counted by m_collectedRewardCount.
 * LoadProfile restores the total and the count and then rebuilds the stage, so it must run before
 * the stage-based members mean anything.
 */
using UnityEngine;
using System;

public class Mission : IProfileDelegate
{
    /// <summary>
    /// Starts with an empty handler, as OnMissionUpgraded does, so Upgrade can invoke both without
    /// a null check as long as neither is set to null.
    /// </summary>
    public Action<Mission> OnMissionStageChanged = (Mission A_0) =>
    {
    };
    public Action OnMissionUpgraded = delegate {};
    protected double m_currentTotalProgress = 0;
    private MissionDefinition m_definition;
    private string m_profileKey = string.Empty;
    private int m_currentStageIndex;
    private int m_collectedRewardCount;
    private int m_totalStages;
    public Mission(MissionDefinition definition)
    {
        this.m_definition = definition;
        this.m_profileKey = string.Format("MISSION-{0}", definition.ID);
        this.m_totalStages = m_definition.Values.Count;
    }

    public double TotalThresholdForIndex(int targetIndex)
    {
        return m_definition.Values[targetIndex];
    }

    public double NextThreshold()
    {
        if (IsCompleted)
        {
            return m_definition.Values[m_definition.Values.Count - 1];
        }
        return m_definition.Values[CurrentStageIndex];
    }

    public virtual double CurrentStageProgress()
    {
        if (IsCompleted)
        {
            return NextThreshold();
        }

        if (CurrentStageIndex > 0)
        {
            double totalThreshold = TotalThresholdForIndex(CurrentStageIndex);
            // Comes out as the total itself: with threshold 50 and total 30, 50 - (50 - 30) = 30.
            return totalThreshold - (totalThreshold - m_currentTotalProgress);
        }
        return m_currentTotalProgress;
    }

    public int CollectedRewardCount()
    {
        return m_collectedRewardCount;
    }

    public int CurrentStageIndex
    {
        get { return m_currentStageIndex; }
    }

    public int TotalStages
    {
        get { return m_totalStages; }
    }

    public string CurrentRewardId
    {
        get { return Definition.Rewards[CurrentRewardIndex]; }
    }

    public int CurrentRewardIndex
    {
        // Clamped to the last reward, so with three rewards and five collected the index stays at
        // 2.
        get { return Mathf.Min(m_collectedRewardCount, Definition.Rewards.Count - 1); }
    }

    /// <summary>
    /// Custom definition of the mission, stages etc
    /// </summary>
    public MissionDefinition Definition
    {
        get { return this.m_definition; }
    }
    
    /// <summary>
    /// True if there are more rewards to claim
    /// </summary>
    public bool CanClaimReward
    {
        // Each reached stage earns one reward: at stage 2 with one reward collected, one claim
        // remains.
        get { return this.m_collectedRewardCount < this.m_currentStageIndex; }
    }

    /// <summary>
    /// True if all stages are complete
    /// </summary>
    public bool IsCompleted
    {
        get { return this.m_currentStageIndex >= this.TotalStages; }
    }

    public bool HasNextStage
    {
        get { return CurrentStageIndex < (TotalStages - 1); }
    }

    #region save & load

    public void LoadProfile()
    {
        MelriLor.Core.Storage.DictionaryValue missionDictionary;
        // No saved entry means a fresh mission, so progress and the collected count go back to
        // zero.
        if (!MelriLor.Core.Storage.KeyValueStorage.TryGetKeyValue(m_profileKey, out missionDictionary))
        {
            Reset();
        }
        else
        {
            m_collectedRewardCount = missionDictionary.Get<int>("LastCollectedReward", 0);
            m_currentTotalProgress = missionDictionary.Get<double>("CurrentProgress", 0.0d);
        }
        // The stage index is never saved, so it is rebuilt from the total in both branches.
        CalculateCurrentIndex();
    }

    /// <summary>
    /// Work out what the current stage index is, from the currentTotalProgress
    /// </summary>
    void CalculateCurrentIndex()
    {
        // Counts thresholds from the start until the first one the total has not reached. With
        // Values 10, 50, 100 and a total of 60, the loop passes 10 and 50 and stops at 100, giving
        // stage 2. A total of 100 gives 3, which equals TotalStages and makes IsCompleted true.
        int calculatedStageIndex = 0;
        for (int index = 0; index < m_definition.Values.Count; ++index)
        {
            if (m_currentTotalProgress < m_definition.Values[index])
                break;

            calculatedStageIndex = index + 1;
        }

        m_currentStageIndex = calculatedStageIndex;
    }

    public void PostLoadProfile()
    {
    }

    public string Id
    {
        get { return m_definition.ID; }
    }

    public void SaveProfile()
    {
        MelriLor.Core.Storage.DictionaryValue missionDictionary = MelriLor.Core.Storage.KeyValueStorage.GrabDictionary(m_profileKey);
        missionDictionary.BulkClear();
        missionDictionary.BulkSet("LastCollectedReward", m_collectedRewardCount);
        missionDictionary.BulkSet("CurrentProgress", m_currentTotalProgress);
        missionDictionary.FinishBulk();
    }

    #endregion

    #region processing

    public bool Upgrade(double upgradeTimes)
    {
        // Completed missions refuse more progress, and zero or negative amounts are rejected, so
        // the total never goes down here.
        if (upgradeTimes <= 0 || IsCompleted)
            return false;

        int cachedStageIndex = m_currentStageIndex;

        m_currentTotalProgress += upgradeTimes;
        CalculateCurrentIndex();

        // One call can cross several thresholds, but tracking and the stage-change event fire
        // once, with the final index.
        if (m_currentStageIndex != cachedStageIndex)
        {
			Tracking.TrackProgress(Tracking.ProgressionType.Missions, Definition.ID, m_currentStageIndex);
            OnMissionStageChanged(this);
        }
        OnMissionUpgraded();
        Profile.Instance.QueueSave(this);
        return true;
    }

    public bool UpgradeTo(double newValue)
    {
        //can only upgrade upwards
        if (newValue <= m_currentTotalProgress)
            return false;

        // Turns an absolute target into a delta: a total of 30 and a target of 45 become
        // Upgrade(15).
        return Upgrade(newValue - m_currentTotalProgress);
    }


    public void Reset()
    {
        m_currentTotalProgress = 0;
        m_collectedRewardCount = 0;
    }

    public bool CollectReward()
    {
        if (!CanClaimReward)
            return false;

        ++m_collectedRewardCount;
        return true;
    }

    /// <summary>
    /// The debug setters write the total directly and save at once, without raising either event.
    /// Here, with Values 10, 50, 100 at stage 2, the total becomes 49, which puts the mission back
    /// at stage 1.
    /// </summary>
    public void DBG_SetAlmostCompleteStage()
    {
        m_currentTotalProgress = TotalThresholdForIndex(CurrentStageIndex - 1) - 1;
        CalculateCurrentIndex();
        SaveProfile();
    }

    public void DBG_SetAlmostComplete()
    {
        m_currentTotalProgress = TotalThresholdForIndex(TotalStages - 1) - 1;
        CalculateCurrentIndex();
        SaveProfile();
    }

    public void DBG_SetComplete()
    {
        m_currentTotalProgress = TotalThresholdForIndex(TotalStages - 1);
        CalculateCurrentIndex();
        SaveProfile();
    }

    public void DBG_AdjustCurrentIndex(bool increase)
    {
        //rollover on mission completion
        double newTotal;
        if (increase)
        {
            if (IsCompleted)
                newTotal = 0;  //go back to the start
            else
                newTotal = TotalThresholdForIndex(CurrentStageIndex + 1);
        }
        else
        {
            if (CurrentStageIndex == 0)
                newTotal = TotalThresholdForIndex(TotalStages - 1); //go to the end
            else
                newTotal = TotalThresholdForIndex(CurrentStageIndex - 1);
        }

        m_currentTotalProgress = newTotal;
        CalculateCurrentIndex();
        SaveProfile();
    }

    public void DBG_AdjustProgress(bool increase)
    {
        if (increase)
            ++m_currentTotalProgress;
        else
            --m_currentTotalProgress;

        // Stepping to zero or below wraps to the last threshold, which marks the mission
        // completed.
        if (m_currentTotalProgress <= 0)
            m_currentTotalProgress = TotalThresholdForIndex(TotalStages - 1);

        CalculateCurrentIndex();
        SaveProfile();
    }

    public void DBG_AdjustRewardIndex(bool increase)
    {
        int cachedIndex = m_collectedRewardCount;
        // The collected count cycles through 0 to TotalStages: with three stages, 3 increased
        // becomes 0 and 0 decreased becomes 3.
        int rewardCount = TotalStages + 1;

        if (increase)
            m_collectedRewardCount = (cachedIndex + 1 + rewardCount) % rewardCount;
        else
            m_collectedRewardCount = (cachedIndex - 1 + rewardCount) % rewardCount;

        SaveProfile();
    }

    #endregion
}
