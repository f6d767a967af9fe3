/*
 * Shows the player's rank in the current PvP leaderboard event, switching between a ranked view
 * with the rank number and tier range and an unranked prompt. Awake subscribes to the leaderboard
 * manager's score-change event and draws once. Each score change redraws the view, and OnDestroy
 * removes the handler.
 */
using UnityEngine;
using UnityEngine.Events;
using MelriLor.UI;
using UnityEngine.UI;
using MelriLor.Localisation;

public class PVPPlayerRankPopulator : MonoBehaviour
{
    [SerializeField] GameObject m_contentContainer;
    [SerializeField] GameObject m_rankedContainer;
    [SerializeField] GameObject m_unrankedContainer;
    [SerializeField] Text m_rankNumberText;
    [SerializeField] Text m_rankNameAndRangeText;
    const string m_unrankedKey = "PVP_HUB_ATTACK_TO_COMPETE";
    LeaderboardEventManager m_leaderboard;

    private void Awake()
    {
        m_leaderboard = ManagerCollection.Get<LeaderboardEventManager>();

        m_leaderboard.OnUserScoreChanged += UserScoreChanged;
        Populate();
    }

    private void OnDestroy()
    {
        m_leaderboard.OnUserScoreChanged -= UserScoreChanged;
    }

    /// <summary>
    /// Both arguments are ignored; the view is rebuilt from the manager's current UserScore.
    /// </summary>
    public void UserScoreChanged(int rank, int tier)
    {
        Populate();
    }

    public void Populate()
    {
        m_contentContainer.Show();

        var userLeaderboardEntry = m_leaderboard.UserScore;

        // The unranked view is used when there is no running event, no entry, a non-positive event
        // ID, a negative rank, or an entry from a different event than the current one.
        if (m_leaderboard.CurrentEvent == null || userLeaderboardEntry == null || userLeaderboardEntry.EventID <= 0 || userLeaderboardEntry.rank < 0 || m_leaderboard.CurrentEvent.ID != userLeaderboardEntry.EventID )
        {
            m_rankedContainer.Hide();
            m_unrankedContainer.Show();
            m_rankNameAndRangeText.SetLocalisedText(m_unrankedKey);
        }
        else
        {
            m_rankedContainer.Show();
            m_unrankedContainer.Hide();

            var tier = LeaderboardEventManagerUtilities.GetTierFromLeaderboardEntry(userLeaderboardEntry);
            m_rankNumberText.SetText("#" + userLeaderboardEntry.rank.ToStringStandard());

            // With no tier found, the name-and-range text keeps whatever it showed before.
            if (tier != null)
            {
                var tiername = Localisation.Instance.Translate(LocalisationStrings.GetTournamentTierName(tier.ID));
                m_rankNameAndRangeText.SetText(string.Format("{0} #{1} - #{2}", tiername, tier.MinRank.ToStringStandard(), tier.MaxRank.ToStringStandard()));
            }
        }

    }
}
