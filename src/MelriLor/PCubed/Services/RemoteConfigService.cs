/*
 * Keeps a set of named remote config resources and saves their metadata in key-value storage, so
 * Start can restore the last known set while offline. RequestLatestConfig sends the local resource
 * versions to /app_config/get, rebuilds the resource map from the reply, saves it and then starts
 * payload downloads. DownloadConfigPayloads can also be called directly to load payloads for the
 * map already held. CheckLoadedStateAndNotify runs after each payload callback and once after the
 * downloads are started, and it reports completion once no resource is Pending.
 * m_configPayloadsLoaded limits that report to one per load cycle, and m_configUpdated records
 * whether the finished cycle followed a server fetch.
 */
using UnityEngine.Networking;
using System.Collections.Generic;
using Core = MelriLor.Core;

namespace MelriLor.PCubed.Services
{
    public class RemoteConfigService : OnlineService
    {
        /// <summary>
        /// Storage key for the serialised list of resource metadata, written after a server fetch
        /// and read back by LoadOfflineResources.
        /// </summary>
        private const string c_offlineResourcesKey = "pcub:rc:r";

        public RemoteConfigService()
        { }

        /// <summary>
        /// Sent as app_version_num. It stays 0 unless it is set before RequestLatestConfig.
        /// </summary>
        public int AppVersionForConfigs
        {
            get { return m_appVersionForConfigs; }
            set { m_appVersionForConfigs = value; }
        }

        public bool ConfigPayloadsLoaded
        {
            get { return m_configPayloadsLoaded; }
        }

        public bool ConfigLoadedFromServer
        {
            get { return m_configUpdated; }
        }

        public IDictionary<string,RemoteConfigResource> Resources
        {
            get{ return m_resources; }
        }

        public override void Start(IRequestManager requestManager, IOnlineServiceManager serviceManager)
        {
            base.Start(requestManager, serviceManager);

            m_configPayloadsLoaded = false;
            
            // Restores the last saved metadata, so resources exist before any server request.
            // Payloads are not loaded here.
            LoadOfflineResources();
        }

        /// <summary>
        /// Gets a RemoteConfig from the current Cache, will return null if there are currently no resouces with the given name loaded
        /// </summary>
        /// <param name="resourceName"></param>
        /// <returns></returns>
        public RemoteConfigResource GetResource(string resourceName)
        {
            RemoteConfigResource resource;

            if (!m_resources.TryGetValue(resourceName, out resource))
            {
                resource = null;
            }

            return resource;
        }

        /// <summary>
        /// Requests all payloads that have outdated/invalid payloads, using the latest version
        /// Callback is only called when all payloads are successfully attempted to be loaded
        /// </summary>
        /// <param name="onPayloadsRetrieved"></param>
        public AsyncPCubedOperation<bool> DownloadConfigPayloads(System.Action<bool> onPayloadsRetrieved = null)
        {
            // Clearing the flag lets CheckLoadedStateAndNotify report again for this cycle.
            // Passing online as false means this path never sets ConfigLoadedFromServer.
            m_configPayloadsLoaded = false;
            var op = new AsyncPCubedOperation<bool>(null);
            DownloadConfigPayloads(false, op, onPayloadsRetrieved);
            return op;
        }

        /// <summary>
        /// Removes references to any loaded payloads
        /// </summary>
        public void UnloadPayloads()
        {
            foreach (var resource in m_resources.Values)
            {
                resource.UnloadPayload();
            }
        }

        /// <summary>
        /// Request all the latest configs from the server
        /// </summary>
        /// <param name="forceGetAll">Optional to force fetch all configs even if all have matching versions</param>
        /// <param name="onConfigsRetrieved">Called when all file metadata are updated, resources may be downloading still</param>
        public AsyncPCubedOperation<bool> RequestLatestConfig(bool forceGetAll, System.Action<bool> onConfigsRetrieved = null )
        {
            // Both flags are reset, so status readers see this cycle as unfinished until its
            // payloads are reported.
            m_configUpdated = false;
            m_configPayloadsLoaded = false;
            Request req = new Request("/app_config/get");            
            req.RequiresSession = false;
            req.SetArgument("app_version_num", AppVersionForConfigs);
            // The platform argument is always "android", whatever platform the code runs on.
            req.SetArgument("platform", "android");

            // Without forceGetAll, a map from name to version is sent, for example {"ui": 3}. With
            // no resources loaded, that map is empty. With forceGetAll, no map is sent at all.
            if (false == forceGetAll)
            {
                Dictionary<string, object> versions = new Dictionary<string, object>();

                foreach (var resource in m_resources.Values)
                {
                    versions[resource.Name] = resource.Version;
                }
                req.SetArgument("resource_versions", versions);
            }

            var retreivedOp = new AsyncPCubedOperation<bool>(req);

            req.SetCompleteCallback((Request r) =>
            {
                OnConfigsRetreived(r, retreivedOp, onConfigsRetrieved); 
            });
            
            m_requestManager.SendRequest(req);
            
            return retreivedOp;
        }

        private void OnConfigsRetreived(Request req, AsyncPCubedOperation<bool> retreivedOp, System.Action<bool> onConfigsRetrieved )
        {            
            bool success = false;
            IList<object> resources;

            if (req.IsSuccessful && Helpers.TryGetTypedValue(req.ResponseData, "resources", out resources))
            {
                success = true;

                // This map replaces m_resources only after the loop, so any resource that is
                // missing from the reply is dropped from memory and from storage.
                Dictionary<string, RemoteConfigResource> updatedResources = new Dictionary<string, RemoteConfigResource>();

                var resourceDataTree = new List<IDictionary<string, object>>();

                for (int i = 0; i < resources.Count; i++)
                {
                    IDictionary<string, object> confDict = resources[i] as IDictionary<string, object>;

                    string resourceName = string.Empty;
                    if (confDict != null && Helpers.TryGetTypedValue(confDict, "resource_name", out resourceName))
                    {
                        RemoteConfigResource res;

                        // Existing resource objects are reused, so an updateOnly load can merge
                        // the new metadata into them.
                        if ( !m_resources.TryGetValue(resourceName, out res ) )
                        {
                            res = new RemoteConfigResource();
                        }

                        // A resource that fails to load is left out of both the new map and the
                        // saved list, and a debug break is triggered.
                        if (res.LoadFromDataTree(confDict, updateOnly: true))
                        {
                            updatedResources[res.Name] = res;

                            resourceDataTree.Add(res.ToDataTree());
                        }
                        else
                        {
                            Core.Debug.Break();
                        }
                    }

                    IDictionary<string,object> payloadItem;

                    // The payload entry is only logged. Payloads are downloaded separately by
                    // DownloadConfigPayloads.
                    if( confDict != null && Helpers.TryGetTypedValue( confDict, "payload", out payloadItem))
                    {
                        DKCLog.Log( "RemoteConfigLoading | DownloadedPayloadAlias: " + payloadItem["alias"] );
                    }
                }

                // The saved list holds only the resources that loaded successfully, which is
                // exactly what LoadOfflineResources reads back at the next Start.
                Core.Storage.KeyValueStorage.SetValue(c_offlineResourcesKey,(Core.Storage.Value)Core.JSON.Serialise(resourceDataTree, false, false));
                Core.Storage.KeyValueStorage.Flush();

                m_resources = updatedResources;
            }

            // The same operation and callback are passed on, so on success they complete only when
            // the payloads finish, not when the metadata arrives.
            if (success)
            {
                //If we collected our resource info, then download payloads
                DownloadConfigPayloads(true, retreivedOp, onConfigsRetrieved);
            }
            else
            {
                // On failure no downloads start, and the operation and callback both get false
                // straight away.
                retreivedOp.Complete(false);

                if (onConfigsRetrieved != null)
                {
                    onConfigsRetrieved(false);
                }
            }
        }

        private void DownloadConfigPayloads(bool online, AsyncPCubedOperation<bool> asyncOp, System.Action<bool> onPayloadsRetrieved = null)
        {
            //If no resources are outdated then we can just assume set the config loaded to be examined by status calls
            foreach (var resource in m_resources.Values)
            {
                DKCLog.Log( "RemoteConfigLoading | ResourceToDownload: " + resource.Name );
                // Each resource's download callback rechecks the overall state, whatever the
                // outcome of that single download.
                resource.DownloadPayload(false, (object context, UnityWebRequest www) =>
                {
                    CheckLoadedStateAndNotify(online, asyncOp, onPayloadsRetrieved);
                });
            }

            // This final check covers an empty resource map: with zero resources allFinished stays
            // true, and completion is reported at once. It also covers payloads that are already
            // finished.
            CheckLoadedStateAndNotify(online, asyncOp, onPayloadsRetrieved);
        }

        private void LoadOfflineResources()
        {
            // Clearing first means a repeated Start does not keep resources from an earlier load.
            m_resources.Clear();

            string offlineResources;

            if( Core.Storage.KeyValueStorage.TryGetValue(c_offlineResourcesKey, out offlineResources) )
            {
                IList<object> dataList = Core.JSON.Deserialise(offlineResources) as IList<object>;

                if(dataList != null )
                {
                    for(int i = 0; i < dataList.Count; i++)
                    {
                        var treeData = dataList[i] as IDictionary<string,object>;

                        if( treeData != null )
                        {
                            var resource = new RemoteConfigResource();

                            // Entries that fail to load are skipped. When two entries share a
                            // name, the later one wins.
                            if( resource.LoadFromDataTree(treeData,false) )
                            {
                                m_resources[resource.Name] = resource;
                            }
                        }
                    }
                }
            }
        }

        private void CheckLoadedStateAndNotify(bool isOnline, AsyncPCubedOperation<bool> payloadsAsyncOp, System.Action<bool> onPayloadsRetrieved)
        {
            // Once a cycle has been reported, every later call takes the else branch until the
            // flag is reset.
            if (m_configPayloadsLoaded == false)
            {
                bool allFinished = true;
                bool hasErrors = false;

                foreach (var resource in m_resources.Values)
                {
                    // Example: with states Loaded and Error, allFinished is true and hasErrors is
                    // true, so the operation and callback receive false.
                    allFinished &= resource.PayloadLoadedState != MelriLor.PCubed.Services.RemoteConfigResource.PayloadState.Pending;
                    hasErrors |= resource.PayloadLoadedState == MelriLor.PCubed.Services.RemoteConfigResource.PayloadState.Error;
                }

                if (allFinished)
                {
                    //Mark as updated if we've retrieved the resource form the server
                    if (isOnline)
                    {
                        m_configUpdated = true;
                    }

                    m_configPayloadsLoaded = true;

                    if( payloadsAsyncOp != null )
                    {
                        payloadsAsyncOp.Complete(!hasErrors);
                    }
                    
                    if (null != onPayloadsRetrieved)
                    {
                        onPayloadsRetrieved(!hasErrors);
                    }
                    
                }
            }
            else
            {
                // After the cycle has been reported, further calls complete the passed operation
                // with false and do not invoke the callback.
                if (payloadsAsyncOp != null)
                {
                    payloadsAsyncOp.Complete(false);
                }
            }
        }

        private int m_appVersionForConfigs;

        /// <summary>
        /// Exposed as ConfigLoadedFromServer. It is set only when a cycle that started from a
        /// server fetch finishes.
        /// </summary>
        private bool m_configUpdated;
        private bool m_configPayloadsLoaded;
        /// <summary>
        /// Keyed by resource name. After a successful fetch it is replaced wholesale by the rebuilt
        /// map.
        /// </summary>
        Dictionary<string, RemoteConfigResource> m_resources = new Dictionary<string, RemoteConfigResource>();

    }
}
