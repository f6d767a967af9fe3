/*
 * Passes once the named tutorial has finished and the configured delay has passed since its
 * recorded end time.
 */
using UnityEngine;

public class AfterTutorialCompletedCondition : TutorialCondition
{
    string m_tutorialId;

    double m_delay;

    public AfterTutorialCompletedCondition( string tutorialId, double delay)
    {
        m_tutorialId = tutorialId;
        m_delay = delay;
    }

    public override bool IsConditionMet()
    {
        double endTime = 0;
        if (ManagerCollection.Get<TutorialManager>().IsTutorialFinished(m_tutorialId, out endTime))
        {
            // Both values use DKCTime's timestamp units; e.g. end 1000, now 1030, delay 30 gives
            // delta 30, which passes.
            double delta = DKCTime.UtcNowTimestamp - endTime;
            return delta >= m_delay;
        }

        return false;
    }
}
