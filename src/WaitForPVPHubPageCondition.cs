/*
 * Passes when the PvP hub is the current popup and its current page has the configured type.
 */
using UnityEngine;

public class WaitForPVPHubPageCondition : TutorialCondition
{
    PVPHubPopupNew.PageType m_page;

    public WaitForPVPHubPageCondition( PVPHubPopupNew.PageType page )
    {
        m_page = page;
    }

    public override bool IsConditionMet()
    {
        // A null current page also gives false, so the check never reads Type on a missing page.
        PVPHubPopupNew hub = ManagerCollection.Get<SceneTransitionManager>().GetCurrentPopup<PVPHubPopupNew>();

        // hub is null when another popup is current.
        return hub != null && hub.CurrentPage != null && hub.CurrentPage.Type == m_page;
    }
}
