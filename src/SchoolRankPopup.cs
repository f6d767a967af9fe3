/*
 * Popup whose Initialize writes the given rank label into its header.
 */
using UnityEngine;
using UnityEngine.UI;

public class SchoolRankPopup : Popup
{
    [SerializeField]
    private Text header;

    public void Initialize(string rankReward)
    {
        header.text = rankReward;
    }
}
