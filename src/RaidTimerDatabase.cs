/*
 * Holds raid timer definitions and finds one by rarity, using the rarity's enum name as the string
 * ID, which matches what RaidTimerDefinition.ID returns.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "RaidTimerDatabase", menuName = "DKC/Database/RaidTimerDatabase")]
/// <summary>
/// Metadata for raid timer.
/// </summary>
public class RaidTimerDatabase : SerializableDatabase<RaidTimerDefinition>
{
    public const string ResourcesDataFile = "Data/RaidTimerDatabase";
    public RaidTimerDefinition GetDefinitionByRarity( Rarity rarity )
    {
        return GetDefinitionByStringId( rarity.ToString(), true );
    }
}
