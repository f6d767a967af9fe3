namespace MelriLor.CloudSave
{
    /// <summary>
    /// Holds the one cloud save platform. Cloud save is offered only where Google Play Games
    /// services are, so the platform is its saved games.
    /// </summary>
    public static class CloudSaveManager
    {
        private static ACloudSavePlatform s_platform;

        public static bool HasInstance
        {
            get { return s_platform != null; }
        }

        /// <summary>
        /// Null until InitialiseInstance.
        /// </summary>
        public static ICloudSavePlatform Platform
        {
            get { return s_platform; }
        }

        /// <summary>
        /// Replaces any earlier platform.
        /// </summary>
        public static void InitialiseInstance(ICloudSaveFactory factory)
        {
            ACloudSavePlatform platform = new GooglePlayCloudSavePlatform();
            platform.Factory = factory;
            platform.Initialise();

            s_platform = platform;
        }
    }
}
