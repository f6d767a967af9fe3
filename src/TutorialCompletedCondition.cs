/*
 * Passes once the tutorial manager reports the named tutorial finished, with no delay check as in
 * AfterTutorialCompletedCondition.
 */
using UnityEngine;

public class TutorialCompletedCondition : TutorialCondition
{
    string m_tutorialId;

    public TutorialCompletedCondition(string tutorialId)
    {
        m_tutorialId = tutorialId;
    }

    public override bool IsConditionMet()
    {
        return ManagerCollection.Get<TutorialManager>().IsTutorialFinished(m_tutorialId);
    }
}
