/// <summary>
/// Database of credits definitions, with the path of its data resource.
/// </summary>
public class CreditsDatabase : SerializableDatabase<CreditsDefinition>
{
    public const string ResourcesDataFile = "Data/CreditsDatabase";
}
