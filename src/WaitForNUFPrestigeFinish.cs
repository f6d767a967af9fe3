/*
 * Looks up the current prestige screen once, then waits frame by frame until its NUF animation is
 * in the NUFDefault state.
 */
using System.Collections;
using UnityEngine;

public class WaitForNUFPrestigeFinish: TutorialCoroutineAction
{
    public WaitForNUFPrestigeFinish()
    {
    }

    protected override IEnumerator PerformRoutine()
    {
        SceneTransitionManager sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        var popup = sceneManager.GetCurrentPopup<PrestigeMenuScreen>();

        yield return new WaitUntil(() => popup.IsInNufAnimState("NUFDefault"));
        
    }
}
