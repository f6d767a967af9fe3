/*
 * School-rank tab of the PVP hub that shows one progress bar per faction, sized to that faction's
 * share of the total score. Initialise loads each serialized item's score, flags and ranking from
 * the manager's copy for that faction. Showing the tab animates the bars and moves the prize
 * objects under the items that earned them; hiding it resets the bars to zero so the next show
 * animates again. ShowPrizes and ShowPrizeContents open chest and reward popups for a given place
 * number.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections;
using System.Collections.Generic;
using MelriLor.Core.Storage;
using System;

public class PVPHubSchoolRank : PVPTabContent
{
    /// <summary>
    /// Extends the manager's per-faction record with the UI parts it drives; faction comes from
    /// serialized data, and Initialize copies only score, flags and ranking.
    /// </summary>
    [Serializable]
    private class SchoolRankItems : SchoolRankManager.SchoolRankItems
    {
        public Transform prizeParent;
        public Slider progressBar;
        public GameObject star;
        public Text underdogText;

        public void Initialize(SchoolRankManager.SchoolRankItems sri)
        {
            this.score = sri.score;
            this.isUnderdog = sri.isUnderdog;
            this.isUppercat = sri.isUppercat;
            this.ranking = sri.ranking;

        }

        public float ComputedPercentage(int totalScore)
        {
            // The fraction is rounded to hundredths before scaling; for example, 1234 of 5000 is
            // 0.2468, which rounds to 0.25 and becomes 25.
            float percentage = ((float)(Math.Round((double)this.score / (double)totalScore, 2))) * 100f;
            return percentage;
        }

        public IEnumerator AnimateSlider(int totalScore, bool forceSetUppercat = false)
        {
            // A total of zero leaves the bar untouched, since no share can be computed.
            if (totalScore == 0)
            {
                yield break;
            }
            yield return new WaitForSeconds(0.3f);
            int progressValue = 1;
            progressBar.value = 0f;
            progressBar.maxValue = 100f;
            progressBar.wholeNumbers = false;

            // The uppercat bonus of one point makes up for rounding loss when AnimateSliders asks
            // for it.
            float newScore = ComputedPercentage(totalScore) + (forceSetUppercat? 1f : 0f);
            float comparisonDelta = 0.01f;

            while (Mathf.Abs(progressBar.value - newScore) > comparisonDelta)
            {
                // Steps one unit per frame toward the target, so a 25% bar fills in about 25
                // frames after the 0.3 s delay.
                progressBar.value += (progressBar.value > newScore ? -progressValue : progressValue);
                yield return null;
            }
        }

        public override void ResetProgress()
        {
            progressBar.value = 0f;
            progressBar.maxValue = 100f;
        }
    }

    SchoolRankManager sriManager;

    private SchoolRankManager SriManager
    {
        get
        {
            if (sriManager == null)
            {
                // The manager is fetched lazily on first use and cached.
                sriManager = ManagerCollection.Get<SchoolRankManager>();
            }

            return sriManager;
        }
    }

    [SerializeField]
    private List<SchoolRankItems> schoolRankItems = new List<SchoolRankItems>();
    [SerializeField]
    private Transform[] prizes = new Transform[0];

    public override void Initialise()
    {
        ResetProgressBars();

        foreach (var item in schoolRankItems)
        {
            item.Initialize(SriManager.GetFactionCopy(item.faction));
        }
    }

    public override void ToggleVisiblity(bool visible)
    {
        base.ToggleVisiblity(visible);

        if (visible)
        {
            // Showing animates from zero, because hiding reset every bar.
            AnimateSliders();
        }
        else
        {            
            ResetProgressBars();
        }
    }

    private void SetFactionScore(int factionId, int score)
    {
        // Faction is compared as an int; an id that matches no item is ignored.
        SchoolRankItems schoolItem = schoolRankItems.Find(obj => (int)obj.faction == factionId);
        if (schoolItem == null)
        {
            return;
        }
        schoolItem.score = score;
    }


    [ContextMenu("AnimateSliders")]
    void AnimateSliders()
    {
        int totalScore = ManagerCollection.Get<SchoolRankManager>().TotalFactionScores;
        float totalScorePercentage = 0;

        foreach (var item in schoolRankItems)
        {
            // Rounded shares can total less than 100; for example, three equal factions give 33 +
            // 33 + 33 = 99, so the uppercat item then gets the extra point to make the bars total
            // 100.
            totalScorePercentage += item.ComputedPercentage(totalScore);
        }

        foreach (var item in schoolRankItems)
        {
            if (totalScorePercentage < 100f)
            {
                StartCoroutine(item.AnimateSlider(totalScore, item.isUppercat));
            }
            else
            {
                StartCoroutine(item.AnimateSlider(totalScore, false));
            }
        }

        ChangeRewardsOrder();
    }

    private void ResetProgressBars()
    {
        foreach (var item in schoolRankItems)
        {
            item.ResetProgress();
        }
    }

    void ChangeRewardsOrder()
    {
        var schoolRankItemsCopy = new List<SchoolRankItems>(schoolRankItems);
        // The loop bound is prizes.Length, but it indexes the item list, so there must be at least
        // as many items as prizes.
        for (int i = 0; i < prizes.Length; i++)
        {
            //disable rewards
            schoolRankItemsCopy[i].star.SetActive(false);
            schoolRankItemsCopy[i].underdogText.gameObject.SetActive(false);

            if (schoolRankItemsCopy[i].isUppercat)
            {
                schoolRankItemsCopy[i].star.SetActive(true);
            }
            
            if (schoolRankItemsCopy[i].isUnderdog)
            {
                schoolRankItemsCopy[i].underdogText.gameObject.SetActive(true);
                // The displayed bonus percentage comes from the manager's underdogBonus.
                schoolRankItemsCopy[i].underdogText.text = SchoolRankManager.Instance.underdogBonus + "% Underdog Bonus";
            }

            if (schoolRankItemsCopy[i].ranking != 0)
            {
                // Ranking is 1-based, so rank 1 takes prizes[0]; it is reparented under that item
                // and snapped to its origin. A ranking of 0 leaves the prizes where they are.
                prizes[schoolRankItemsCopy[i].ranking - 1].parent = schoolRankItemsCopy[i].prizeParent;
                prizes[schoolRankItemsCopy[i].ranking - 1].localPosition = Vector3.zero;
            }
        }
    }

    public void ShowPrizes(int id)
    {
        var chestType = string.Empty;
        // Ids 1 to 3 select a chest key; any other id leaves chestType empty.
        switch (id)
        {
            case 1:
                chestType = "showdown_chest_faction_hyper_1";
                break;
            case 2:
                chestType = "showdown_chest_faction_mega_2";
                break;
            case 3:
                chestType = "showdown_chest_faction_super_3";
                break;
            default:
                break;
        }
        Chest chest = ManagerCollection.Get<ChestManager>().MakeChest(chestType);

        // The chest is shown as information only, not as something to open.
        ChestInfoPopup.ShowPopup(this, chest, ChestInfoDisplayType.InfoOnly, null);
    }

    public IEnumerator ShowPrizeContents(int id)
    {
        SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        SchoolRankPopup schoolRankPopup;

        yield return StartCoroutine(sceneManager.LoadPopupAysnc(PopupType.SchoolRankRewards));
        schoolRankPopup = sceneManager.GetCurrentPopup<SchoolRankPopup>();

        // Stops quietly if the loaded current popup is not a SchoolRankPopup.
        if (schoolRankPopup == null)
        {
            yield break;
        }

        var suffix = string.Empty;
        // For example, id 1 gives "1st Place", 3 gives "3rd Place" and 4 gives "4th Place".
        switch (id)
        {
            case 1:
                suffix = "st";
                break;
            case 2:
                suffix = "nd";
                break;
            case 3:
                suffix = "rd";
                break;
            default:
                suffix = "th";
                break;
        }
        
        schoolRankPopup.Initialize(string.Format("{0}{1} Place", id, suffix));
    }
}
