/*
 * Finds a store definition by a linear scan, returning the first entry whose identifier and
 * purchasing name both match.
 */
using System;

public class IAPStoreDatabase : SerializableDatabase<IAPStoreDefinition>
{
    public const string ResourcesDataFile = "Data/IAPStoreDatabase";

    //---------------------------------------------------------------------------------------------
    public IAPStoreDefinition GetDefinitionFromIdentifiers( string identifier, string purchasingName )
    {
        for( int i = 0; i < m_definitions.Count; ++i )
        {
            IAPStoreDefinition def = m_definitions[i];
            // Ordinal, case-sensitive matching; a null identifier or purchasingName throws, and no
            // match returns null.
            if( identifier.Equals( def.Identifier ) && purchasingName.Equals( def.PurchasingName ) )
            {
                return def;
            }
        }

        return null;
    }
}
