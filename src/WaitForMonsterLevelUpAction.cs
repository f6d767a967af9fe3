/*
 * Finishes on the first defender purchase event raised after Perform; TidyUp removes the handler.
 */
using UnityEngine;

public class WaitForMonsterLevelUpAction : TutorialAction
{
    public WaitForMonsterLevelUpAction()
    {
    }

    public override void Perform()
    {
        ManagerCollection.Get<CharacterManager>().OnDefenderPurchased += OnDefenderPurchased;
    }

    public sealed override void TidyUp()
    {
        ManagerCollection.Get<CharacterManager>().OnDefenderPurchased -= OnDefenderPurchased;
    }

    private void OnDefenderPurchased(Defender d, int l)
    {
        Finished();
    }
}
