using UnityEngine;

namespace MelriLor.Core
{
    /// <summary>
    /// Build and store settings of the app, loaded by Parameters from Resources/ProjectConfig.
    /// </summary>
    public class ProjectConfig : ScriptableObject
    {
        public string AppName;
        public string AppShortName;
        public string BuildNumber;
        public string BuildTime;
        public string GooglePlayProjectIdentifier;
        public string iTunesApplicationIdentifier;

        private static ProjectConfig s_instance;

        /// <summary>
        /// The asset in Resources/ProjectConfig, loaded on first use.
        /// </summary>
        public static ProjectConfig Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = Resources.Load("ProjectConfig") as ProjectConfig;
                }
                return s_instance;
            }
        }
    }
}
