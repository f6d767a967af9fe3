/*
 * Tutorial step that asks the tutorial manager to run the code callbacks registered under the
 * stored id, then yields once.
 */
using System.Collections;

public class TriggerCodeFromTutorial : TutorialCoroutineAction
{
    private string id = string.Empty;

    public TriggerCodeFromTutorial(string id)
    {
        this.id = id;
    }

    protected override IEnumerator PerformRoutine()
    {
        ManagerCollection.Get<TutorialManager>().CallTutorialCodeCallbacks(id);
        yield return null;
    }
}
