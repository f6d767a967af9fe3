/*
 * Adapts a TutorialData record to the Tutorial base class. The id and autosave flag are read
 * straight from the data. Each Add override turns one data list into runtime objects through the
 * condition or action factory, in list order.
 */
using UnityEngine;

public class DataTutorial : Tutorial
{
    TutorialData m_data = null;

    public DataTutorial(TutorialData data)
    {
        m_data = data;
    }

    public override string TutorialId
    {
        get { return m_data.TutorialID; }
    }

    public override bool AutoSave
    {
        get { return m_data.SaveWhenCompleted; }
    }
    
    protected override void AddSkipConditions()
    {
        for (int s = 0; s < m_data.SkipConditions.Count; s++)
        {
            AddSkipCondition(TutorialConditionFactory.CreateCondition(m_data.SkipConditions[s]));
        }
    }

    protected override void AddConditions()
    {
        for( int c = 0; c < m_data.Conditions.Count; c++ )
        {
            AddCondition(TutorialConditionFactory.CreateCondition(m_data.Conditions[c]));
        }
    }

    /// <summary>
    /// TutorialActionFactory returns null for an unmapped action type, and that null goes to
    /// AddAction unchanged.
    /// </summary>
    protected override void AddActions()
    {
        for( int a = 0; a < m_data.Actions.Count; a++ )
        {
            AddAction(TutorialActionFactory.CreateCondition(m_data.Actions[a]));
        }
    }
}
