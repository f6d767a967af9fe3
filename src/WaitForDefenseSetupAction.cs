/*
 * Finishes on the first defender assignment after Perform that leaves the current defense setup
 * with at least one character.
 */
using UnityEngine;

public class WaitForDefenseSetupAction : TutorialAction
{
    public WaitForDefenseSetupAction()
    {
    }

    public override void Perform()
    {
        // Assignments made before Perform are not counted; the check runs only when the next
        // assignment event fires.
        ManagerCollection.Get<DefenseSetupManager>().OnDefenderAssigned += OnDefenderAssigned;
    }

    public sealed override void TidyUp()
    {
        ManagerCollection.Get<DefenseSetupManager>().OnDefenderAssigned -= OnDefenderAssigned;
    }

    private void OnDefenderAssigned(Defender defender, int loc, int room)
    {
        DefenseSetup setup = ManagerCollection.Get<DefenseSetupManager>().GetCurrentDefenseSetup();
        if (setup.CharactersCount() > 0)
            Finished();
    }
}
