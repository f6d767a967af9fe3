/*
 * Waits on the current prestige screen, which is looked up once, until it reaches the desired
 * state; with no screen open, the routine ends at once.
 */
using System.Collections;
using UnityEngine;

public class WaitForPrestigeStateAction : TutorialCoroutineAction
{
    private PrestigeMenuScreen.State m_desiredState;
    private bool m_orFurther;

    public WaitForPrestigeStateAction(PrestigeMenuScreen.State desiredState, bool orFurther)
    {
        m_desiredState = desiredState;
        m_orFurther = orFurther;
    }

    protected override IEnumerator PerformRoutine()
    {
        var screen = ManagerCollection.Get<SceneTransitionManager>().GetCurrentPopup<PrestigeMenuScreen>();
        if (screen != null)
        {
            if (m_orFurther)
            {
                // Compares enum underlying values, so any state declared with a larger value than
                // the desired one also satisfies the wait.
                yield return new WaitUntil(() => screen.CurrentState >= m_desiredState);
            }
            else
            {
                yield return new WaitUntil(() => screen.CurrentState == m_desiredState);
            }
        }
    }
}
