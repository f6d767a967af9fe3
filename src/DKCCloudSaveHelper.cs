/*
 * Keeps a local profile in step with a cloud save through Google Play Games services and settles
 * conflicts between local and server copies. Initialise must run first and only finishes its setup
 * when those services are available. Update then checks a real-time timer each frame and saves
 * every six minutes, and resuming from pause saves at once. While a conflict is being resolved,
 * saving is blocked. The chosen profile is imported into key-value storage, the profile is
 * reloaded and a fresh online login is forced.
 */
using System.Collections;
using MelriLor.CloudSave;
using MelriLor.Core;
using MelriLor.Core.Storage;
using MelriLor.Social;
using UnityEngine;

public class DKCCloudSaveHelper : SingletonInstance<DKCCloudSaveHelper>
{
    /// <summary>
    /// Seconds of real time between automatic saves. Time.realtimeSinceStartup keeps counting while
    /// Time.timeScale is zero, so pausing gameplay does not delay a save.
    /// </summary>
    private const float AUTO_SAVE_FREQUENCY = 360f;

    /// <summary>
    /// Set to true only at the end of Initialise, on the path where Google Play Games services are
    /// available. Until then AttemptSaveNow returns at once.
    /// </summary>
    private bool m_isInitialised = false;
    private CloudConflict m_currentConflict;
    /// <summary>
    /// A value of -1 means there is no timing baseline yet, and AttemptSaveNow skips its interval
    /// check while the value is negative. Every save, and every deferral of a save, resets it to
    /// the current real time.
    /// </summary>
    private float m_lastCloudSaveSyncTime = -1f;

    /// <summary>
    /// Not null only between ShowConflictResolution and the moment a profile is chosen.
    /// </summary>
    public CloudConflict CurrentConflict
    {
        get
        {
            return m_currentConflict;
        }
    }

    public IEnumerator Initialise()
    {
        var restrictionsManager = ManagerCollection.Get<RestrictionsManager>();
        // If the services are unavailable, the coroutine yields one frame and stops. Nothing is
        // subscribed and the helper stays uninitialised, so no cloud saves happen for the rest of
        // the session.
        if (!restrictionsManager.IsGooglePlayGamesServicesAvailable)
        {
            yield return null;
            yield break;
        }

        // This subscribes before CloudSaveManager exists. That is harmless, because SaveToCloud
        // returns when CloudSaveManager.HasInstance is false.
        MelriLor.Core.Application.ApplicationPaused += OnApplicationPaused;

        CloudSaveManager.InitialiseInstance(new DKCCloudSaveFactory());
        CloudSaveManager.Platform.OnCloudConflictResolved += OnCloudConflictResolved;
        CloudSaveManager.Platform.OnCloudSaveChanged += OnCloudSaveChanged;

        // The cloud copy is loaded only for an authenticated user. Its result is yielded before
        // the timer and flag are set, so automatic saving cannot begin during the load.
        if (UnityEngine.Social.localUser.authenticated)
        {
            yield return CloudSaveManager.Platform.Load();
        }

        // Starting the timer here makes the first automatic save come 360 s after initialisation
        // rather than on the next frame.
        m_lastCloudSaveSyncTime = Time.realtimeSinceStartup;
        m_isInitialised = true;
        yield return null;
    }

    #region CloudConflict
    public void ShowConflictResolution(CloudProfile localProfile, CloudProfile serverProfile, System.Action<CloudProfile> onSelectedCallback)
    {
        // The wrapper clears m_currentConflict before calling the caller's callback. As a result,
        // CurrentConflict is already null inside that callback, and the callback may start a new
        // conflict without it being overwritten.
        m_currentConflict = new CloudConflict(localProfile, serverProfile, (selected) =>
        {
            m_currentConflict = null;
            onSelectedCallback(selected);
        });

        var sceneTransitionManager = ManagerCollection.Get<SceneTransitionManager>();
        sceneTransitionManager.ShowPopup(PopupType.CloudConflict);
    }

    private void OnCloudConflictResolved(CloudProfile saveData)
    {
        DKCLog.Log("DKCCloudSaveHelper.OnCloudConflictResolved (loading profile: " + saveData + ")");
        long currentPCubedId  = 0;

        if (!saveData.IsLocal)
        {
            // The current PCubed ID must be read before Import, because Import replaces the stored
            // key-value data that the second read uses.
            currentPCubedId = AppServer.PCubedLoginRequest.LoadPCubedId(AppServer.PCubedLoginRequest.PCubedIDSource.Any);
        }

        KeyValueStorage.Instance.Import(saveData.ProfileSaveData);

        if (!saveData.IsLocal)
        {
            // The cutoff is raised only when a server profile replaces the local one.
            KeyValueStorage.BumpSaveVersionVerificationMinCutoff();
        }

        Profile.Instance.Load();

        if (!saveData.IsLocal)
        {
            long newPCubedId = AppServer.PCubedLoginRequest.LoadPCubedId(AppServer.PCubedLoginRequest.PCubedIDSource.KVS);

            // Example: if the ID was 42 before import and the imported data holds 7, all
            // PlayerPrefs are deleted. If the imported data holds 0, or also holds 42, PlayerPrefs
            // are kept.
            if (currentPCubedId != newPCubedId && newPCubedId != 0)
            {
                UnityEngine.PlayerPrefs.DeleteAll();
            }
        }	
        // This runs for both local and server choices, so the online session always restarts
        // against the selected profile.
        ManagerCollection.Get<OnlineServiceManager>().ForceNewLogin();
    }

    private void OnCloudSaveChanged()
    {
        App.SetPCubedIdTracker();
    }
    #endregion CloudConflict

    private void Update()
    {
        AttemptSaveNow();
    }

    public void AttemptSaveNow(bool forceNow = false)
    {
        if (!m_isInitialised)
            return;

        // Resetting the timer while blocked means the next automatic save comes a full 360 s after
        // the block clears, not the moment it clears.
        if (!CloudSaveManager.HasInstance || (CloudSaveManager.HasInstance && CloudSaveManager.Platform.IsResolvingConflict))
        {
            // Cloud save not initialised or is currently resolving conflict
            m_lastCloudSaveSyncTime = Time.realtimeSinceStartup;
            return;
        }

        if (m_lastCloudSaveSyncTime >= 0)
        {
            // Example: with the last sync at 100 s, the check fails at 455 s (355 elapsed) and
            // passes at 461 s (361 elapsed). forceNow skips only this interval test, not the
            // initialisation or conflict gates above.
            if (Time.realtimeSinceStartup - m_lastCloudSaveSyncTime > AUTO_SAVE_FREQUENCY || forceNow)
            {
                DKCLog.Log("DKCCloudSaveHelper::AttemptSaveNow Time: {0}/{1}, IsForced: {2}", Time.realtimeSinceStartup - m_lastCloudSaveSyncTime, AUTO_SAVE_FREQUENCY, forceNow);
                // The journal is compacted before SaveCurrent, so the compacted storage is what
                // gets written.
                KeyValueStorage.Instance.CompactJournal();
                SaveToCloud();
            }
        }
    }

    private void SaveToCloud()
    {
        DKCLog.Log("DKCCloudSaveHelper::SaveToCloud");
        // The conflict gate is checked again here because OnApplicationPaused calls this directly,
        // without AttemptSaveNow's checks. When the save is skipped, the timer is left unchanged.
        if (!CloudSaveManager.HasInstance || (CloudSaveManager.HasInstance && CloudSaveManager.Platform.IsResolvingConflict))
            return;

        DKCLog.Log("DKCCloudSaveHelper::SaveToCloud attempting save");
        CloudSaveManager.Platform.SaveCurrent();
        // The timer restarts once SaveCurrent has been called. The shown code does not check
        // whether the save succeeded.
        m_lastCloudSaveSyncTime = Time.realtimeSinceStartup;
    }

    private void OnApplicationPaused(bool paused)
    {
        DKCLog.Log("DKCCloudSaveHelper::OnApplicationPaused isPaused: {0}", paused);
        bool isResume = paused == false;

        // A save happens only on resume with the profile enabled. Every path restarts the timer,
        // so the next automatic save comes 360 s after any pause or resume.
        if (isResume && Profile.Instance.IsEnabled)
        {
            // Throttle re-save on resume.
            SaveToCloud();
            m_lastCloudSaveSyncTime = Time.realtimeSinceStartup;
        }
        else
        {
            m_lastCloudSaveSyncTime = Time.realtimeSinceStartup;
        }
    }

    ///////////////////////////////////////////////////////////////////////////////////////// class CloudConflict
    #region Nested Types

    public class CloudConflict
    {
        /// <summary>
        /// An immutable record of one pending conflict: both candidate profiles and the callback
        /// that receives the chosen one. ShowConflictResolution builds it with a callback that also
        /// clears the helper's reference.
        /// </summary>
        public CloudConflict(CloudProfile localProfile, CloudProfile serverProfile, System.Action<CloudProfile> onSelectedCallback)
        {
            LocalProfile = localProfile;
            ServerProfile = serverProfile;
            OnSelectedCallback = onSelectedCallback;
        }

        public CloudProfile LocalProfile { get; private set; }
        public CloudProfile ServerProfile { get; private set; }
        public System.Action<CloudProfile> OnSelectedCallback { get; private set; }
    }
    #endregion
}
