/*
 * Inspects the prestige menu when it is the current popup and passes on an exact state match, or
 * with orFurther on any later state.
 */
using UnityEngine;

public class PrestigeStateCondition : TutorialCondition
{
    PrestigeMenuScreen.State m_desiredState;
    bool m_orFurther;

    public PrestigeStateCondition(PrestigeMenuScreen.State desiredState, bool orFurther)
    {
        m_desiredState = desiredState;
        m_orFurther = orFurther;
    }

    public override bool IsConditionMet()
    {
        PrestigeMenuScreen prestigeMenu = ManagerCollection.Get<SceneTransitionManager>().GetCurrentPopup<PrestigeMenuScreen>();

	    if( prestigeMenu != null)
	    {
            if(m_orFurther)
            {
                // Compares the enum's underlying values, so "further" means a State member with a
                // higher number.
                return prestigeMenu.CurrentState >= m_desiredState;
            }

            return prestigeMenu.CurrentState == m_desiredState;
	    }

        // False whenever the prestige menu is not the current popup.
        return false;
    }
}
