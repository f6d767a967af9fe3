/*
 * Fills a panel for one currency generator group with three things: how many characters unlock at
 * that location, the group's localised description, and its base price on the purchase button. The
 * unlock count is shown only while the group lies past the highest owned environment. Update does
 * nothing until SetGroup has run, then switches the button between its call-to-action and normal
 * looks each frame by affordability.
 */
using Clicker.Core;
using MelriLor;
using UnityEngine;
using UnityEngine.UI;

public class EnvironmentUnlockableUI : MonoBehaviour
{
    [SerializeField]
    private Text m_unlockAccessText;

    [SerializeField]
    private Text m_flavourText;

    [SerializeField]
    private DKCButton m_purchaseDKCButton;

    private CurrencyGeneratorGroup m_currencyGeneratorGroup;

    public void SetGroup(CurrencyGeneratorGroup group)
    {
        m_currencyGeneratorGroup = group;

        // Counts database entries whose UnlockLocation equals this group's ID; with no matches,
        // zero is passed to the text.
        int numToUnlock = 0;
        CharacterUnlockDatabase db = ManagerCollection.Get<CharacterManager>().CharacterUnlockDatabase;

        for (int i=0; i<db.Count;i++)
        {
            CharacterUnlockDefinition definition = db[i];
            if(definition.UnlockLocation == group.Definition.ID)
            {
                numToUnlock++;
            }
        }

        // Example: at index 3 with highest owned environment 2 the unlock text is shown; at index
        // 2 or lower it is hidden.
        if(m_currencyGeneratorGroup.Index > ManagerCollection.Get<LifetimeStats>().HighestOwnedEnvironment)
        {
            m_unlockAccessText.SetVisible(true);
            m_unlockAccessText.SetLocalisedText("UNLOCK_DUNGEON", numToUnlock);
        }
        else
        {
            m_unlockAccessText.SetVisible(false);
        }

        m_flavourText.SetLocalisedText(string.Format("LOCATION_{0}_DESCRIPTION", group.Index));

        string formattedPrice = m_currencyGeneratorGroup.Definition.BasePrice.CurrencyToString(3);
        m_purchaseDKCButton.SetText(formattedPrice);
    }

    private void Update()
    {
        if (m_currencyGeneratorGroup != null)
        {
            if (m_currencyGeneratorGroup.CanAfford())
            {
                m_purchaseDKCButton.SetState(DKCButton.ButtonStates.CTA);
            }
            else
            {
                m_purchaseDKCButton.SetState(DKCButton.ButtonStates.Normal);
            }
        }
    }
}
