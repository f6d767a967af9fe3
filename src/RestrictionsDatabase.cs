/// <summary>
/// Typed database of RestrictionsDefinition entries, with a data file path constant.
/// </summary>
public class RestrictionsDatabase : SerializableDatabase<RestrictionsDefinition>
{
    public const string ResourcesDataFile = "Data/RestrictionDatabase";
}
