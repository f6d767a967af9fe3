/*
 * Keeps the store's active sales in step with server-side messages. When a login produces an
 * authenticated user, or the app resumes with one, it asks the messaging service to refresh. On
 * success it rebuilds the sale list: every previously known sale is disabled on the StoreManager,
 * then each sale message is parsed and enabled. The Sales dictionary is the state shared between
 * refreshes, and it is what lets the next rebuild switch off sales that are no longer sent.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using MelriLor.Core;
using MelriLor.Core.Collections;
using MelriLor.PCubed;
using MelriLor.PCubed.Services;

namespace MelriLor.Store
{
    /// <summary>
    /// Contains information regarding the sale. This includes the name of the sale, the date it expires, and the payload (if any)
    /// </summary>
    public class SaleInformation
    {
        /// <summary>
        /// Taken from the name field of the sale JSON, and also the key under which the sale is
        /// stored in StoreMessaging.Sales.
        /// </summary>
        public string Name;

        public List<string> ProductsIdentifiers = new List<string>();
        public long Priority;
        /// <summary>
        /// Set in UTC from the message's expiry time, counted in seconds since the Unix epoch.
        /// </summary>
        public DateTime Expires;

        public PayloadDescription Payload;
        /// <summary>
        /// Holds the whole data dictionary of the source message, including the raw sale JSON
        /// string.
        /// </summary>
        public System.Collections.Generic.IDictionary<string, object> Data;
    }

    [RequireComponent(typeof(PCubedManager))]
    public class StoreMessaging : Singleton<StoreMessaging>
    {
        private PCubedManager m_pcubed;
        private MessagingService m_messaging;

        // Initialise Dictionary key
        private const string SaleDataKey = "sale";
        private const string MessageNameKey = "name";
        private const string PriorityKey = "priority";
        private const string ProductIdentifiersKey = "productsIdentifiers";
        private const string PayloadKey = "payload";

        public bool RefreshMessagesOnLogin = true;
        public bool RefreshMessagesOnResume = true;

        // Keep a local list of what's in our sales so we can refresh on resume properly.
        // We need to keep track of this so we can enable/disable the correct contents
        // (i.e. if a sale disappears because it has expired while the game is running).
        public Dictionary<string, SaleInformation> Sales = new Dictionary<string, SaleInformation>();

        void Start()
        {
            // RequireComponent makes Unity add this component alongside. When the component is
            // found, the handler subscribes to login changes so that a later authenticated login
            // triggers a refresh.
            m_pcubed = GetComponent<PCubedManager>();
            if (m_pcubed != null)
            {
                m_pcubed.GetService<UserService>().LoginChanged += OnLoginChanged;
            }
        }

        void OnApplicationPause(bool paused)
        {
            // A paused value of false means the app is resuming, and a refresh also needs an
            // authenticated current user.
            if (RefreshMessagesOnResume && paused == false)
            {
                if (m_pcubed && m_pcubed.GetService<UserService>().IsCurrentUserAuthenticated)
                {
                    m_messaging = m_pcubed.GetService<MessagingService>();
                    if (m_messaging != null)
                    {
                        m_messaging.RefreshMessages(OnMessagesReceived);
                    }
                }
            }
        }

        void OnLoginChanged(PCubed.User user)
        {
            if (RefreshMessagesOnLogin && user != null && user.IsAuthenticated)
            {
                m_messaging = m_pcubed.GetService<MessagingService>();
                if (m_messaging != null)
                {
                    m_messaging.RefreshMessages(OnMessagesReceived);
                }
            }
        }

        public SaleInformation ProcessSaleMessage(Message saleMessage)
        {
            // The sale itself is a JSON string stored under the sale key of the message data. A
            // missing or empty string returns null, and so does JSON without a name.
            string jsonSaleData = saleMessage.Data[SaleDataKey] as string;
            if (string.IsNullOrEmpty(jsonSaleData))
            {
                return null;
            }

            Dictionary<string, object> sale = JSON.Deserialise(jsonSaleData) as Dictionary<string, object>;
            if (sale.ContainsKey(MessageNameKey) == false)
            {
                return null;
            }
            SaleInformation saleInformation = new SaleInformation();
            saleInformation.Name = sale[MessageNameKey] as string;
            if (sale.ContainsKey(PriorityKey))
            {
                // The cast unboxes the deserialised value directly, so this expects the priority
                // to be boxed as a long.
                saleInformation.Priority = (long)sale[PriorityKey];
            }
            // For example, an ExpiryTime of 3600 gives the epoch plus one hour.
            saleInformation.Expires = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc).AddSeconds(saleMessage.ExpiryTime);

            object payloadObject = null;
            // The payload is read from the message data, not from the sale JSON, and it is kept
            // only when it is a dictionary.
            if (saleMessage.Data.TryGetValue(PayloadKey, out payloadObject))
            {
                IDictionary<string, object> payload = payloadObject as IDictionary<string, object>;
                if (payload != null)
                {
                    saleInformation.Payload = PayloadDescription.CreateFromDataTree(
                        payloadObject as IDictionary<string, object>);
                }
            }

            object productIdentifiers = null;
            if (sale.TryGetValue(ProductIdentifiersKey, out productIdentifiers))
            {
                // Only string entries are kept, so numbers or nested objects in the list are
                // skipped.
                List<object> identifiers = sale[ProductIdentifiersKey] as List<object>;
                for (int i = 0; i < identifiers.Count; ++i)
                {
                    object productIdentifier = identifiers[i];
                    if (productIdentifier is string)
                    {
                        saleInformation.ProductsIdentifiers.Add(productIdentifier as string);
                    }
                }
            }

            saleInformation.Data = saleMessage.Data;

            return saleInformation;
        }

        public void ProcessStoreMessages()
        {
            Log.Debug("StoreMessaging: Messages Received");
            StoreManager storeManager = StoreManager.Instance;

            // start by disabling all current sales in the store
            foreach (KeyValuePair<string, SaleInformation> entry in Sales)
            {
                storeManager.DisableSale(entry.Value);
            }
            Sales.Clear();

            m_messaging = m_pcubed.GetService<MessagingService>();
            List<Message> messages = m_messaging.AllMessages;
            for (int i = 0; i < messages.Count; ++i)
            {
                Message message = messages[i];
                // Only messages whose Type equals 10 are treated as sales, and all others are
                // ignored here.
                if (message.Type == 10)
                {
                    SaleInformation sale = ProcessSaleMessage(message);
                    if (sale != null)
                    {
                        // A later message with the same name replaces the earlier entry in Sales,
                        // although EnableSale is still called for both.
                        Sales[sale.Name] = sale;
                        storeManager.EnableSale(sale);
                    }
                }
            }
        }

        /// <summary>
        /// Callback passed to RefreshMessages. On failure the current sales are left as they are.
        /// </summary>
        void OnMessagesReceived(bool success)
        {
            if (success)
            {
                ProcessStoreMessages();
            }
        }
    }
}
