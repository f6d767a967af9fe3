/*
 * Asset-menu database of client message definitions, loaded by the messaging manager from
 * ResourcesDataFile.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ClientMessageDatabase", menuName = "DKC/Database/ClientMessageDatabase")]
public class ClientMessageDatabase : SerializableDatabase<ClientMessageDefinition>
{
    public const string ResourcesDataFile = "Data/ClientMessageDatabase";
}
