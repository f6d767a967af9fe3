/*
 * Pay-grade tab of the PVP hub that lists the prize tiers of the current leaderboard event, marks
 * the local player's tier, shows their rank and drives a badge. Initialise fetches the event
 * manager and subscribes the badge to event changes until OnDestroy removes it. RefreshTabContent
 * clears the badge, rebuilds the tier list through Populate, then re-reads the badge state.
 * Populate reuses row objects cloned from a template, adding or destroying rows to match the tier
 * count, then starts a short coroutine that scrolls to the player's tier.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using System.Collections;
using MelriLor.PCubed.Services;
using MelriLor.Core;
using MelriLor.PCubed;

public class PVPHubPayGradesTab : PVPTabContent
{
    [SerializeField]
    private Text m_prizeTierRankText;
    [SerializeField]
    private SproingyScrollRect m_prizeTierScrollView;
    [SerializeField]
    private Transform m_prizeTierContainer;
    [SerializeField]
    private PrizeTierPopulator m_prizeTierTemplate;
    [SerializeField]
    public GameObject m_badge;

    private LeaderboardEventManager m_leaderboardEventManager;
    private List<PrizeTierPopulator> m_prizeTierPopulators = new List<PrizeTierPopulator>();

    public PVPHubPayGradesTab() : base()
    { }

    public override void Initialise()
    {
        m_leaderboardEventManager = ManagerCollection.Get<LeaderboardEventManager>();
        m_leaderboardEventManager.CurrentEventChanged += UpdateBadge;
        // Called once right away so the badge is correct before any event change fires.
        UpdateBadge();
    }

    public override void OnDestroy()
    {
        base.OnDestroy();
        // Make sure we don't try to tell objects when they're not around
        m_leaderboardEventManager.CurrentEventChanged -= UpdateBadge;
    }

    public override void RefreshTabContent()
    {
        // ClearBadge runs before UpdateBadge, so the visibility read from HasPayGradesBadge
        // reflects the cleared state.
        m_leaderboardEventManager.ClearBadge();
        Populate();
        UpdateBadge();
    }

    public override void Populate()
    {
        LeaderboardEntry localUser = m_leaderboardEventManager.UserScore;
        // A rank of zero or below means the player has no standing in the event; it hides the tier
        // highlight and switches the rank text.
        bool userHasEvent = localUser.rank > 0;

        // Populate pay grade list
        TopEmployeeEvent employeeEvent = m_leaderboardEventManager.CurrentEvent;
        if (employeeEvent != null)
        {
            List<TopEmployeeTier> tiers = null;
            // Only the first partition's tiers are shown; with no partitions tiers stays null and
            // the list and scroll are left as they were.
            if (employeeEvent.Partitions.Count > 0)
            {
                TopEmployeePartition partition = employeeEvent.Partitions[0];
                tiers = partition.Tiers;
            }

            if (tiers != null)
            {
                int localPlayerTierID = LeaderboardEventManagerUtilities.GetLocalPlayerCurrentTierID();

                int numTiers = tiers.Count;
                // Add prize tiers
                for (int i = m_prizeTierPopulators.Count; i < numTiers; i++)
                {
                    // Rows persist between refreshes, so a clone is made only for tiers beyond the
                    // rows that already exist; SetParent with false keeps the clone's local layout
                    // values.
                    PrizeTierPopulator prizeTierPopulator = GameObject.Instantiate(m_prizeTierTemplate) as PrizeTierPopulator;
                    prizeTierPopulator.gameObject.SetActive(true);
                    prizeTierPopulator.transform.SetParent(m_prizeTierContainer, false);
                    m_prizeTierPopulators.Add(prizeTierPopulator);
                }

                // Clones copy the template's active state, so each clone is activated explicitly,
                // while the template stays hidden in the hierarchy.
                m_prizeTierTemplate.gameObject.SetActive(false);

                // Remove surplus populators
                for (int i = m_prizeTierPopulators.Count - 1; i >= numTiers; --i)
                {
                    // Walks backwards so RemoveAt never shifts an index still to be visited; for
                    // example, 7 rows and 5 tiers destroys index 6, then index 5.
                    GameObject.Destroy(m_prizeTierPopulators[i].gameObject);
                    m_prizeTierPopulators.RemoveAt(i);
                }

                List<LimitedTimeOfferFactory.LeaderboardReward> rewards = m_leaderboardEventManager.GetCurrentLeaderboardEventRewards();
                for (int i = 0; i < numTiers; ++i)
                {
                    TopEmployeeTier tier = tiers[i];
                    m_prizeTierPopulators[i].Populate(tier, rewards);
                    // Highlights a row only when the player has a rank and the tier ID matches
                    // their current tier.
                    m_prizeTierPopulators[i].SetCurrentTier(userHasEvent && tier.ID == localPlayerTierID);
                }

                // Autoscroll to inital position based on current tier
                float maxScroll = localPlayerTierID - 1f;
                // Example: tier ID 3 of 10 tiers gives maxScroll 2 and position 1 - 0.2 = 0.8;
                // since 1 is the top of a vertical scroll, tier 1 sits at the top. Clamp01 bounds
                // out-of-range IDs, so ID 0 gives 1.1, clamped to 1.
                float normalisedPos = 1f - maxScroll / (float)numTiers;
                StartCoroutine(AutoScroll(Mathf.Clamp01(normalisedPos)));
            }
        }

        if (userHasEvent)
        {
            m_prizeTierRankText.SetLocalisedText("PVP_TIER_RANK", localUser.rank.ToString());
        }
        else
        {
            m_prizeTierRankText.SetLocalisedText("PVP_HUB_NORANK");
        }
    }

    private IEnumerator AutoScroll(float normalisedPosition)
    {
        // Waits one frame before reading the start position, so the scroll view reflects the rows
        // added this frame.
        yield return null;

        // Interpolate to the new postion to ensure we're actually on the right tier
        float interpTime = 0.1f;
        float timeElapsed = 0f;
        float startPosition = m_prizeTierScrollView.verticalNormalizedPosition;

        while (timeElapsed < interpTime)
        {
            // Unscaled time keeps the scroll moving even when Time.timeScale is zero.
            timeElapsed += Time.unscaledDeltaTime;
            float t = timeElapsed / interpTime;
            // Mathf.SmoothStep clamps t to 0–1, so an overshoot on the last frame cannot pass the
            // target.
            m_prizeTierScrollView.verticalNormalizedPosition = Mathf.SmoothStep(startPosition, normalisedPosition, t);
            yield return null;
        }

        // Sets the exact target after the loop, in case the last interpolated frame stopped just
        // short.
        m_prizeTierScrollView.verticalNormalizedPosition = normalisedPosition;
    }

    private void UpdateBadge()
    {
        UIExtensions.SetVisible(m_badge, m_leaderboardEventManager.HasPayGradesBadge);
    }
}
