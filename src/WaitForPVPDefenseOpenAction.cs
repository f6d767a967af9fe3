/*
 * Waits until the PVP defense setup UI object is active, then one more frame before the action
 * completes.
 */
using System.Collections;
using UnityEngine;

public class WaitForPVPDefenseOpenAction : TutorialCoroutineAction
{
    public WaitForPVPDefenseOpenAction()
    {
    }

    protected override IEnumerator PerformRoutine()
    {
        yield return new WaitUntil(() => SingletonInstance<UserInterfaceManager>.Instance.PVPDefenseSetupUI.gameObject.activeSelf);
        yield return null;
    }
}
