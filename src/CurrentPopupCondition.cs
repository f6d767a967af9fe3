/*
 * Passes when the given popup or section type is current and no scene load is underway; during a
 * load it is always false.
 */
using UnityEngine;

public class CurrentPopupCondition : TutorialCondition
{
    PopupType m_popupType;

    public CurrentPopupCondition(PopupType popupType)
    {
        m_popupType = popupType;
    }

    public override bool IsConditionMet()
    {
        return !ManagerCollection.Get<SceneTransitionManager>().IsLoadInProgress &&
            ManagerCollection.Get<SceneTransitionManager>().CurrentPopupOrSectionType == m_popupType;
    }
}
