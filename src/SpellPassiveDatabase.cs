/*
 * Holds passive spell definitions and builds a storage path under the persistent data folder.
 * "Data/" is stripped from the resource name and ".db" added, giving
 * "<persistent>/SpellPassiveDatabase.db".
 */
using System;
using UnityEngine;

/// <summary>
/// Definitions for passive spells.
/// </summary>
public class SpellPassiveDatabase : SerializableDatabase<SpellPassiveDefinition>
{
    public const string ResourcesDataFile = "Data/SpellPassiveDatabase";

    public static string StoragePath
    {
        get { return Application.persistentDataPath + "/" + ResourcesDataFile.Replace("Data/", string.Empty) + ".db"; }
    }
}
