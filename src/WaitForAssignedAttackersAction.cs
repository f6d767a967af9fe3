/*
 * Tutorial step that waits, checking every frame, until at least one raider has been picked in the
 * raiding tab of the open PvP hub popup.
 */
using System.Collections;
using UnityEngine;

public class WaitForAssignedAttackersAction : TutorialCoroutineAction
{
    public WaitForAssignedAttackersAction()
    {
    }

    protected override IEnumerator PerformRoutine()
    {
        PVPHubPopupNew popup = ManagerCollection.Get<SceneTransitionManager>().GetCurrentPopup<PVPHubPopupNew>();
        RaiderPicker controller = (popup.GetTab(PVPHubPopupNew.TabType.Raiding).Content as PVPHubRaidingTab).RaiderPicker;

        yield return new WaitUntil(delegate { return controller.PickedRaiders.Count > 0;});
    }
}
