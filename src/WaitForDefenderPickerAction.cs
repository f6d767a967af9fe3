/*
 * Polls once per frame until the UI's active defender state equals the state given to the
 * constructor.
 */
using System.Collections;
using UnityEngine;

public class WaitForDefenderPickerAction : TutorialCoroutineAction
{
    private DefenderSelection.DefenderState m_state;
    private SceneTransitionManager m_sceneManager;

    public WaitForDefenderPickerAction(DefenderSelection.DefenderState state)
    {
        m_state = state;
    }

    protected override IEnumerator PerformRoutine()
    {
        yield return new WaitUntil(() =>
        {
            return EnvironmentManager.UI.ActiveDefenderState == m_state;
        });
    }
        
}
