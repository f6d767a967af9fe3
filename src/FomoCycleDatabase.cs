using UnityEngine;

// Fomo contents slot database file
[CreateAssetMenu(fileName = "FomoDatabase", menuName = "DKC/Database/FomoDatabase")]
public class FomoCycleDatabase : SerializableDatabase<FomoCycleDefinition>
{
    /// <summary>
    /// Resources path, without an extension.
    /// </summary>
    public const string ResourcesDataFile = "Data/FomoCycleDatabase";

    /// get fomo daily content slot definition from specific day of week
    public FomoCycleDefinition GetOffersForDayOfWeek(System.DayOfWeek day)
    {
        // check if there is entity
        for (int i = 0; i < m_definitions.Count; ++i)
        {
            // Returns the first row for the day, so any later duplicates are ignored. Returns null
            // if no row matches.
            if (m_definitions[i].DayId == day)
                return m_definitions[i];
        }
        return null;
    }
}
