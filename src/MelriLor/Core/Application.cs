/*
 * Reads the app version once in Awake, splits it on dots, and compares other dotted versions to it
 * part by part. It also passes Unity's pause callback on to handlers of a static event, which are
 * stored on the single instance.
 */
using System;
using UnityEngine;

namespace MelriLor.Core
{
    internal class Application : SingletonBehaviour<Application>
    {
        string[] m_cachedAppVersion;

        /// <summary>
        /// Adding or removing a handler goes through Instance, so the instance must exist when
        /// subscribing.
        /// </summary>
        public static event Action<bool> ApplicationPaused
        {
            add
            {
                Instance.m_applicationPaused += value;
            }
            remove
            {
                Instance.m_applicationPaused -= value;
            }
        }

        event Action<bool> m_applicationPaused;

        void Awake()
        {
            m_cachedAppVersion = UnityEngine.Application.version.Split('.');
        }

        void OnApplicationPause(bool paused)
        {
            if (m_applicationPaused != null)
            {
                m_applicationPaused(paused);
            }
        }

        public int CompareApplicationVersion(string version)
        {
            string[] comparedVersion = version.Split('.');

            int maxLength = Mathf.Max(m_cachedAppVersion.Length, comparedVersion.Length);
            for (int i = 0; i < maxLength; i++)
            {
                // A missing part counts as "0", so "1.2" and "1.2.0" compare equal.
                string appPart = i >= m_cachedAppVersion.Length ? "0" : m_cachedAppVersion[i];
                string otherPart = i >= comparedVersion.Length ? "0" : comparedVersion[i];
                int appNumber, otherNumber;
                // Parts that both parse compare as integers, so 10 beats 9. Otherwise the raw
                // strings are compared, so "10" sorts before "9". A negative result means the app
                // version is lower.
                int result = int.TryParse(appPart, out appNumber) && int.TryParse(otherPart, out otherNumber)
                    ? appNumber.CompareTo(otherNumber)
                    : appPart.CompareTo(otherPart);
                if (result != 0)
                {
                    return result;
                }
            }

            return 0;
        }
    }
}
