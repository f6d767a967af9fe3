/*
 * A popup offering to revive a chosen group of characters for premium currency. Populate hands
 * over the list, and Update keeps the shown total cost current each frame. ReviveClicked spends
 * the sum and revives everyone, or sends the player to the not-enough-gems popup.
 */
using MelriLor.UI;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class RevivePartyPopup : Popup
{
    [SerializeField]
    private SmartText m_reviveCostText;

    private List<Character> m_pickedCharacters;

    /// <summary>
    /// Starts at -1 so the first Update normally writes the cost text.
    /// </summary>
    private int m_displayedCost = -1;

    public void Update()
    {
        if (m_pickedCharacters != null)
        {
            double cost = 0;
            for (int i = 0; i < m_pickedCharacters.Count; i++)
            {
                // Every entry must be a Defender; any other Character casts to null and the cost
                // call throws.
                Defender defender = m_pickedCharacters[i] as Defender;
                var monsterCost = defender.DetermineCostToReviveNow();
                cost += monsterCost;
            }

            // The cost is rounded for display: for example, costs of 2.4 and 3.3 sum to 5.7 and
            // show as 6. The text is rewritten only when this integer changes.
            int intCost = Mathf.RoundToInt((float)cost);
            if (intCost != m_displayedCost)
            {
                m_displayedCost = intCost;
                string costText = string.Format("<img=premium/> {0}", intCost);
                m_reviveCostText.SetText(costText);
            }
        }
    }

    public void Populate(List<Character> selected)
    {
        m_pickedCharacters = selected;
    }

    public void BackClicked()
    {
        Close();
    }

    public void ReviveClicked()
    {
        double cost = 0;
        for (int i = 0; i < m_pickedCharacters.Count; i++)
        {
            Defender defender = m_pickedCharacters[i] as Defender;
            var monsterCost = defender.DetermineCostToReviveNow();
            cost += monsterCost;
        }
        // A negative total is spent as zero, and the unrounded sum is what gets charged.
        cost = System.Math.Max(0, cost);

        Wallet wallet = Profile.Instance.GetWallet(Currency.PremiumCurrency);
        if (wallet.Spend(cost, EconomyTracking.Context.Quick_Revive))
        {
            for (int i = 0; i < m_pickedCharacters.Count; i++)
            {
                m_pickedCharacters[i].Revive();
            }

            Close();
        }
        else
        {
            CloseNow();
            ManagerCollection.Get<SceneTransitionManager>().ShowPopup(PopupType.NotEnoughGems);
        }
    }
}
