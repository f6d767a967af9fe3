/*
 * Wraps the remote config service taken from the PCubed manager; Initialise stores that manager
 * and sets the config version, so it must run before any other call. UpdateRemoteConfig and
 * GetCachedPayloads are coroutines that start a service request and wait for it. They then wait up
 * to five more seconds for the update callback, which clears a shared waiting flag and raises
 * OnRemoteConfigsUpdated. Resources are later fetched by name, and asset bundles are extracted
 * from their payloads.
 */
using System;
using System.Collections;
using MelriLor.PCubed.Services;
using UnityEngine;
using UnityEngine.Networking;

public class RemoteConfigManager : MonoBehaviour
{
    /// <summary>
    /// Extra wait, in seconds, for the update callback after the request operation itself finishes.
    /// </summary>
    private const float KRemoteConfigRequestTimedOutTimeSeconds = 5f;

    public Action OnRemoteConfigsUpdated;

    private MelriLor.PCubed.PCubedManager m_pcubedManager;

    /// <summary>
    /// Shared by both coroutines; set when a refresh starts and cleared by RemoteConfigsUpdated.
    /// </summary>
    private bool m_waitingForRemoteConfigsToUpdate = false;

    /// <summary>
    /// Serialized, so a value set in the inspector overrides the default of 9; it is sent to the
    /// service as the version configs are requested for.
    /// </summary>
    [SerializeField]
    private int m_remoteConfigVersion = 9;

    public int ConfigVersion { get {return m_remoteConfigVersion;} }

    public void Initialise(MelriLor.PCubed.PCubedManager pcubedManager)
    {
        m_pcubedManager = pcubedManager;
        RemoteConfigService remoteConfigService = m_pcubedManager.GetService<RemoteConfigService>();
        remoteConfigService.AppVersionForConfigs = m_remoteConfigVersion;
    }

    public void Shutdown()
    {
        // release AssetBundles downloaded
        RemoteConfigService remoteConfigService = m_pcubedManager.GetService<RemoteConfigService>();
        remoteConfigService.UnloadPayloads();
    }

    /// <summary>
    /// Passes forceRefresh to the service. The timeout uses Time.timeSinceLevelLoad and starts
    /// after request.Wait ends: a wait starting at 12.0 ends at the latest once the clock passes
    /// 17.0.
    /// </summary>
    public IEnumerator UpdateRemoteConfig(bool forceRefresh)
    {
        DKCLog.Log("RemoteConfigLoading | UpdateRemoteConfig RemoteConfigVersion: " + m_remoteConfigVersion);

        RemoteConfigService service = m_pcubedManager.GetService<RemoteConfigService>();

        MelriLor.PCubed.AsyncPCubedOperation<bool> request = service.RequestLatestConfig(forceRefresh, RemoteConfigsUpdated);
        m_waitingForRemoteConfigsToUpdate = true;

        yield return StartCoroutine(request.Wait());

        float timeSinceStarted = Time.timeSinceLevelLoad;

        yield return new WaitUntil(() => (!m_waitingForRemoteConfigsToUpdate || (Time.timeSinceLevelLoad - timeSinceStarted) > KRemoteConfigRequestTimedOutTimeSeconds));

        float timeElapsed = Time.timeSinceLevelLoad - timeSinceStarted;
        DKCLog.Log("RemoteConfigLoading | DownloadingRemoteConfigRequest: " + timeElapsed + "s / " + KRemoteConfigRequestTimedOutTimeSeconds + "s");
    }

    public IEnumerator GetCachedPayloads()
    {
        DKCLog.Log("RemoteConfigLoading | GetCachedPayloads RemoteConfigVersion: " + m_remoteConfigVersion);

        RemoteConfigService service = m_pcubedManager.GetService<RemoteConfigService>();

        MelriLor.PCubed.AsyncPCubedOperation<bool> request = service.DownloadConfigPayloads(RemoteConfigsUpdated);

        yield return StartCoroutine(request.Wait());

        float timeSinceStarted = Time.timeSinceLevelLoad;

        // Uses the flag set by an earlier UpdateRemoteConfig; when the flag is already false, this
        // wait ends at once.
        yield return new WaitUntil(() => (!m_waitingForRemoteConfigsToUpdate || (Time.timeSinceLevelLoad - timeSinceStarted) > KRemoteConfigRequestTimedOutTimeSeconds));

        float timeElapsed = Time.timeSinceLevelLoad - timeSinceStarted;
        DKCLog.Log("RemoteConfigLoading | DownloadingRemoteConfigRequest: " + timeElapsed + "s / " + KRemoteConfigRequestTimedOutTimeSeconds + "s");
    }


    /// <summary>
    /// Runs on completion whatever the success value, so the waiting coroutines resume after a
    /// failure as well.
    /// </summary>
    private void RemoteConfigsUpdated(bool success)
    {
        m_waitingForRemoteConfigsToUpdate = false;

        if (OnRemoteConfigsUpdated != null)
            OnRemoteConfigsUpdated();
    }

    public RemoteConfigResource GetRemoteResource(string resourceName)
    {
        RemoteConfigService remoteConfigService = m_pcubedManager.GetService<RemoteConfigService>();
        return remoteConfigService.GetResource(resourceName);
    }

    /// <summary>
    /// Returns null, with an optional warning, when the resource or its payload is missing.
    /// Otherwise it builds an AssetBundle from the payload and then unloads the payload, even when
    /// no bundle could be made.
    /// </summary>
    public AssetBundle GetRemoteAssetAndUnloadResource(string resourceName, bool showWarning = false)
    {
        RemoteConfigService remoteConfigService = m_pcubedManager.GetService<RemoteConfigService>();

        RemoteConfigResource remoteResource = remoteConfigService.GetResource(resourceName);
        if (remoteResource == null || remoteResource.Payload == null)
        {
            if (showWarning)
            {
                DKCLog.Warning("There is no remote asset with resource name: {0}", resourceName);
            }
            return null;
        }

        AssetBundle assetBundle = DownloadHandlerAssetBundle.GetContent(remoteResource.Payload);

        remoteResource.UnloadPayload();

        if (assetBundle == null)
        {
            DKCLog.Error("Failed to load remote asset with resource name: {0}", resourceName);
        }

        return assetBundle;
    }
}
