/*
 * Gives static, read-only access to app, store and device details. A lazily created singleton
 * loads ProjectConfig from Resources for the build and store values and creates an Android
 * platform object for the device values. Each instance-backed property goes through Instance, so
 * the first such read triggers this setup. The session count is kept in KeyValueStorage under
 * "param:sc". It goes up once when the singleton is created and again each time the app is
 * unpaused.
 */
using UnityEngine;
using MelriLor.Core.Storage;
using MelriLor.Core.Platform;

namespace MelriLor.Core
{
    public class Parameters
    {
        /// <summary>
        /// Left at its default of 0.
        /// </summary>
        public static readonly int UnknownParamInt;
        public static readonly string UnknownParamString = "unknown";

        private const string SessionCountKey = "param:sc";

        private ParametersPlatform m_parameters;
        private ProjectConfig m_projectConfig;
        private static Parameters s_instance;


#region App Info

        public static string AppName
        {
            get
            {
                return Instance.m_projectConfig.AppName;
            }
        }

        public static string AppShortName
        {
            get
            {
                return Instance.m_projectConfig.AppShortName;
            }
        }

        public static string AppVersion
        {
            get
            {
                return Instance.m_parameters.AppVersion;
            }
        }

        public static string BundleIdentifier
        {
            get
            {
                return Instance.m_parameters.BundleIdentifier;
            }
        }

        public static string AppVersionCode
        {
            get
            {
                return Instance.m_parameters.AppVersionCode;
            }
        }

        public static string BuildNumber
        {
            get
            {
                return Instance.m_projectConfig.BuildNumber;
            }
        }

        public static string BuildTime
        {
            get
            {
                return Instance.m_projectConfig.BuildTime;
            }
        }
#endregion


        #region Store Identifiers

        public static string iTunesApplicationId
        {
            get
            {
                return Instance.m_projectConfig.iTunesApplicationIdentifier;
            }
        }

        public static string GooglePlayProjectId
        {
            get
            {
                return Instance.m_projectConfig.GooglePlayProjectIdentifier;
            }
        }

        #endregion

#region Device Info

        public static string Carrier
        {
            get
            {
                return Instance.m_parameters.Carrier;
            }
        }

        public static string DeviceName
        {
            get
            {
                return Instance.m_parameters.DeviceName;
            }
        }

        public static string DeviceShortName
        {
            get
            {
                return Instance.m_parameters.DeviceShortName;
            }
        }


        public static string DeviceType
        {
            get
            {
                return Instance.m_parameters.DeviceType;
            }
        }

        public static bool IsTablet
        {
            get
            {
                return Instance.m_parameters.IsTablet;
            }
        }

        public static string Language
        {
            get
            {
                return Instance.m_parameters.Language;
            }
        }

        public static string Locale
        {
            get
            {
                return Instance.m_parameters.Locale;
            }
        }


        public static string OS
        {
            get
            {
                return Instance.m_parameters.OS;
            }
        }

        public static string OsVersion
        {
            get
            {
                return Instance.m_parameters.OsVersion;
            }
        }

#endregion

        /// <summary>
        /// Read from storage on every access, so the count survives restarts. It is 0 while the key
        /// has never been written.
        /// </summary>
        public static int SessionCount
        {
            get
            {
                return (int) KeyValueStorage.GetValue(SessionCountKey, 0);
            }   

            private set
            {
                KeyValueStorage.SetValue(SessionCountKey, value);
            }
        }


        public static string UDID
        {
            get
            {
                return Instance.m_parameters.UDID;
            }
        }

        /// <summary>
        /// Reads and writes go straight to the platform object, and nothing here stores the value.
        /// </summary>
        public static int SecurityScore
        {
            get
            {
                return Instance.m_parameters.SecurityScore;
            }
            set
            {
                Instance.m_parameters.SecurityScore = value;
            }
        }

        public static string AdvertisingID
        {
            get
            {
                return Instance.m_parameters.AdvertisingID;
            }
        }

        public static string AdvertisingIDType
        {
            get
            {
                return Instance.m_parameters.AdvertisingIDType;
            }
        }

        public static bool IsAdvertisingTrackingEnabled
        {
            get
            {
                return Instance.m_parameters.IsAdvertisingTrackingEnabled;
            }
        }

        public static string Manufacter
        {
            get
            {

                return Instance.m_parameters.DeviceManufacturer;
            }
        }


        /// <summary>
        /// Every property except SessionCount goes through this getter, so it decides when the
        /// constructor's side effects happen.
        /// </summary>
        private static Parameters Instance
        {
            get
            {
                if (s_instance == null)
                {
                    s_instance = new Parameters();
                }

                return s_instance;
            }
        }

        protected Parameters ()
        {
            if (m_projectConfig == null)
            {
                // Resources.Load gives null when no asset named ProjectConfig exists, and the as
                // cast gives null when the asset has a different type. In both cases every
                // config-backed property throws NullReferenceException.
                m_projectConfig = Resources.Load("ProjectConfig") as ProjectConfig;
            }

            // The Android implementation is used whatever the runtime platform is.
            m_parameters = new ParametersPlaform_Android();

            // Counts the launch itself, so a stored value of 4 becomes 5 on the first access in
            // this run.
            SessionCount += 1;

            // Each resume (paused is false) counts as a new session, so a pause followed by a
            // resume turns 5 into 6. Pausing alone leaves the count unchanged.
            Application.ApplicationPaused += (bool paused) =>
            {
                if (!paused)
                {
                    SessionCount += 1;
                }
            };
        }

        /// <summary>
        /// Reads nearly every property, so calling it also creates the singleton if that has not
        /// happened yet. A missing ProjectConfig makes it throw before anything is logged.
        /// </summary>
        public static void LogAll ()
        {
            var text = string.Format("Paramaters: AppName: {0}, AppShortName: {1}, AppVersion: {2}, AppVersionCode: {3}, BuildNumber: {4}, BuildTime: {5}, Carrier: {6}, DeviceName: {7}, DeviceShortName: {8}, DeviceType: {9}, IsTablet: {10}, Language: {11}, Locale: {12}, OS: {13}, OsVersion: {14}, UDID: {15}, Manufacturer: {16}", AppName, AppShortName, AppVersion, AppVersionCode, BuildNumber, BuildTime, Carrier, DeviceName, DeviceShortName, DeviceType, IsTablet, Language, Locale, OS, OsVersion, UDID, Manufacter);
            Log.Debug(text);
        }
    }
}
