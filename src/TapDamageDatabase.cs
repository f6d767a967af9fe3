/*
 * A database of tap damage definitions; ResourcesDataFile names its data asset path.
 */
using UnityEngine;

public class TapDamageDatabase : SerializableDatabase<TapDamageDefinition>
{
	public const string ResourcesDataFile = "Data/TapDamageDatabase";
}
