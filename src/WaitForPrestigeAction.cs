/*
 * Finishes on the first OnPrestigeDataPass event raised after Perform; TidyUp removes the handler.
 */
using UnityEngine;

public class WaitForPrestigeAction : TutorialAction
{
    public WaitForPrestigeAction()
    {
    }

    public override void Perform()
    {
        ManagerCollection.Get<PrestigeManager>().OnPrestigeDataPass += OnPrestige;
    }

    public sealed override void TidyUp()
    {
        ManagerCollection.Get<PrestigeManager>().OnPrestigeDataPass -= OnPrestige;
    }

    private void OnPrestige()
    {
        Finished();
    }
}
