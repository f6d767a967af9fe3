/*
 * Fills one faction row of a school ranking with its icon, localised name and share of the total
 * score.
 */
using UnityEngine;
using UnityEngine.UI;
using MelriLor.Localisation;

public class SchoolRankingEntryPopulator : MonoBehaviour
{

    [SerializeField] Image factionIcon;
    [SerializeField] LocaliseText factionName;
    [SerializeField] Text factionScore;

    public void Initialize(int score, int totalScore, Sprite factionIcon, string factionName, bool forceSetUppercat = false)
    {
        // A score of -1 leaves the percentage blank.
        if (score == -1)
        {
            factionScore.text = string.Empty;
        }
        else
        {
            var computedPercentage = ComputedPercentage(score, totalScore) + (forceSetUppercat ? 1 : 0);
            factionScore.text = computedPercentage + " <size=22/>%</size>";
        }

        this.factionIcon.SetImage(factionIcon);
        this.factionName.SetKey(factionName);
    }

    public float ComputedPercentage(int score, int totalScore)
    {
        // The ratio is rounded to two places before scaling: for example, 1 of 3 gives 0.33 and
        // then about 33. A zero totalScore gives NaN or infinity rather than throwing.
        var percentage = (float)System.Math.Round((double)score / (double)totalScore, 2) * 100;

        return percentage;
    }
}
