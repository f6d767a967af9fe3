/*
 * Holds the configured funnel definitions and one shared version number as a Unity asset. It also
 * tracks how far each funnel has progressed. Lookups return only the first enabled definition of a
 * type. LoadPrefs can switch Boot funnels on or off from PlayerPrefs. A non-repeatable funnel
 * keeps its index in key-value storage under a key built from its type name. A repeatable funnel
 * keeps its index only in memory.
 */
using MelriLor.Core.Storage;
using System;
using UnityEngine;

public class FunnelData : ScriptableObject
{
    /// <summary>
    /// This prefix is joined with FunnelType.ToString() to form the storage key. All non-repeatable
    /// definitions of the same type therefore share one stored index.
    /// </summary>
    private const string FUNNELS_INITIALISED = "str:fnl";

    [SerializeField]
    private FunnelDefintion[] m_funnelDefinitions;

    [SerializeField]
    private int m_version = 1;

    public int Version
    {
        get
        {
            return m_version;
        }
    }

    public FunnelDefintion[] FunnelDefinitions
    {
        get
        {
            return m_funnelDefinitions;
        }
    }

    /// <summary>
    /// This is a linear scan that returns the first match that is also enabled. Disabled
    /// definitions are invisible here, and null comes back when none match.
    /// </summary>
    public FunnelDefintion GetFunnelDefinition(FunnelType type)
    {
        for (int i = 0; i < m_funnelDefinitions.Length; i++)
        {
            if (m_funnelDefinitions[i].Type == type && m_funnelDefinitions[i].Enabled)
                return m_funnelDefinitions[i];
        }

        return null;
    }

    public void LoadPrefs()
    {
        // If the key is missing, it defaults to 1 (enabled). Any non-zero stored value counts as
        // enabled, and only 0 disables.
        var bootEnabled = PlayerPrefs.GetInt("EnableFunnel.Boot", 1) == 0 ? false : true;
        for (var i = 0; i < m_funnelDefinitions.Length; ++i)
        {
            if(m_funnelDefinitions[i].Type == FunnelType.Boot)
            {
                // Every Boot definition gets the same flag. This writes to the asset's in-memory
                // data for as long as it stays loaded.
                m_funnelDefinitions[i].Enabled = bootEnabled;
            }
        }
    }

    [Serializable]
    public class FunnelDefintion
    {
        [SerializeField]
        private FunnelType m_type;
        [SerializeField]
        private bool m_enabled;
        [SerializeField]
        private bool m_repeatable;
        [SerializeField]
        private string m_id = string.Empty;
        [SerializeField]
        [HideInInspector]
        private int m_version = 1;

        /// <summary>
        /// Without SerializeField this private field is not saved with the asset. It starts at -1
        /// whenever the object is loaded.
        /// </summary>
        private int m_currentFunnelIndex = -1;

        public FunnelType Type
        {
            get
            {
                return m_type;
            }
        }

        public string ID
        {
            get
            {
                return m_id;
            }
        }

        [Obsolete("All funnels are the same version. Use version field/property in FunnelData")]
        public int Version
        {
            get
            {
                return m_version;
            }

            set
            {
                m_version = value;
            }
        }

        public bool Enabled
        {
            get
            {
                return m_enabled;
            }

            set
            {
                m_enabled = value;
            }
        }

        public bool Repeatable
        {
            get
            {
                return m_repeatable;
            }
        }

        public int CurrentFunnelIndex
        {
            get
            {
                // A repeatable funnel's progress lives only in memory, so it is not persisted
                // between sessions.
                if (m_repeatable)
                    return m_currentFunnelIndex;

                int currIndex = 0;
                // A missing key yields -1, the same value an unstarted repeatable funnel reports.
                if (!KeyValueStorage.TryGetValue(FUNNELS_INITIALISED + m_type.ToString(), out currIndex))
                    return -1; // active funnel never seen i.e. uninitialised

                return currIndex;
            }

            set
            {
                if (m_repeatable)
                    m_currentFunnelIndex = value;
                else
                    KeyValueStorage.SetValue(FUNNELS_INITIALISED + m_type.ToString(), value);
            }
        }
    }
    /// <summary>
    /// Member names become part of storage keys through ToString(). Renaming a member orphans its
    /// saved index. Unity stores enum fields in assets as integers, so inserting or reordering
    /// members changes which type existing assets refer to.
    /// </summary>
    public enum FunnelType
    {
        NUF,
        RoomsUnlocked,
        Prestiges,
        Monsters,
        EnableNotifications,
        Monetization,
        Social,
        RateGame,
        IVI,
        FirstTimeOffer,
        Traps,
        Spellcards,
        LTEAcquire,
        LTEFOMO,
        DailyLogins,
        AutoTap,
        Subscription,
        MonthlyCard,
        Boot
    };
}
