/*
 * Waits until the scene transition manager reports a CollectableInfoPopup as the current popup,
 * checking once per frame.
 */
using System.Collections;
using UnityEngine;

public class WaitForMonsterSelectionAnimationAction : TutorialCoroutineAction
{
    public WaitForMonsterSelectionAnimationAction(bool isRunning)
    {
    }

    protected override IEnumerator PerformRoutine()
    {
        SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();

        yield return new WaitUntil(() => sceneManager.GetCurrentPopup<CollectableInfoPopup>() != null);
    }
}
