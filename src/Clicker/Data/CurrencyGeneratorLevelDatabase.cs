/*
 * Database of currency generator level definitions, with the path of its data resource.
 */
using Clicker.Core;

namespace Clicker.Data {
	public class CurrencyGeneratorLevelDatabase : SerializableDatabase<CurrencyGeneratorLevelDefinition> {
		public const string ResourcesDataFile = "Data/CurrencyGeneratorLevelDatabase";

	}
}
