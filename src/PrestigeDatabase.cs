/*
 * Database of prestige data definitions, with the path of its data resource.
 */
using UnityEngine;

public class PrestigeDatabase : SerializableDatabase<PrestigeDataDefinition>
{
    public const string ResourcesDataFile = "Data/PrestigeDatabase";
}
