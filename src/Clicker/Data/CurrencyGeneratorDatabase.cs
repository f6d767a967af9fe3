/*
 * Serializable database of currency generator definitions, with its data file path.
 */
using UnityEngine;

namespace Clicker.Data
{
	public class CurrencyGeneratorDatabase : SerializableDatabase<CurrencyGeneratorDefinition>
	{
		public const string ResourcesDataFile = "Data/CurrencyGeneratorDatabase";
	}
}
