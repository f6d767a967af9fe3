/*
 * Asset of trap visual definitions, created from the editor menu and found by its
 * ResourcesDataFile path.
 */
using UnityEngine;
using MelriLor.Core.Collections;

/// <summary>
/// Database of trap visuals so we can display traps in room.
/// </summary>
[CreateAssetMenu(fileName = "TrapVisualDatabase", menuName = "DKC/Database/TrapVisualDatabase")]
public class TrapVisualDatabase : SerializableDatabase<TrapVisualDefinition>
{
    public const string ResourcesDataFile = "Data/TrapVisualDatabase";
    
    private static bool MatchID(CharacterVisualDefinition def, string id)
    {
        return def.ID == id;
    }

    /// <summary>
    /// Linear scan in list order: the first definition with an equal ID is returned, or null when
    /// none matches, so callers need to check the result.
    /// </summary>
    public TrapVisualDefinition FindVisualDefinition(string id)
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
