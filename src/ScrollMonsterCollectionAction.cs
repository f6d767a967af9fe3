/*
 * Two tutorial steps. One opens the prestige popup in first-NUF mode and waits until its animation
 * reaches NUFDefault. The other waits for the monster collection popup and scrolls it toward a
 * named tutorial target.
 */
using System.Collections;
using UnityEngine;

public class NUFPrestigeStart : TutorialCoroutineAction
{
    protected override IEnumerator PerformRoutine()
    {
        // Must be set before ShowPopup, because the screen reads it in Start.
        PrestigeMenuScreen.NextPrestigeIsFirstNuf = true;
        var sceneManager = ManagerCollection.Get<SceneTransitionManager>();
        sceneManager.ShowPopup(PopupType.Prestige);
        sceneManager.ToggleUI(SceneTransitionManager.UIState.ShowNoBars);
        yield return new WaitUntil(() => sceneManager.CurrentSectionType == PopupType.Prestige);
        // Bars are hidden again once the popup is current.
        sceneManager.ToggleUI(SceneTransitionManager.UIState.ShowNoBars);
        var popup = sceneManager.GetCurrentPopup<PrestigeMenuScreen>();

        // Finishes when NUFDefaultReached has recorded that step.
        yield return new WaitUntil(() => popup.IsInNufAnimState("NUFDefault"));
    }
}

public class ScrollMonsterCollectionAction : TutorialCoroutineAction
{
    private string m_targetId;

    public ScrollMonsterCollectionAction(string targetId)
    {
        m_targetId = targetId;
    }

    protected override IEnumerator PerformRoutine()
    {
        MonsterCollectionPopup popup = ManagerCollection.Get<SceneTransitionManager>().GetCurrentPopup<MonsterCollectionPopup>();
        // Polls each frame until the collection popup is current.
        while (popup == null)
        {
            yield return 0;
            popup = ManagerCollection.Get<SceneTransitionManager>().GetCurrentPopup<MonsterCollectionPopup>();
        }
        TutorialVisualTarget target = TutorialTargets.GetTarget(m_targetId);

        popup.SetLerpTarget(target.transform as RectTransform);
        // The lerp runs on TutorialManager and lasts 0.5, and this step waits for it to finish.
        yield return ManagerCollection.Get<TutorialManager>().StartCoroutine(popup.PerformNUFLerp(0.5f));
    }
}
