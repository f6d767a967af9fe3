/*
 * Asset holding subscription definitions, loaded from its data file path and creatable from the
 * editor's asset menu.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "SubscriptionDatabase", menuName = "DKC/Database/SubscriptionDatabase")]
public class SubscriptionDatabase : SerializableDatabase<SubscriptionDefinition>
{
    public const string ResourcesDataFile = "Data/SubscriptionDatabase";
}
