using System;

namespace MelriLor.Core.Settings
{
    /// <summary>
    /// Describes a named preset value for a configuration field or property
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
    public class ConfigValueMetaData : Attribute
    {
        /// <summary>
        /// The display name of the preset
        /// </summary>
        public string Name;

        /// <summary>
        /// The preset value
        /// </summary>
        public string Value;

        /// <summary>
        /// Both strings are stored as given, with no check; an empty value is a normal preset, as
        /// the "Default" entries show.
        /// </summary>
        public ConfigValueMetaData(string name, string value)
        {
            Name = name;
            Value = value;
        }
    }
}
