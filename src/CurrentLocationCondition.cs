/*
 * Passes only while the current environment index equals the configured one, which the constructor
 * receives as condition.
 */
using UnityEngine;

public class CurrentLocationCondition : TutorialCondition
{
    int m_locationIndex = -1;

    public CurrentLocationCondition(int condition)
    {
        m_locationIndex = condition;
    }

    public override bool IsConditionMet()
    {
        return EnvironmentManager.CurrentEnvironmentIndex == m_locationIndex;
    }
}
