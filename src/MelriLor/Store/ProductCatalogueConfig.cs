/*
 * Feeds the store's product catalogue from remote config. On every ready-state change of the
 * PCubed manager on this object, it takes the remote config service and makes itself the
 * catalogue's downloader if both the service and the catalogue exist. Download asks for the latest
 * config and retries until a request succeeds, then parses the catalogue JSON and hands it to the
 * store catalogue.
 */
using MelriLor.Core;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MelriLor.Store
{
    [RequireComponent(typeof(PCubedManager))]
    public class ProductCatalogueConfig : Singleton<ProductCatalogueConfig>, IProductCatalogueDownloader
    {
        private PCubedManager m_pcubed;
        private RemoteConfigService m_remoteConfigService;
		public static string ProductCatalogueResourceName = "ProductCatalogueData";
        public bool UpdateRemoteConfigs = true;

        void Start()
        {
            m_pcubed = GetComponent<PCubedManager>();
            // The ready flag is ignored. Download uses m_remoteConfigService, so it must run only
            // after this handler has set it.
            m_pcubed.ReadyStateChanged += (PCubedManager pcubed, bool ready) => 
			{
				m_remoteConfigService = m_pcubed.GetService<RemoteConfigService>();
				if (m_remoteConfigService != null && StoreManager.Instance.Catalogue != null)
				{
					StoreManager.Instance.Catalogue.Downloader = this;
				}
			};
        }

        public IEnumerator Download()
        {
            if (UpdateRemoteConfigs)
            {
                bool updateCatalogue = true;
                var forceUpdateConfigs = false;
                // A forced request is made when nothing has come from the server yet or the
                // catalogue resource is missing.
                if (!m_remoteConfigService.ConfigLoadedFromServer) {
                    forceUpdateConfigs = true;
                }
                else {
                    var config = m_remoteConfigService.GetResource(ProductCatalogueResourceName);
                    if (config == null) {
                        forceUpdateConfigs = true;
                    }
                }


                if (updateCatalogue)
                {
                    // There is no retry limit, and each failure waits 60 seconds.
                    while (true)
                    {
                        var result = m_remoteConfigService.RequestLatestConfig(forceUpdateConfigs);
                        while (!result.IsComplete)
                        {
                            yield return null;
                        }

                        if (result.IsSuccessful)
                        {
                            break;
                        }
                        else
                        {
                            yield return new WaitForSeconds(60f);
                        }
                    }
                }
            }

            // This is also reached when UpdateRemoteConfigs is false, and then it uses whatever
            // config is already held.
            LoadCatalogueFromResource();
        }

        private void LoadCatalogueFromResource()
        {
            // This stays null unless the resource exists and its "catalogue" value parses to a
            // dictionary. Load is called either way.
            Dictionary<string, object> configData = null;
            var resource = m_remoteConfigService.GetResource(ProductCatalogueResourceName);
            if (resource != null)
            {
                var configString = resource.GetResourceValue("catalogue", string.Empty);
                if (!string.IsNullOrEmpty(configString))
                {
                    object configObj = Json.Deserialize(configString);
                    if (configObj != null)
                    {
                        configData = configObj as Dictionary<string, object>;
                    }
                }
            }

            MelriLor.Store.StoreManager.Instance.Catalogue.Load(configData);
        }
    }
}
