/*
 * Serializable record of one tutorial condition: its type and string parameters, which are empty
 * by default.
 */
using System;

[Serializable]
public class TutorialConditionData {
    public TutorialConditionTypes ConditionType;
    public string[] Parameters = new string[0];
}
