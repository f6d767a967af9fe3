/*
 * Tutorial step that sends an analytics event named by the stored id, skipping the send when the
 * id is null or empty, then yields once.
 */
using System.Collections;
using MelriLor.Analytics;

public class TriggerEventAnalytics : TutorialCoroutineAction
{
    private string id = string.Empty;

    public TriggerEventAnalytics(string id)
    {
        this.id = id;
    }

    protected override IEnumerator PerformRoutine()
    {
        if (!string.IsNullOrEmpty(id))
        {
            AnalyticEvent e = Analytics.Event(id);
            Analytics.Send(e);
        }
        yield return null;
    }
}
