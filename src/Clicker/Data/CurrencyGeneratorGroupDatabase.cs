/*
 * Database of generator groups keyed by location id. GetIndexForId maps a location id to the
 * group's numeric Index.
 */
using System;

namespace Clicker.Data
{
    public class CurrencyGeneratorGroupDatabase : SerializableDatabase<CurrencyGeneratorGroupDefinition>
    {
        public const string ResourcesDataFile = "Data/CurrencyGeneratorGroupDatabase";

        /// <summary>
        /// Linear search where the first match wins. An unknown id returns -1.
        /// </summary>
        public int GetIndexForId(string locationId)
        {
            for (int i = 0; i < Count; i++)
            {
                if (this[i].ID == locationId)
                {
                    return this[i].Index;
                }
            }
            
            return -1;
        }
    }
}
