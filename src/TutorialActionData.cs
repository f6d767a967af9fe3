/*
 * Serializable record of one tutorial action: its type and string parameters, which are empty by
 * default.
 */
using System;

[Serializable]
public class TutorialActionData {
    public TutorialActionTypes ActionType;
    public string[] Parameters = new string[0];
}
