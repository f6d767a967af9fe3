/*
 * Passes once the tutorial manager's session playtime in seconds reaches the threshold; e.g. 60
 * passes after a minute.
 */
using UnityEngine;

public class TimeCondition : TutorialCondition
{
    double m_threshold = -1;

    public TimeCondition(double amount)
    {
        m_threshold = amount;
    }

    public override bool IsConditionMet()
    {
        double time = ManagerCollection.Get<TutorialManager>().SessionPlaytimeSeconds;

        return time >= m_threshold;
    }
}
