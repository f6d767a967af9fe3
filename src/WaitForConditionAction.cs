/*
 * Waits until a condition built from a '|' separated parameter string reports that it is met,
 * polling it once per frame.
 */
using System.Collections;
using UnityEngine;


public class WaitForConditionAction : TutorialCoroutineAction
{
    private TutorialCondition m_condition;

    public WaitForConditionAction(TutorialConditionTypes type, string conditionParams)
    {
        // For example, "3|7|0.5" becomes three positional parameters for the factory.
        m_condition = TutorialConditionFactory.CreateCondition(type, conditionParams.Split('|'));
    }

    protected override IEnumerator PerformRoutine()
    {
        yield return new WaitUntil(() =>
        {
            return m_condition.IsConditionMet();
        });
    }
}
