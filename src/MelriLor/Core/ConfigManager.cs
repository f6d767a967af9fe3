using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace MelriLor.Core
{
    /// <summary>
    /// Defines an abstract configuration manager. This class also acts as a ScriptableObject storage for 
    /// Unity serialisation
    /// </summary>
    public class ConfigManager : ScriptableObject
    {
        /// <summary>
        /// Name of the configuration manager asset
        /// </summary>
        public const string ASSET_NAME = "ConfigManagerData";

        /// <summary>
        /// Asset name of the configuration manager, absolute path
        /// </summary>
        public const string ASSET_NAME_WITH_PATH = "Assets/Resources/ConfigManagerData.Asset";

        /// <summary>
        /// Instance
        /// </summary>
        protected static ConfigManager s_instance;

        /// <summary>
        /// All configs
        /// </summary>
        public List<ScriptableObject> AllConfigs = new List<ScriptableObject>();

        /// <summary>
        /// Gets the instance.
        /// </summary>
        /// <value>The instance.</value>
        public static ConfigManager Instance
        {
            // Lazily resolved: the Resources asset is loaded first, and an empty in-memory manager
            // is created only if that load fails. A created instance is not saved as an asset.
            get
            {
                if (s_instance == null)
                {
                    //We need to check resources first for the configs
                    s_instance = Resources.Load(ASSET_NAME) as ConfigManager;

                    if (s_instance == null)
                    {
                        s_instance = CreateInstance<ConfigManager>();
                    }
                }

                return s_instance;
            }
        }

        /// <summary>
        /// Clears the configs from this configuration manager
        /// </summary>
        public void Clear()
        {
            // Removes every registered config; GetConfig returns null for all types until configs
            // are set again.
            AllConfigs.Clear();
        }

        /// <summary>
        /// Gets the config by the given type.
        /// </summary>
        /// <typeparam name="T">ScriptableObject type</typeparam>
        public T GetConfig<T>()
            where T : ScriptableObject
        {
            // Returns the first match in list order. Because "is" also matches derived types,
            // asking for a base type can return a subclass config.
            foreach(var config in AllConfigs)
            {
                if (config is T)
                {
                    return config as T;
                }
            }

            return null;
        }

        /// <summary>
        /// Sets the config given a scriptable object config
        /// </summary>
        /// <param name="newConfig">New config.</param>
        public void SetConfig(ScriptableObject newConfig)
        {
            // Replaces by exact runtime type, so a config of a derived type and one of its base
            // type can both be kept. A null newConfig throws here.
            AllConfigs.RemoveAll(existingConfig => existingConfig.GetType() == newConfig.GetType());
            AllConfigs.Add(newConfig);

        }
    }
}
