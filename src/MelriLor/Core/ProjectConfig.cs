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
    }
}
