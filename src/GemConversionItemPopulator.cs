/*
 * Fills one shop tile that converts premium currency into either gold or attack keys. Awake looks
 * up the item's definition by m_itemId, computes the reward and writes the reward and price
 * labels. _Purchase then opens the matching confirmation popup with those same values and a
 * callback that triggers the tile's purchase animation.
 */
using Clicker.Core;
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

public class GemConversionItemPopulator : MonoBehaviour
{
    public enum ConversionType
    {
        GemToGold,
        GemToKey
    }

    [SerializeField] private ConversionType m_conversionType;
    [SerializeField] private string m_itemId = string.Empty;
    [SerializeField] private DKCButton m_purchaseButton = null;
    [SerializeField] private SmartText m_rewardCurrencyText = null;
    [SerializeField] private Sprite m_iconSprite = null;
    [SerializeField] private Image m_displayIcon = null;
    [SerializeField] private Animator m_animator = null;
   
    /// <summary>
    /// Used for both conversion types: gold uses GoldOutputMinutes, keys use Keys, and both use
    /// PremiumCost.
    /// </summary>
    private GemToGoldDefinition m_gemToGoldDefinition = null;
    /// <summary>
    /// The reward amount computed once in Awake. It isn't recalculated, so a later change in gold
    /// output doesn't change an open tile's offer.
    /// </summary>
    private double m_currencyEarned = 0d;

    private void Awake()
    {
        m_gemToGoldDefinition = ManagerCollection.Get<PurchaseManager>().GemToGoldDatabase.GetDefinitionByStringId(m_itemId, true);

        // If no definition matches m_itemId, the tile disables itself and skips the remaining
        // setup.
        if(m_gemToGoldDefinition == null)
        {
            DKCLog.Warning($"Could not find gemToGoldDefinition: {m_itemId}");
            gameObject.SetActive(false);
            return;
        }

        if(m_conversionType == ConversionType.GemToGold)
        {
            double multiplier = 1d;
            // The per-second output times 60 is a per-minute rate, floored at 1 by Max. For
            // example, 2.5 per second gives 150 per minute, and 10 output minutes gives a reward
            // of 1500. Zero output still gives 1 per minute.
            double goldPerSecond = System.Math.Max(multiplier, ManagerCollection.Get<CurrencyGeneratorManager>().CalculateTotalMultipliedOutputPerSecond(MultiplierTypes.OnlineSpellOrTrophy) * 60);
            // Gold per minute * gold output minutes
            m_currencyEarned = goldPerSecond * m_gemToGoldDefinition.GoldOutputMinutes;

            m_rewardCurrencyText.SetText($"<img=soft/> {m_currencyEarned.CurrencyToString(0)}");
        }
        else
        {
            m_currencyEarned = m_gemToGoldDefinition.Keys;
            m_rewardCurrencyText.SetText($"<img=attack_key/> {m_currencyEarned.CurrencyToString(0)}");
        }
        // The button shows the premium cost with no decimals, and the same cost is passed to the
        // popup.
        m_purchaseButton.SetText(m_gemToGoldDefinition.PremiumCost.CurrencyToString(0));
        m_displayIcon.sprite = m_iconSprite;
    }

    public void _Purchase()
    {
        if(m_conversionType == ConversionType.GemToGold)
        {
            ConvertGemsToGoldPopup.ShowPopup(this, m_iconSprite, m_gemToGoldDefinition.PremiumCost, m_currencyEarned, 
                () => 
                {
                    // Runs only when the popup completes a successful exchange.
                    m_animator.SetTrigger("Purchased");
                });
        }
        else
        {
            // Only the key conversion passes the definition ID, which that popup records for
            // economy tracking.
            ConvertGemsToKeysPopup.ShowPopup(this, m_iconSprite, m_gemToGoldDefinition.ID, m_gemToGoldDefinition.PremiumCost, m_currencyEarned,
                () =>
                {
                    m_animator.SetTrigger("Purchased");
                });
        }
    }
}
