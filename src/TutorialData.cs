/*
 * Serializable tutorial definition keyed by TutorialID, holding skip conditions, conditions and
 * actions that DebugNufScreen renders as text, plus a save flag that defaults to true and an
 * editor colour.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class TutorialData
{
    public string TutorialID = string.Empty;
    public List<TutorialConditionData> SkipConditions = new List<TutorialConditionData>();
    public List<TutorialConditionData> Conditions = new List<TutorialConditionData>();
    public List<TutorialActionData> Actions = new List<TutorialActionData>();
    public bool SaveWhenCompleted = true;
    public Color EditorColor = Color.white;
}
