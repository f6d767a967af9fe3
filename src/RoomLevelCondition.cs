/*
 * Latches true the first time a purchase leaves a generator's Count at or above the required
 * level. It listens from construction, and nothing here resets it.
 */
using UnityEngine;

using Clicker.Core;

public class RoomLevelCondition : TutorialCondition
{
    bool m_conditionMet;
    int m_requiredLevel = -1;

    public RoomLevelCondition( int requiredLevel)
    {
        m_requiredLevel = requiredLevel;
        ManagerCollection.Get<CurrencyGeneratorManager>().OnGeneratorPurchased += GeneratorCountChanged;
    }

    /// <summary>
    /// Sees only purchases made after construction, so a generator already at the level counts only
    /// once it is bought again.
    /// </summary>
    void GeneratorCountChanged(CurrencyGenerator modifiedGenerator, int increase)
    {
        if (modifiedGenerator.Count >= m_requiredLevel)
        {
            m_conditionMet = true;
            return;
        }
    }

    public override bool IsConditionMet()
    {
        return m_conditionMet;
    }
}
