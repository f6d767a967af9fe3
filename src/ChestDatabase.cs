/*
 * Names the resource path for loading chest definitions.
 */
using System.Security.Cryptography;
using UnityEngine;

public class ChestDatabase : SerializableDatabase<ChestDefinition>
{
    public const string ResourcesDataFile = "Data/ChestDatabase";
}
