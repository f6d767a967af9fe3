/*
 * Builds the configured chest once, caches it, and passes while the wallet for its purchase
 * currency can cover its purchase cost.
 */
using UnityEngine;

public class CanAffordChestCondition : TutorialCondition
{
    Chest m_chest = null;

    string m_chestID = string.Empty;

    public CanAffordChestCondition(string chestID)
    {
        m_chestID = chestID;
    }

    public override bool IsConditionMet()
    {
        // If MakeChest returns null, m_chest stays null, so each later call tries again and the
        // result stays false until creation succeeds.
        if (m_chest == null)
        {
            m_chest = ManagerCollection.Get<ChestManager>().MakeChest(m_chestID);
        }

        if (m_chest != null)
        {
            // Let's find our wallet!
            Wallet w = SingletonInstance<Profile>.Instance.GetWallet(m_chest.Definition.PurchaseCurrency);

            if (w.CanAfford(m_chest.Definition.PurchaseCost))
            {
                return true;
            }
        }

        return false;
    }
}
