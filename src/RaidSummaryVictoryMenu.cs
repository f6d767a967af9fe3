/*
 * Victory variant of the raid summary. After the shared populate, it shows the closed sprite for
 * the awarded chest, the prestige earned on the last raid, and the chest description container
 * that matches the chest type. A null chest or a chest of type None hides the chest section.
 */
using MelriLor.UI;

using UnityEngine;
using UnityEngine.UI;

public class RaidSummaryVictoryMenu : RaidSummaryTab
{
    [Header("Victory")]
    [SerializeField] private GameObject m_prestigeParent = null;
    [SerializeField] private SmartText m_prestigeGainedText = null;

    [SerializeField] private GameObject m_chestParent = null;
    [SerializeField] private Image     m_chestImage = null;
    [SerializeField] private GameObject[] m_chestTextContainers = null;


    public override void Populate(RaidSummaryScreen.Result result, Chest chest)
    {
        base.Populate(result, chest);

        // Set chest display
        if (chest != null)
        {
            m_chestImage.sprite = ManagerCollection.Get<ChestManager>().Visuals.GetClosedSpriteForChestType(chest.Definition.Type);
        }

        // Get prestige earn text
        double prestigeGained = ManagerCollection.Get<PrestigeManager>().GetLastRaidPrestigeEarnAmount();

        // If none, then disable the gained text gameobject
        if (prestigeGained < 1.0 && m_prestigeParent != null)
        {
            // Less than 1 prestige counts as none. The row reference is optional, so both branches
            // check it.
            m_prestigeParent.Hide();
        }
        else if (m_prestigeParent != null)
        {
            m_prestigeParent.Show();
        }

        // Make a string for gained prestige, set it to the text
        if (m_prestigeGainedText != null)
        {
            // The text is written even when its row is hidden, formatted with zero decimal places.
            m_prestigeGainedText.SetText("<img=prestige/> " + prestigeGained.CurrencyToString(0));
        }

        // Set up the chest content
        if (chest != null)
        {
            if (chest.Definition.Type == ChestType.None)
            {
                m_chestParent.SetActive(false);
            }
            else
            {
                m_chestParent.SetActive(true);

                for (int i = 0; i < m_chestTextContainers.Length; i++)
                {
                    // Containers are indexed by chest type value minus one, since None has no
                    // container; a type with value 1 shows container 0 and hides the rest.
                    if (i == (int)chest.Definition.Type - 1)
                    {
                        m_chestTextContainers[i].Show();
                    }
                    else
                    {
                        m_chestTextContainers[i].Hide();
                    }
                }
            }
        }
        else
        {
            m_chestParent.SetActive(false);
        }
    }
}
