/// <summary>
/// Typed database of SpellDefinition entries, with its data file path held as a constant.
/// </summary>
public class SpellDatabase : SerializableDatabase<SpellDefinition>
{
	public const string	ResourcesDataFile = "Data/SpellDatabase";
}
