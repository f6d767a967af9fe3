/*
 * Tutorial step that queues its speech data and opens the tutorial popup, then finishes when the
 * tutorial-dismissed event fires. A message tied to a faction other than the player's is skipped
 * and finishes at once.
 */
using UnityEngine;

public sealed class TutorialMessageAction : TutorialAction
{
    private TutorialSpeechData m_speechData;

    public TutorialMessageAction(TutorialSpeechData data)
    {
        m_speechData = data;
    }

    public override void Perform()
    {
        FactionsManager factionManager = ManagerCollection.Get<FactionsManager>();

        // A Faction equal to the name of Faction.Null shows the message for every faction.
        if (m_speechData.Faction != Faction.Null.ToString())
        {
            if (m_speechData.Faction != factionManager.GetFaction().ToString())
            {
                Debug.Log("Skipped tutorial message due to faction mismatch");
                OnMessageHidden();
                return;
            }
        }

        TutorialManager tutorialManager = ManagerCollection.Get<TutorialManager>();

        tutorialManager.SpeechQueue.QueueText(m_speechData);
        tutorialManager.ViewController.ShowPopup();
        // TidyUp removes this handler so a later dismissal does not finish this action again.
        TutorialEvents.OnTutorialDismissed += OnMessageHidden;
    }

    public override void TidyUp()
    {
        TutorialEvents.OnTutorialDismissed -= OnMessageHidden;
    }

    private void OnMessageHidden()
    {
        Finished();
    }
}
