#region using

using UnityEngine;

#endregion

public class CharacterLevelDatabase : SerializableDatabase<CharacterLevelDefinition>
{
    public const string ResourcesDataFile = "Data/CharacterLevelDatabase";

    /// <summary>
    /// Returns the row whose Level equals level, or null if none exists.
    /// </summary>
    public CharacterLevelDefinition GetDataForLevel(int level)
    {
        //Find the data by trying the array
        //We use an optimistic approach and assume quite often the level in question is 
        //at its expected position
        int index = Mathf.Max(0, level - 1);
        // Fast path assumes rows are stored in level order starting at 1, so level 5 sits at index
        // 4; levels of zero or less probe index 0.
        if (index < m_definitions.Count)
        {
            CharacterLevelDefinition definition = m_definitions[index];
            if (definition.Level == level)
            {
                return definition;
            }
        }

        //If we finish out the loop and don't fine anything we'll just iterate until we find it
        for (int i = 0; i < m_definitions.Count; i++)
        {
            CharacterLevelDefinition definition = m_definitions[i];
            if (definition.Level == level)
            {
                return m_definitions[i];
            }
        }

        // Callers must handle null for a level that has no row.
        return null;
    }
}
