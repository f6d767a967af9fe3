/*
 * Shows the chests-purchased count against the chest cap, reading both from ChestCapManager. When
 * the cap is off at Awake, the object is deactivated and never updates. Otherwise Update polls the
 * count each frame, and the label is rewritten only when the count changes.
 */
using MelriLor.UI;
using UnityEngine;
using UnityEngine.UI;

public class GachaLimitPopulator : MonoBehaviour
{
    [SerializeField] private Text m_text;

    private ChestCapManager m_chestCapManager;

    /// <summary>
    /// -1 differs from any non-negative count, so the first Refresh always writes the label.
    /// </summary>
    private int m_purchasedCountCached = -1;

    private void Awake()
    {
        m_chestCapManager = ManagerCollection.Get<ChestCapManager>();

        if(m_chestCapManager.IsCapEnabled)
        {
            Refresh();
        }
        else
        {
            gameObject.SetActive(false);
        }
    }

    private void Update()
    {
        // Rechecks the flag every frame, so disabling the cap later freezes the label at its last
        // value instead of hiding it.
        if (m_chestCapManager.IsCapEnabled)
        {
            Refresh();
        }
    }

    private void Refresh()
    {
        int purchased = m_chestCapManager.ChestsPurchased;

        if(m_purchasedCountCached != purchased)
        {
            m_purchasedCountCached = purchased;

            int max = m_chestCapManager.ChestCap;
            // Passes the purchased count and the cap as the two parameters of the localised
            // string. For example, 3 and 10.
            m_text.SetLocalisedTextParams(purchased, max);
        }
    }
}
