/*
 * Keeps the store's product list, a ScriptableObject, in step with cached key-value storage and
 * with downloaded catalogue definitions. Start hooks the pause and network events, rebuilds
 * products from cached "st:p:" keys, initialises them and, when online, asks the Downloader for a
 * fresh definition. Load applies a definition dictionary: it disables every product, then creates,
 * replaces, re-enables or drops products by identifier and class, persists the verify-purchases
 * flag and raises CatalogueUpdated or CatalogueUpdateFailed. m_updatingCatalogue and m_loaded gate
 * UpdateCatalogue, so it starts no download while one is pending or after a successful load unless
 * forced. State goes from Defaults to Cached in LoadCatalogue and to Latest in Load. The lookups
 * are linear scans of Products that return the first match.
 */
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using MelriLor.Core.Storage;
using MelriLor.Core.Collections;
using MelriLor.Analytics;
using MelriLor.Core;
using StringDictionary = System.Collections.Generic.IDictionary<string, object>;

namespace MelriLor.Store
{
    public class ProductCatalogue : ScriptableObject
    {
        /// <summary>
        /// Load rejects a definition whose "version" differs from this, and Export writes it out.
        /// </summary>
        public static int Version = 7;
        public enum CatalogueState
        {
            Defaults,
            Cached,
            OutOfDate,
            Latest
        }        

        /// <summary>
        /// OnDisable resets this to Defaults, and State gates network-triggered updates.
        /// </summary>
        public CatalogueState State = CatalogueState.Defaults;
        public List<StoreProduct> Products = new List<StoreProduct>();
        /// <summary>
        /// LoadCatalogue overwrites this from storage, and Load overwrites it from a definition and
        /// persists it under VerifyPurchaseKey.
        /// </summary>
        public bool VerifyPurchases = true;
        
        private IProductCatalogueDownloader m_downloader = null;
        private static string VerifyPurchaseKey = "st:vp";

        public event System.Action CatalogueUpdated;
        public event System.Action CatalogueUpdateFailed;

        /// <summary>
        /// UpdateCatalogue sets this when it starts a download, and Load clears it as its first
        /// step.
        /// </summary>
        private bool m_updatingCatalogue = false;
        /// <summary>
        /// Set by a successful Load, after which UpdateCatalogue does nothing until it is called
        /// with forceUpdate.
        /// </summary>
        private bool m_loaded = false;

        public IProductCatalogueDownloader Downloader
        {
            get
            {
                return m_downloader;
            }
            set
            {
                // Assigning a non-null downloader starts a download at once on StoreManager,
                // without going through UpdateCatalogue's checks.
                m_downloader = value;
                if (m_downloader != null)
                {
                    StoreManager.Instance.StartCoroutine(m_downloader.Download());
                }
            }
        }

        #region ScriptableObject
        private void OnDisable()
        {
            // Resetting on disable means a reloaded asset doesn't report Latest before it has
            // loaded again.
            State = CatalogueState.Defaults;
        }
        private void OnEnable()
        {

        }
        #endregion

        public void Start()
        {
            // Each call adds another handler to these events, so Start is meant to run once.
            MelriLor.Core.Application.ApplicationPaused += OnApplicationPaused;
            NetworkState.NetworkStateChanged += OnNetworkStateChanged;

            // Get the local copy
            LoadCatalogue();

            // Initialize the local products
            for ( int nProduct = 0; nProduct < Products.Count; nProduct++ )
            {
                // This runs after LoadCatalogue so that products created from cached keys are
                // initialised too.
                Products[ nProduct ].Initialise();
            }

            Log.Debug("ProductCatalogue: Loaded");

            // If we're online, try to update
            if (NetworkState.CurrentState == NetworkState.Status.Online)
            {
                // If no download starts here (offline, no Downloader, or already loaded),
                // CatalogueUpdateFailed fires straight away below so listeners are not left
                // waiting.
                UpdateCatalogue();
            }

            // If we couldn't get a download, callback
            if (!m_updatingCatalogue && CatalogueUpdateFailed != null)
            {
                // Callback straight away
                CatalogueUpdateFailed();
            }
        }

        public void UpdateCatalogue(bool forceUpdate = false)
        {
            // Clearing m_loaded is what lets a catalogue that has already loaded download again.
            if (forceUpdate)
            {
                m_loaded = false;
            }

            // Update the products
            if (!m_updatingCatalogue && !m_loaded && Downloader != null)
            {
                // A ScriptableObject has no StartCoroutine, so the download runs on StoreManager's
                // instance.
                StoreManager.Instance.StartCoroutine(Downloader.Download());
                m_updatingCatalogue = true;
            }
        }

        // Event callbacks
        private void OnApplicationPaused(bool paused)
        {
            // On resume this asks for an update, which does nothing once a load has succeeded.
            if (paused == false)
            {
                UpdateCatalogue();
            }
        }
        private void OnNetworkStateChanged(NetworkState.Status status)
        {
            // Coming online triggers an update only while the catalogue is not Latest.
            if (State != CatalogueState.Latest)
            {
                if (status == NetworkState.Status.Online)
                {
                    UpdateCatalogue();
                }
            }
        }

        // Easy accessor
        public StoreProduct this[string productIdentifier]
        {
            get
            {
                // Null entries are skipped, and it returns null when no identifier matches. The
                // setter does nothing.
                foreach (StoreProduct product in Products)
                {
                    if (product != null && product.Identifier == productIdentifier)
                    {
                        return product;
                    }
                }

                return null;
            }
            private set { }
        }

        public StoreProduct this[int index]
        {
            get
            {
                // This indexes the list directly, so an index out of range throws.
                return Products[index];
            }
            private set { }
        }

        public string GetBundleNameFromPurchaseProductIdentifier( string productIdentifier )
        {
            foreach ( StoreProduct product in Products )
            {
                // Returns the Name of the first Purchasing entry, across all products, whose
                // ProductIdentifier matches, or null if none does.
                foreach ( Purchasing purchasing in product.ProductPurchasing )
                {
                    if ( purchasing.ProductIdentifier == productIdentifier )
                    {
                        return ( purchasing.Name );
                    }
                }
            }

            return ( null );
        }

        public StoreProduct GetProductFromPurchaseProductIdentifier( string productIdentifier )
        {
            foreach ( StoreProduct product in Products )
            {
                // Same search as above, but it returns the owning product instead of the
                // purchasing name.
                foreach ( Purchasing purchasing in product.ProductPurchasing )
                {
                    if ( purchasing.ProductIdentifier == productIdentifier )
                    {
                        return ( product );
                    }
                }
            }

            return ( null );
        }

        public bool ContainsProduct(string identifier)
        {
            return false;
        }

        public bool TryGetProduct(string identifier, out StoreProduct product)
        {
            // First non-null product with an equal Identifier wins, and on a miss product is set
            // to null.
            foreach (StoreProduct _product in Products)
            {
                if (_product != null && _product.Identifier == identifier)
                {
                    product = _product;
                    return true;
                }
            }

            product = null;
            return false;
        }

        // Returns a list of every store identifier used by this catalogue
        public List<Purchasing> StoreIdentifiers
        {
            get
            {
                // A new list is built on every get, with the ProductPurchasing entries of each
                // non-null product in list order.
                List<Purchasing> ids = new List<Purchasing>();
                foreach (StoreProduct account in Products)
                {
                    // If product's don't have a purchasable instance,
                    // we don't need a id
                    if (account == null)
                    {
                        continue;
                    }

                    // Fetch the ids for this product
                    ids.AddRange(account.ProductPurchasing);
                }
                return ids;
            }
        }

        public void RestoreDefaults()
        {
            // Clear locally cached products
            ICollection<string> keys = KeyValueStorage.GetKeySpace().Keys;
            // Only storage and State are reset here: Products keeps its entries, and the cached
            // "st:p:" keys are the ones LoadCatalogue rebuilds from.
            foreach (string key in keys)
            {
                if (key.StartsWith("st:p:"))
                {
                    KeyValueStorage.Remove(key);
                }
            }

            // Clear the purchase verification setting
            KeyValueStorage.Remove(VerifyPurchaseKey);

            // Products stay in memory, but the state no longer claims a cache or a download.
            State = CatalogueState.Defaults;
        }

        public Dictionary<string, object> Export()
        {
            // The keys written here ("verifyPurchases", "products", "version") are the ones Load
            // reads, so an export can be fed back to Load.
            Dictionary<string, object> jsonExport = new Dictionary<string, object>();

            // Organise the arrays
            List<object> productDefinitions = new List<object>();
            foreach (StoreProduct account in Products)
            {
                // Export the purchasing for a given platform
                Dictionary<string, object> productDefinition = account.Save();

                // Add to the array
                productDefinitions.Add(productDefinition);
            }

            jsonExport["verifyPurchases"] = VerifyPurchases;
            jsonExport["products"] = productDefinitions;
            jsonExport["version"] = Version;

            return jsonExport;
        }

        public bool Load(StringDictionary catalogueDefinition)
        {
            // Cleared before any check, so a failed load still lets UpdateCatalogue start a new
            // download.
            m_updatingCatalogue = false;

            if (catalogueDefinition == null)
            {
                Log.Debug("ProductCatalogue: load failed, no catalgue definition");
                if (CatalogueUpdateFailed != null)
                {
                    CatalogueUpdateFailed();
                }
                return false;
            }

            object versionObject;
            if (catalogueDefinition.TryGetValue("version", out versionObject))
            {
                // A definition with no "version" key skips the check. With "version": 6 against
                // Version 7, the catalogue is ignored and the failure event fires.
                long versionLong = (long)versionObject;
                if (versionLong != Version)
                {
                    Log.Debug("ProductCatalogue: load failed, version mismatch - catalogue ignored");
                    if (CatalogueUpdateFailed != null)
                    {
                        CatalogueUpdateFailed();
                    }
                    return false;
                }
            }

            // Products that the definition doesn't mention stay in the list but disabled. If a
            // later check fails, every product is left disabled.
            foreach (StoreProduct acct in Products)
            {
                acct.Enabled = false;
            }

            if (catalogueDefinition.ContainsKey("verifyPurchases"))
            {
                // Storage is written only when the value changes, and the Flush near the end
                // commits it.
                bool verifyPurchase = (bool)catalogueDefinition["verifyPurchases"];
                if (VerifyPurchases != verifyPurchase)
                {
                    VerifyPurchases = verifyPurchase;
                    KeyValueStorage.SetValue(VerifyPurchaseKey, VerifyPurchases);
                }
            }

            if (!catalogueDefinition.ContainsKey("products"))
            {
                Log.Debug("ProductCatalogue: cant find products");
                if (CatalogueUpdateFailed != null)
                {
                    CatalogueUpdateFailed();
                }
                return false;
            }

            // A "products" value that is not a List<object> fails the whole load.
            List<object> productDefinitions = catalogueDefinition["products"] as List<object>;

            if (productDefinitions == null)
            {
                Log.Debug("ProductCatalogue: load failed, productDefinitions is not returning the correct object");
                if (CatalogueUpdateFailed != null)
                {
                    CatalogueUpdateFailed();
                }
                return false;
            }

            foreach (object entryObj in productDefinitions)
            {
                // Entries that are not dictionaries, or that lack an "identifier", are skipped
                // without failing the load.
                Dictionary<string, object> productDefinition = entryObj as Dictionary<string, object>;
                if (productDefinition == null)
                {
                    continue;
                }

                object identifierObject;
                if (!productDefinition.TryGetValue("identifier", out identifierObject))
                {
                    continue;
                }

                string identifier = identifierObject as string;

                object classObject = null;
                // A definition without "class" creates a plain StoreProduct.
                string productClass = "StoreProduct";

                if (productDefinition.TryGetValue("class", out classObject))
                {
                    productClass = classObject as string;
                }

                StoreProduct product = null;
                TryGetProduct(identifier, out product);
                if (product == null)
                {
                    // CreateInstance works from the type name, and a name that isn't a
                    // StoreProduct type gives null, so the entry is skipped.
                    product = ScriptableObject.CreateInstance(productClass) as StoreProduct;
                    if (product == null)
                    {
                        continue;
                    }
                    product.Construct(identifier);
                    Products.Add(product);
                }
                else if(product.GetType().Name != productClass)
                {
                    // An existing product whose runtime type name differs from the definition's
                    // class is swapped for a new instance of that class, which is added to the end
                    // of the list.
                    StoreProduct newProduct = ScriptableObject.CreateInstance(productClass) as StoreProduct;
                    if (newProduct == null)
                    {
                        continue;
                    }
                    newProduct.Construct(identifier);
                    Products.Add(newProduct);
                    Products.Remove(product);
                    product = newProduct;
                }

                // A product that fails to load is removed, even one created just above.
                if (product.Load(productDefinition))
                {
                    product.Enabled = true;
                }
                else
                {
                    Products.Remove(product);
                }
            }
                
            // Flush commits the verify-purchases value written above.
            KeyValueStorage.Flush();
            // Reaching Latest with m_loaded set stops network and resume events from starting
            // further downloads.
            State = CatalogueState.Latest;
            Log.Debug("ProductCatalogue: Updated");
            m_loaded = true;
            if (CatalogueUpdated != null)
            {
                CatalogueUpdated();
            }
            return true;
        }

        private void LoadCatalogue()
        {
            // Rebuilds products from cached "st:p:" entries. Only the stored identifier is read
            // here, and unknown identifiers become plain StoreProduct instances.
            ReadOnlyDictionary<string, KeyValue> keyspace = KeyValueStorage.GetKeySpace();
            ICollection<string> keys = keyspace.Keys;
            foreach (string key in keys)
            {
                KeyValue value;
                if (key.StartsWith("st:p:")
                    && keyspace.TryGetValue(key, out value))
                {
                    DictionaryValue definition = value as DictionaryValue;
                    if(definition == null)
                    {
                        continue;
                    }

                    Value identifierValue;
                    if (!definition.TryGetValue(StoreProduct.IdentifierKey, out identifierValue))
                    {
                        continue;
                    }

                    string productIdentifier = identifierValue.ToString();
                    StoreProduct product = Products.Find(x => x.Identifier == productIdentifier);
                    if (product == null)
                    {
                        string productClass = "StoreProduct";
                        product = ScriptableObject.CreateInstance(productClass) as StoreProduct;
                        Products.Add(product);
                    }
                    // Construct runs for both existing and newly created products.
                    product.Construct(productIdentifier);                    
                }
            }

            // The stored value wins, and the current VerifyPurchases is used when nothing has been
            // saved.
            VerifyPurchases = (bool)KeyValueStorage.GetValue(VerifyPurchaseKey, VerifyPurchases);
            
            // Cached marks that storage was read, which still lets network changes trigger an
            // update.
            State = CatalogueState.Cached;
        }
    }
}
