/*
 * Finds the spell card level row whose Level equals the requested level, or null when none
 * matches.
 */
using System;
using UnityEngine;

/// <summary>
/// Definitions for spell card levels.
/// </summary>
public class SpellCardLevelDatabase : SerializableDatabase<SpellCardLevelDefinition>
{
    public const string ResourcesDataFile = "Data/SpellCardLevelDatabase";

    public SpellCardLevelDefinition GetDataForLevel(int level)
    {
        // The fast path expects level n at index n - 1, so level 4 checks index 3; levels of 0 or
        // below check index 0.
        int index = Mathf.Max( 0, (level - 1) );
        if( index < m_definitions.Count )
        {
            SpellCardLevelDefinition match = m_definitions[index];
            if( match.Level == level )
            {
                return match;
            }
        }

        // If the guess misses or is out of range, a linear scan returns the first match, and null
        // when none exists.
        for( int i = 0; i < m_definitions.Count; i++ )
        {
            SpellCardLevelDefinition match = m_definitions[i];
            if( match.Level == level )
            {
                return m_definitions[i];
            }
        }
        return null;
    }
}
