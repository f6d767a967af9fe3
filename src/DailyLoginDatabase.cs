/*
 * Groups daily login definitions by their CycleType string, building the groups lazily on the
 * first call to Types or GetDefinitionsOfType. PopulateTypes fills the lookup and the type list in
 * one pass, so types keep the order of their first appearance. The cache is built only while
 * m_lookup is null, so definitions added after that first use do not show up.
 */
using System.Collections.Generic;


public class DailyLoginDatabase : SerializableDatabase<DailyLoginDefinition>
{
    public const string ResourcesDataFile = "Data/DailyLoginDatabase";

    private List<string> m_dailyLoginTypes;

    private Dictionary<string, List<DailyLoginDefinition>> m_lookup;

    public List<string> Types
    {
        get
        {
            if (m_lookup == null)
            {
                PopulateTypes();
            }

            return m_dailyLoginTypes;
        }
    }

    public List<DailyLoginDefinition> GetDefinitionsOfType(string type)
    {
        if (m_lookup == null)
        {
            PopulateTypes();
        }

        List<DailyLoginDefinition> output = null;

        // An unknown type returns null, because TryGetValue leaves output at its default.
        m_lookup.TryGetValue(type, out output);

        return output;
    }

    private void PopulateTypes()
    {
        m_lookup = new Dictionary<string, List<DailyLoginDefinition>>();
        m_dailyLoginTypes = new List<string>();

        for (int i = 0; i < m_definitions.Count; ++i)
        {
            List<DailyLoginDefinition> current = null;

            if (!m_lookup.TryGetValue(m_definitions[i].CycleType, out current))
            {
                current = new List<DailyLoginDefinition>();
                m_lookup.Add(m_definitions[i].CycleType, current);
                m_dailyLoginTypes.Add(m_definitions[i].CycleType);
            }

            current.Add(m_definitions[i]);
        }
    }
}
