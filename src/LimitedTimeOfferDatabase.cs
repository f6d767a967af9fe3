/*
 * Offer database that can be extended at runtime. AddDefinition appends a single definition, and
 * AddAllDefinitions appends every definition from another database. The two constants are
 * resources paths for event and non-event offers.
 */
using UnityEngine;
using System.Collections.Generic;

[CreateAssetMenu(fileName = "LimitedTimeOfferDatabase", menuName = "DKC/Database/LimitedTimeOfferDatabase")]
public class LimitedTimeOfferDatabase : SerializableDatabase<LimitedTimeOfferDefinition>
{
    public const string ResourcesDataFileForEvents = "Data/LimitedTimeOfferDatabase";
    public const string ResourcesDataFileForNonEvents = "Data/LimitedTimeNonEventOfferDatabase";

    public void AddDefinition(LimitedTimeOfferDefinition def)
    {
        m_definitions.Add(def);
    }

    public void AddAllDefinitions(LimitedTimeOfferDatabase database)
    {
        // Entries are appended, not merged, so two definitions with the same ID are both kept.
        m_definitions.AddRange(database.m_definitions);
    }
}
