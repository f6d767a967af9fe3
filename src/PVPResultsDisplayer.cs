/*
 * Shows the results flow for each pending leaderboard event while the player stays on the PVP hub.
 * For each ready, undisplayed result it shows the tournament results popup with faction data, then
 * claims the reward and waits out any chest-open screen, dimming the hub during both steps. A flag
 * stops a second run from starting while one is in progress. Initialise must be called first to
 * supply the hub and managers.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Collections;

/// <summary>
/// Displays the pending event result popups on the PVP hub.
/// </summary>

public class PVPResultsDisplayer : MonoBehaviour
{
    private LeaderboardEventManager m_eventManager;
    private bool m_isDisplayingEventResults;
    private SceneTransitionManager m_sceneManager;
    private PVPHubPopupNew m_pvpHub;

    public void Initialise(PVPHubPopupNew hub)
    {
        m_pvpHub = hub;

        m_eventManager = ManagerCollection.Get<LeaderboardEventManager>();
        m_sceneManager = ManagerCollection.Get<SceneTransitionManager>();
    }

    public bool HasResultsToDisplay()
    {
        return m_eventManager.HasUndisplayedEventResults;
    }

    public void DisplayEventResults()
    {
        // Prevents overlapping runs, which could show the same result twice.
        if (!m_isDisplayingEventResults && HasResultsToDisplay())
        {
            StartCoroutine(DisplayEventResultsCoroutine());
        }
    }

    private IEnumerator DisplayEventResultsCoroutine()
    {
        DKCLog.Debug("PvPHubPopup: DisplayEventResultsCoroutine");
        
        m_isDisplayingEventResults = true;

        // Works on a copy so changes to the manager's pending list during the waits below do not
        // affect this loop.
        List<TopEmployeeResult> pendingResults = new List<TopEmployeeResult>(m_eventManager.PendingEventResults);

        for (int resultIndex = 0; resultIndex < pendingResults.Count; resultIndex++)
        {
            // If we are not on the current popup, we are no longer meaningfully on the hub and should not continue to show results popups
            if (m_sceneManager.CurrentSectionType != PopupType.PvPHub)
            {
                // Leaving the hub ends the run; any remaining results stay pending for a later
                // call.
                break;
            }

            // Make sure we are not transitioning away from the hub popup
            if (m_sceneManager.CurrentPopup != null)
            {
                // Waits until no other popup is open, so results never stack on top of one.
                yield return new WaitUntil(() => m_sceneManager.CurrentPopup == null);
            }

            TopEmployeeResult result = pendingResults[resultIndex];

            // Skips null results, results that are not ready and results already displayed.
            if (result == null || !result.IsReady || result.Displayed) continue;

            yield return StartCoroutine(ShowResultsPopup(result));
            // The chest step starts only after the results popup has closed.
            yield return StartCoroutine(ShowChestPopup(result));

            if(result.Event != null)
                DKCLog.Info("Finished results flow for event {0}",result.Event.PCubedName);
        }

        m_isDisplayingEventResults = false;
        DKCLog.Debug("PvPHubPopup: Finished DisplayEventResultsCoroutine");
    }

    private IEnumerator ShowResultsPopup(TopEmployeeResult result)
    {
        if (result.Event != null)
        {
            DKCLog.Info("Displaying tournament results for event {0}", result.Event.PCubedName);
        }
        else
        {
            DKCLog.Error("Displaying tournament results for event, but event data is missing from result!");
        }

        // Dims the hub for this step; the matching undim comes after the popup closes.
        m_pvpHub.Darkenate(true, PVPHubPopupNew.DarkenatorState.TournamentResults);

        yield return StartCoroutine(m_sceneManager.LoadPopupAysnc(PopupType.PvPTournamentResults));

        TopEmployeeEventResultPopup resultPopup = m_sceneManager.GetCurrentPopup<TopEmployeeEventResultPopup>();

        SchoolRankManager.FactionEventResult fer = new SchoolRankManager.FactionEventResult();
        // The coroutine fills fer in place, so the popup gets the faction result after it
        // completes.
        yield return StartCoroutine(ManagerCollection.Get<SchoolRankManager>().IEGetFactionEventResult(fer));

        if (resultPopup != null)
        {
            resultPopup.PopulateSchoolRank(result, fer);
            yield return resultPopup.WaitForClose();
        }

        m_pvpHub.Darkenate(false, PVPHubPopupNew.DarkenatorState.TournamentResults);
    }

    private IEnumerator ShowChestPopup(TopEmployeeResult result)
    {
        if (result.Event != null)
        {
            DKCLog.Info("Claiming results for event {0}", result.Event.PCubedName);
        }
        else
        {
            DKCLog.Error("Claiming results for event, but event data is missing from result!");
        }


        m_pvpHub.Darkenate(true, PVPHubPopupNew.DarkenatorState.TournamentResultsReward);
        // The claim may start loading the chest-open screen, which the loop below watches for.
        m_eventManager.ClaimLeaderboardReward(result);
        if (result.Event != null)
        {
            DKCLog.Info("Waiting for chest open screen after event results for event {0}", result.Event.PCubedName);
        }

        // We may return immediately after making the claim, so we need to check whether the chest open screen in being loaded or is already loaded
        float elapsed = 0f;
        // Polls for up to one second, using scaled frame time, for a load to start or for the
        // chest screen to be already present.
        while (!m_sceneManager.IsLoadInProgress && m_sceneManager.GetCurrentPopup<ChestOpenScreen>() == null)
        {
            elapsed += Time.deltaTime;

            // If we don't see a load within one second, we won't see one at all
            if (elapsed > 1f)
            {
                break;
            }

            yield return null;
        }

        // If a load did start, waits for it to finish before looking for the chest screen.
        yield return new WaitUntil(() => !m_sceneManager.IsLoadInProgress);

        m_pvpHub.Darkenate(false, PVPHubPopupNew.DarkenatorState.TournamentResultsReward);

        ChestOpenScreen chestOpenPopup = m_sceneManager.GetCurrentPopup<ChestOpenScreen>();
        if (chestOpenPopup != null)
        {
            // Waits until the player closes the chest screen before the next result.
            yield return chestOpenPopup.WaitForClose();
        }
    }
}
