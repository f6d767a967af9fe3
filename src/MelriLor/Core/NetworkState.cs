using System;
using UnityEngine;

namespace MelriLor.Core
{
    /// <summary>
    /// Tracks whether the device can reach the internet, from the engine's reachability, and
    /// raises NetworkStateChanged when that changes. The state is read again every frame.
    /// </summary>
    public class NetworkState : SingletonBehaviour<NetworkState>
    {
        public enum Status
        {
            Offline,
            Online
        }

        /// <summary>
        /// Raised with the new status each time it changes.
        /// </summary>
        public static event Action<Status> NetworkStateChanged;

        /// <summary>
        /// The status as last read; the first access creates the tracker.
        /// </summary>
        public static Status CurrentState
        {
            get { return Instance.m_currentState; }
        }

        private Status m_currentState;

        /// <summary>
        /// Reads the reachability now instead of waiting for the next frame, raising
        /// NetworkStateChanged if it changed.
        /// </summary>
        public void ForceRefreshNetworkState()
        {
            Status status = ReadStatus();
            if (status != m_currentState)
            {
                m_currentState = status;
                if (NetworkStateChanged != null)
                {
                    NetworkStateChanged(status);
                }
            }
        }

        private void Awake()
        {
            m_currentState = ReadStatus();
        }

        private void Update()
        {
            ForceRefreshNetworkState();
        }

        private static Status ReadStatus()
        {
            return UnityEngine.Application.internetReachability == NetworkReachability.NotReachable ? Status.Offline : Status.Online;
        }
    }
}
