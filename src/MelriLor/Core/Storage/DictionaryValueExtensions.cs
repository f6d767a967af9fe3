/*
 * Reads a typed value from a DictionaryValue, falling back to the caller's default when the
 * dictionary is null.
 */
using System;

namespace MelriLor.Core.Storage
{
    public static class DictionaryValueExtensions
    {
        public static T SafeGet<T>( this DictionaryValue dict, string key, T defaultValue ) where T : IConvertible
        {
            if( dict != null )
                return dict.Get( key, defaultValue );
            // A null dictionary returns the default rather than calling Get on null.
            return defaultValue;
        }
    }
}
