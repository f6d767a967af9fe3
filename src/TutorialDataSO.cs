/*
 * ScriptableObject asset holding all tutorial definitions and character data; GetCharacter does a
 * linear search by identifier and returns null if nothing matches.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialDataSO : ScriptableObject
{
    public List<TutorialData> AllTutorials = new List<TutorialData>();
    public List<TutorialCharacterData> Characters = new List<TutorialCharacterData>();

    public TutorialCharacterData GetCharacter(string character)
    {
        for (int i = 0; i < Characters.Count; i++)
        {
            // The == test is ordinal and case-sensitive, and with duplicate identifiers the
            // earliest entry wins.
            if (Characters[i].CharacterIdentifier == character)
            {
                return Characters[i];
            }
        }
        return null;
    }
}
