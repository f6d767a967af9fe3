/*
 * Editor-created asset of spell card visual definitions, with a search by ID.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SpellCardVisualDatabase", menuName = "DKC/Database/SpellCardVisualDatabase")]
public class SpellCardVisualDatabase : SerializableDatabase<SpellCardVisualDefinition>
{
    public const string ResourcesDataFile = "Data/SpellCardVisualDatabase";

    private static bool MatchID(CharacterVisualDefinition def, string id)
    {
        return def.ID == id;
    }

    /// <summary>
    /// Scans in list order, so with duplicate IDs the earliest entry wins. An unknown ID returns
    /// null.
    /// </summary>
    public SpellCardVisualDefinition FindVisualDefinition(string id)
    {
        for (int index = 0; index < m_definitions.Count; ++index)
        {
            if (m_definitions[index].ID == id)
            {
                return m_definitions[index];
            }
        }

        return null;
    }
}
