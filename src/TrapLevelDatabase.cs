using UnityEngine;

public class TrapLevelDatabase : SerializableDatabase<TrapLevelDefinition> {

    public const string ResourcesDataFile = "Data/TrapLevelDatabase";

    public TrapLevelDatabase() { }

    /// <summary>
    /// Gets the trap data for given level.
    /// </summary>
    /// <param name="level">Level.</param>
    public TrapLevelDefinition GetDataForLevel(int level) {
        // Sanity checking - it's quite likely that level-1 is the same as the index, so check that first
        int potentialIndex = Mathf.Max(0, level - 1);
        // Fast path, which assumes rows are sorted by level starting at 1. Level 3 tries index 2
        // first, and level 0 or below tries index 0.
        if (potentialIndex < m_definitions.Count) {
            TrapLevelDefinition potentialData = m_definitions[potentialIndex];
            if (potentialData.Level == level) {
                return potentialData;
            }
        }

        // Falls back to a linear scan when the table is unsorted or has gaps.
        for (int i = 0; i < m_definitions.Count; ++i) {
            var data = m_definitions[i];
            if (data.Level == level) {
                return m_definitions[i];
            }
        }
        // Returns null when no row has this level, so callers must check for it.
        return null;
    }

}
