using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Queues completed AI raid results and shows one summary popup after another, granting chests as
/// it goes.
/// </summary>
public class RaidRewardManager : MonoBehaviour
{
    /// <summary>
    /// we don't want to deal with casting every time so we store it
    /// as a raid manager.
    /// </summary>
    RaidManager m_raidManager;

    /// <summary>
    /// some state to help us manage a complex corouting transition sequence
    /// </summary>
    public bool InRewardSequence { get
        {
            return m_aiRaidResults.Count > 0 || m_summaryRoutine != null;
        }
    }
    /// <summary>
    /// A cache for the AI raid result while we're running the flow to make evaluation easier
    /// </summary>
    List<RaidSummaryScreen.Result> m_aiRaidResults;

    /// <summary>
    /// Store the summary routine so we can disable it for safety in case 2 things close at the same time
    /// </summary>
    Coroutine m_summaryRoutine;

    
    public void Initialise(RaidManager raidManager)
    {
        m_raidManager = raidManager;
        m_aiRaidResults = new List<RaidSummaryScreen.Result>(1);
    }
    
    /// <summary>
    /// Function to set our result before the environment is cleared
    /// </summary>
    public void AddCompletedAudit(Audit raid)
    {
        // Results from PvP raids are logged and dropped instead of being queued.
        bool isAI = raid.IsPvP() == false;

        if (isAI)
        {
           var result = RaidSummaryScreen.GetResult(raid);

            // do this to loop the chests correctly; allowing it to awknowledge which ones its seen
            result._Chest = raid.TakeCurrentChest();

            // Results added while a flow is running are still picked up, because the loop rereads
            // Count on each pass.
            m_aiRaidResults.Add(result);
        }
        else
        {
            DKCLog.Error("Tried to use the AI raid reward flow for a PVP raid!");
        }
    }
    /// <summary>
    /// turn on the popups, and when we hit the end, then do the things to end the rewards flow
    /// </summary>
    public void StartRewardsFlow()
    {
        // Only one flow runs at a time. Later calls do nothing while one is running or when
        // nothing is queued.
        if (m_aiRaidResults.Count > 0 && m_summaryRoutine == null)
        { 
            m_summaryRoutine = StartCoroutine(SummaryCoroutine(m_aiRaidResults, PopupType.RaidSummary, EconomyTracking.Context.AI_Defence));
        }
    }
    IEnumerator SummaryCoroutine(List<RaidSummaryScreen.Result> results, PopupType popupType, EconomyTracking.Context context)
    {
        for (int resultToDisplayIndex = 0; resultToDisplayIndex < results.Count; ++resultToDisplayIndex)
        {
            RaidSummaryScreen.Result result = results[resultToDisplayIndex];
            Chest chest = result.Chest;
                        
            var sceneManager = ManagerCollection.Get<SceneTransitionManager>();
            yield return StartCoroutine(sceneManager.LoadPopupAysnc(popupType));

            var popup = sceneManager.GetCurrentPopup<RaidSummaryScreen>();
            // If the popup is missing, that result is skipped without any reward and without
            // counting as a loss.
            if (popup != null)
            {
                popup.Populate(result, chest);
                yield return popup.WaitForClose();

                bool playerSuccess = result.PlayerSucceeded();
                
                // A success without a chest counts as a PvE loss for the mission tracker, the same
                // as a failure.
                if (playerSuccess && chest != null)
                {
                    yield return ManagerCollection.Get<ChestRewardManager>().ObtainChestRoutine(chest, context);
                }
                else
                {
                    ManagerCollection.Get<MissionManager>().Tracker.PlayerLostPVE();
                }
            }
        }

        // The end is reported before the queue is cleared, so InRewardSequence is still true while
        // EndRewardsFlow runs.
        m_raidManager.EndRewardsFlow();

        // clear the cache for the next one
        results.Clear();
        m_summaryRoutine = null;
    }
}
