/// <summary>
/// Typed database of SpellEffectDefinition entries, with its data file path held as a constant.
/// </summary>
public class SpellEffectDatabase : SerializableDatabase<SpellEffectDefinition>
{
	public const string	ResourcesDataFile = "Data/SpellEffectDatabase";
}
