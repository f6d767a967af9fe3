/*
 * Database of prestige visual definitions, with random lookup and lookup by prestige type.
 */
using UnityEngine;

public class PrestigeVisualDatabase : SerializableDatabase<PrestigeVisualDefinition>
{
    public const string ResourcesDataFile = "Data/PrestigeVisualDatabase";

    public PrestigeVisualDefinition GetRandomDefinition()
    {
        // The integer overload of Range excludes its upper bound, so the index runs from 0 to
        // Count - 1.
        int index = UnityEngine.Random.Range(0, Count);
        return GetDefinitionByIndex(index);
    }

    public PrestigeVisualDefinition GetDefinition(PrestigeType type)
    {
        // Scans linearly and returns the first definition of the given type, or null when none
        // matches.
        foreach (PrestigeVisualDefinition definition in m_definitions)
        {
            if (definition.PrestigeType == type)
            {
                return definition;
            }
        }
        return null;
    }
}
