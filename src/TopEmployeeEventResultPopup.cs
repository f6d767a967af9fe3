/*
 * Shows end-of-event results in two stages. An optional school ranking page shows faction
 * percentages and a faction reward chest. It is followed by the player's results page with the top
 * three and their own entry, then a payday page naming the reward chest and tier.
 * PopulateSchoolRank stores the result and the winning faction for Populate, which is reached from
 * the school page's continue or claim handlers. m_chest is shared: each stage resolves it from a
 * reward code, and ContinueClicked reads whichever value was set last. Closing is animated and
 * finishes in OnAnimationComplete only after ClaimClicked.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Serialization;
using MelriLor.Localisation;

public class TopEmployeeEventResultPopup : Popup
{
    /// <summary>
    /// Slots for the results page: the top three entries and the player's own entry.
    /// </summary>
    [Serializable]
    public struct ResultsPageFields
    {
        [SerializeField] public LeaderboardEntryPopulator m_topEntry1;
        [SerializeField] public LeaderboardEntryPopulator m_topEntry2;
        [SerializeField] public LeaderboardEntryPopulator m_topEntry3;
        [SerializeField] public LeaderboardEntryPopulator m_localEntry;
    }

    /// <summary>
    /// Slots for the payday page that follows ContinueClicked.
    /// </summary>
    [Serializable]
    public struct PaydayPageFields
    {
        [SerializeField] public LeaderboardEntryPopulator m_localEntry;
        [SerializeField] public Image m_chestIcon;
        [SerializeField] public LocaliseText m_chestNameText;
        /// <summary>
        /// Values serialized under the name m_tierDescriptionText still load into this field.
        /// </summary>
        [SerializeField, FormerlySerializedAs("m_tierDescriptionText")] public LocaliseText m_tierText;
    }

    /// <summary>
    /// Maps a faction to its icon and localisation key; PopulateSchoolRank looks rows up by
    /// faction.
    /// </summary>
    [Serializable]
    public class FactionElement
    {
        public Faction faction;
        public Sprite element;
        public string factionLocCode;
    }

    [SerializeField] List<FactionElement> factions = new List<FactionElement>();
    /// <summary>
    /// One row per displayed rank; row i shows the faction with the i-th highest score.
    /// </summary>
    [SerializeField] List<SchoolRankingEntryPopulator> schoolRank = new List<SchoolRankingEntryPopulator>();

    [SerializeField] string m_continueTrigger;

    [SerializeField] LocaliseText m_eventNameText;
    [SerializeField] Animator m_schoolRankAnimator;

    [SerializeField] ResultsPageFields m_resultsPageFields;
    [SerializeField] PaydayPageFields m_paydayPageFields;

    [SerializeField] GameObject schoolRankDarkenator;
    [SerializeField] Image schoolRankRewardChestIcon;
    [SerializeField] LocaliseText schoolRankRewardChestText;

    [SerializeField] GameObject m_buttonContinue;
    [SerializeField] GameObject m_buttonClaim;
    [SerializeField] GameObject m_buttonContinueSchool;
    [SerializeField] GameObject m_buttonClaimSchool;

    [SerializeField] SFXAudioKey[] rankingSFXs;

    TopEmployeeResult m_result;
    /// <summary>
    /// Faction event result whose isClaimed flag and reward code drive the school ranking continue
    /// and claim steps.
    /// </summary>
    SchoolRankManager.FactionEventResult m_fer;
    /// <summary>
    /// Chest type resolved by whichever of Populate or ContinueClickedFromSchoolRank ran last;
    /// ContinueClicked uses it for the chest name.
    /// </summary>
    ChestType m_chest;
    /// <summary>
    /// Chest made in ContinueClickedFromSchoolRank and given to the player in
    /// IESchoolRankChestOpen.
    /// </summary>
    Chest schoolRankChest;

    /// <summary>
    /// Set only by PopulateSchoolRank; before that it holds the enum's default value, which
    /// Populate then compares against.
    /// </summary>
    Faction winningFaction;

    [SerializeField] string tutorialCodeCbId = "Tournament_Placer";

    /// <summary>
    /// Only caches the canvas found among the children.
    /// </summary>
    protected override void Awake()
    {
        m_canvas = GetComponentInChildren<Canvas>();
    }

    public void PopulateSchoolRank(TopEmployeeResult result, SchoolRankManager.FactionEventResult fer)
    {
        m_popAnimator.gameObject.SetActive(false);
        m_schoolRankAnimator.gameObject.SetActive(true);
        ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.RaidTournamentResults);

        schoolRankDarkenator.SetActive(true);
        m_schoolRankAnimator.SetTrigger(m_openTrigger);

        var schoolRankManager = ManagerCollection.Get<SchoolRankManager>();
        var factionsCopy = schoolRankManager.GetFactionCopies();
        // Sorts the copies by score, highest first, so index 0 is the winning faction.
        factionsCopy.Sort((SchoolRankManager.SchoolRankItems a, SchoolRankManager.SchoolRankItems b) => b.score.CompareTo(a.score));
        var totalScores = ManagerCollection.Get<SchoolRankManager>().TotalFactionScores;

        var total = 0f;

        // Sums the rounded percentages of all factions to detect rounding loss.
        foreach(var faction in factionsCopy)
        {
            total += ComputedPercentage(faction.score, totalScores);
        }

        // Needs at least as many faction copies as rows, and a FactionElement for each shown
        // faction; otherwise the indexing or the factionElem access throws.
        for (int i = 0; i < schoolRank.Count; i++)
        {
            // When every faction scores zero, each row gets -1 and shows a blank percentage.
            var factionElem = factions.Find(obj => obj.faction == factionsCopy[i].faction);

            // Force display index 0 faction is uppercat
            var score = schoolRankManager.IsAllZero() ? -1 : factionsCopy[i].score;
            // When rounding leaves the sum below 100, the top row gets one extra point: for
            // example, three equal scores show 34, 33 and 33. The bump is always 1, however large
            // the shortfall.
            if (total < 100)
            {
                if (i == 0)
                {
                    schoolRank[i].Initialize(score, schoolRankManager.TotalFactionScores, factionElem.element, factionElem.factionLocCode, true);
                }
                else
                {
                    schoolRank[i].Initialize(score, schoolRankManager.TotalFactionScores, factionElem.element, factionElem.factionLocCode);
                }
            }
            else
            {
                schoolRank[i].Initialize(score, schoolRankManager.TotalFactionScores, factionElem.element, factionElem.factionLocCode);
            }
        }

        // For tied top scores, the winner depends on the sort, which does not keep the original
        // order.
        winningFaction = factionsCopy[0].faction;

        m_result = result;
        m_fer = fer;
    }

    public float ComputedPercentage(int score, int totalScore)
    {
        var percentage = (float)System.Math.Round((double)score / (double)totalScore, 2) * 100;

        return percentage;
    }

    /// <summary>
    /// Switches to the results page; with no result or no user score, it logs and closes instead.
    /// Each call where the player's faction equals winningFaction reports a faction win to the
    /// mission tracker.
    /// </summary>
    public void Populate(TopEmployeeResult result)
    {
        m_popAnimator.gameObject.SetActive(true);
        m_schoolRankAnimator.gameObject.SetActive(false);

        var myFaction = ManagerCollection.Get<FactionsManager>().GetFaction();

        if (myFaction == winningFaction)
        {
            ManagerCollection.Get<MissionManager>().Tracker.FactionWins();
        }

        ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.RaidTournamentResults);

        schoolRankDarkenator.SetActive(false);
        m_popAnimator.SetTrigger(m_openTrigger);

        if(result != null && result.UserScore != null)
        {
            // Marks the result as seen before filling the page.
            result.Displayed = true;

            m_result = result;

            if ( m_eventNameText != null )
                m_eventNameText.SetKey(m_result.Event.LeaderboardName);

            m_resultsPageFields.m_localEntry.Show();
            m_resultsPageFields.m_localEntry.Populate(m_result.UserScore);

            // A null reward, or a null chest from MakeChest, leaves m_chest as ChestType.None for
            // the icon.
            string reward = string.Empty;
            if (m_result.Reward != null)
            {
                reward = m_result.Reward.ChestReward;
            }

            var rewardChest = ManagerCollection.Get<ChestManager>().MakeChest(reward);
            // Resolve Chest icon
            if (rewardChest != null)
            {
                m_chest = rewardChest.Definition.Type;
            }
            else
            {
                m_chest = ChestType.None;
            }
            m_paydayPageFields.m_chestIcon.sprite = ManagerCollection.Get<ChestManager>().Visuals.GetClosedSpriteForChestType(m_chest);

            PopulateTopThree(m_result.TopScores, m_resultsPageFields.m_topEntry1, m_resultsPageFields.m_topEntry2, m_resultsPageFields.m_topEntry3);
        }
        else
        {
            DKCLog.Error("No results are ready! Why did this popup get shown?");
            Close();
        }
    }

    /// <summary>
    /// Shows one slot per available entry and hides the rest: for example, two entries fill entry1
    /// and entry2 and hide entry3, and an empty list hides all three.
    /// </summary>
    public void PopulateTopThree(List<LeaderboardEntry> leaderboard, LeaderboardEntryPopulator entry1, LeaderboardEntryPopulator entry2, LeaderboardEntryPopulator entry3)
    {
        if (leaderboard.Count > 0)
        {
            entry1.gameObject.Show();
            entry1.Populate(leaderboard[0]);
        }
        else
        {
            entry1.gameObject.Hide();
        }

        if (leaderboard.Count > 1)
        {
            entry2.gameObject.Show();
            entry2.Populate(leaderboard[1]);
        }
        else
        {
            entry2.gameObject.Hide();
        }

        if (leaderboard.Count > 2)
        {
            entry3.gameObject.Show();
            entry3.Populate(leaderboard[2]);
        }
        else
        {
            entry3.gameObject.Hide();
        }
    }

    /// <summary>
    /// Moves to the payday page and fills the player's entry. The chest name from m_chest is passed
    /// as a parameter of the localised text, and the tier name comes from the user score's tier.
    /// </summary>
    public void ContinueClicked()
    {
        m_popAnimator.SetTrigger(m_continueTrigger);
        m_paydayPageFields.m_localEntry.Populate(m_result.UserScore);
        // Resolve Chest name
        var chestNameLoc = LocalisationStrings.GetChestName(m_chest);
        var chestName = Localisation.Instance.Translate(chestNameLoc);
        // Resolve tier name.
        var tierName = LocalisationStrings.GetTournamentTierName(m_result.UserScore.Tier);
        m_paydayPageFields.m_chestNameText.Parameters = new object[] { chestName };
        m_paydayPageFields.m_chestNameText.OnLocalise();
        m_paydayPageFields.m_tierText.SetKey(tierName);

        ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
    }

    public void ContinueClickedFromSchoolRank()
    {
        // If the reward is unclaimed, this plays the continue animation and shows the reward
        // chest. If it is already claimed, it closes the school page and goes straight to the
        // results page via Populate.
        if (!m_fer.isClaimed)
        {
            m_schoolRankAnimator.SetTrigger(m_continueTrigger);

            // A code that makes no chest gives ChestType.None, and IESchoolRankChestOpen then
            // grants nothing.
            schoolRankChest = ManagerCollection.Get<ChestManager>().MakeChest(m_fer.itemRewardCode);
            if (schoolRankChest != null)
            {
                m_chest = schoolRankChest.Definition.Type;
            }
            else
            {
                m_chest = ChestType.None;
            }
            schoolRankRewardChestIcon.sprite = ManagerCollection.Get<ChestManager>().Visuals.GetClosedSpriteForChestType(m_chest);

            var chestNameLoc = LocalisationStrings.GetChestName(m_chest);
            var chestName = Localisation.Instance.Translate(chestNameLoc);

            schoolRankRewardChestText.Parameters = new object[] { chestName };
            schoolRankRewardChestText.OnLocalise();

            ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.UI_Generic_PopupOpen);
        }
        else
        {
            m_schoolRankAnimator.SetTrigger(m_closeTrigger);
            Populate(m_result);
        }

        // Runs on both branches, so each call of this handler reports the event end.
        Tracking.LTEEnd();
    }

    /// <summary>
    /// Set only by ClaimClicked; OnAnimationComplete finishes closing only when it is true.
    /// </summary>
    bool willClose = false;

    public void ClaimClicked()
    {
        willClose = true;
        Close();
    }

    public void ClaimClickedFromSchoolRank()
    {
        m_schoolRankAnimator.SetTrigger(m_closeTrigger);
        // The coroutine runs on this popup, so it stops if the popup's object is disabled before
        // the chest routine ends.
        StartCoroutine(IESchoolRankChestOpen());
    }

    IEnumerator IESchoolRankChestOpen()
    {
        // Unlock Chest Reward
        if (schoolRankChest != null)
        {
            // The reward is claimed with the manager before the chest opening routine is awaited.
            // Populate follows when the routine finishes, or at once when there is no chest.
            ManagerCollection.Get<SchoolRankManager>().ClaimFactionEventReward();
            yield return ManagerCollection.Get<ChestRewardManager>().ObtainChestRoutine(schoolRankChest, EconomyTracking.Context.PvP_Event);
        }

        Populate(m_result);
    }

    /// <summary>
    /// Acts only when this popup is the current popup or section; otherwise it logs an order error.
    /// When open with an animator, it plays close on both animators and waits for
    /// OnAnimationComplete. In any other state it closes at once.
    /// </summary>
    public override void Close()
    {
        SceneTransitionManager ster = ManagerCollection.Get<SceneTransitionManager>();
        if( ( ster.CurrentPopup == this ) || ( ster.CurrentSection == this ) )
        {
            if (m_currentState == State.Open && m_popAnimator != null)
            {
                m_currentState = State.Closing;

                // Resetting the open trigger stops a pending open from firing after the close.
                m_popAnimator.ResetTrigger(m_openTrigger);
                m_popAnimator.SetTrigger(m_closeTrigger);
                m_schoolRankAnimator.ResetTrigger(m_openTrigger);
                m_schoolRankAnimator.SetTrigger(m_closeTrigger);
            }
            else
            {
                CloseNow();
            }
        }
        else
        {
            DKCLog.Error("Something has gone wrong with the order of popups. {0} is at the top but {1} is expected.", ManagerCollection.Get<SceneTransitionManager>().CurrentPopUpName, this.name );
        }
    }

    public override void OnAnimationComplete(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
        // Animation ends during Closing do nothing unless ClaimClicked set willClose.
        if (m_currentState == State.Closing && willClose)
            CloseNow();
    }

    private void TutorialCodeCallback(string id)
    {
        // Only the configured tutorial code counts as a tutorial completion.
        if (id != tutorialCodeCbId)
        {
            return;
        }

        ManagerCollection.Get<MissionManager>().Tracker.TutorialCompleted();
    }

    /// <summary>
    /// Subscribed while enabled, so tutorial codes are handled only while the popup is active.
    /// </summary>
    private void OnEnable()
    {
        ManagerCollection.Get<TutorialManager>().tutorialCodeCallback += TutorialCodeCallback;
    }

    private void OnDisable()
    {
        ManagerCollection.Get<TutorialManager>().tutorialCodeCallback -= TutorialCodeCallback;
    }

    public void PlayRankingSFX(int index)
    {
        // An index outside rankingSFXs plays nothing.
        if (index < 0 || rankingSFXs.Length <= index)
            return;

        ManagerCollection.Get<SoundManager>().PlaySoundType(rankingSFXs[index]);
    }

    public void PlayClanNumberOneSFX()
    {
        var myFaction = ManagerCollection.Get<FactionsManager>().GetFaction();

        // Plays the win sound for the player's own faction; any other faction value gets the
        // generic first-place sound.
        switch (myFaction)
        {
            case Faction.Monkey:
                ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.ShowdownEnd_HiddenClaw_Won);
                break;
            case Faction.Tiger:
                ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.ShowdownEnd_FuriousFist_Won);
                break;
            case Faction.Crane:
                ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.ShowdownEnd_SteadyPalm_Won);
                break;
            default:
                ManagerCollection.Get<SoundManager>().PlaySoundType(SFXAudioKey.ShowdownEnd_Complete1st);
                break;
        }
    }

    /// <summary>
    /// Routes the back press to whichever button is active, checked in the order school claim,
    /// school continue, claim, continue. It returns true in every case, including when none is
    /// active.
    /// </summary>
    public override bool BackPressed()
    {
        Debug.Log("TopEmployeeEventResultPopup:BackPressed()");

        if (m_buttonClaimSchool != null && m_buttonClaimSchool.activeInHierarchy)
        {
            Debug.Log("TopEmployeeEventResultPopup:BackPressed() - ClaimClickedFromSchoolRank");
            ClaimClickedFromSchoolRank();
        }
        else if (m_buttonContinueSchool != null && m_buttonContinueSchool.activeInHierarchy)
        {
            Debug.Log("TopEmployeeEventResultPopup:BackPressed() - ContinueClickedFromSchoolRank");
            ContinueClickedFromSchoolRank();
        }
        else if (m_buttonClaim != null && m_buttonClaim.activeInHierarchy)
        {
            Debug.Log("TopEmployeeEventResultPopup:BackPressed() - ClaimClicked");
            ClaimClicked();
        }
        else if(m_buttonContinue != null && m_buttonContinue.activeInHierarchy)
        {
            Debug.Log("TopEmployeeEventResultPopup:BackPressed() - ContinueClicked");
            ContinueClicked();
        }
        else
        {
            Debug.Log("TopEmployeeEventResultPopup:BackPressed() - Not handled");
        }

        return true;
    }
}
