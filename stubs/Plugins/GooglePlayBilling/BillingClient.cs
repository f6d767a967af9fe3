// Stand-in for the Google Play billing library that the game's Android store manager
// (IAPManager_AndroidNative) talks to. Nothing is ever charged and no store is reached.
//
// - StartConnection answers OK at once; the store is then ready.
// - QuerySkuDetails answers OK with the details of each asked identifier that its listing file,
//   Listings.json beside this file (built into it), lists as a store console holds it:
//   identifier, price, currency, title.
// - LaunchBillingFlow answers USER_CANCELED (unpaid) for every purchase. Only a test's own call
//   to BillingClient.SucceedNextPurchase() makes the NEXT purchase answer OK, once; the purchase
//   record it returns is then owned until ConsumePurchase is called with its token, and
//   QueryPurchases lists it meanwhile, as the real library lists owned, unconsumed items.
// - Every answer is given synchronously, inside the call.

using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GooglePlayBilling
{
    /// <summary>The billing library's response codes (the subset the game reads).</summary>
    public enum BillingResponseCode
    {
        OK = 0,
        USER_CANCELED = 1,
        SERVICE_UNAVAILABLE = 2,
        BILLING_UNAVAILABLE = 3,
        ITEM_UNAVAILABLE = 4,
        DEVELOPER_ERROR = 5,
        ERROR = 6,
        ITEM_ALREADY_OWNED = 7,
        ITEM_NOT_OWNED = 8
    }

    /// <summary>
    /// One purchase as the library reports it: the purchase JSON (keys orderId, packageName,
    /// productId, purchaseTime, purchaseState, purchaseToken) and its signature.
    /// </summary>
    public class PurchaseRecord
    {
        public PurchaseRecord(string originalJson, string signature)
        {
            OriginalJson = originalJson;
            Signature = signature;
        }

        public string OriginalJson { get; private set; }

        public string Signature { get; private set; }
    }

    /// <summary>
    /// The billing calls the game makes. See the file header for what each one answers.
    /// </summary>
    public static class BillingClient
    {
        private const string PackageName = "com.example.game";

        private static bool s_succeedNextPurchase;
        private static int s_orderCounter;
        private static readonly Dictionary<string, PurchaseRecord> s_owned = new Dictionary<string, PurchaseRecord>();

        public static bool IsReady { get; private set; }

        /// <summary>
        /// Test only: the next LaunchBillingFlow answers OK with a purchase record, instead of
        /// USER_CANCELED. It applies to one purchase.
        /// </summary>
        public static void SucceedNextPurchase()
        {
            s_succeedNextPurchase = true;
        }

        /// <summary>
        /// Connects to the store. The public key is what a real client would verify purchase
        /// signatures with; the stand-in signs nothing.
        /// </summary>
        public static void StartConnection(string base64PublicKey, Action<BillingResponseCode> onSetupFinished)
        {
            IsReady = true;
            onSetupFinished(BillingResponseCode.OK);
        }

        /// <summary>
        /// Answers OK with the SKU details (JSON strings, as the library gives them) of each asked
        /// identifier the listing file holds.
        /// </summary>
        public static void QuerySkuDetails(List<string> skus, Action<BillingResponseCode, List<string>> onResponse)
        {
            var details = new List<string>();
            using (var stream = typeof(BillingClient).Assembly.GetManifestResourceStream("GooglePlayBilling.Listings.json"))
            using (var reader = new StreamReader(stream))
            {
                foreach (JToken listing in JArray.Parse(reader.ReadToEnd()))
                {
                    if (!IsReady || !skus.Contains((string)listing["identifier"])) continue;
                    decimal price = (decimal)listing["price"];
                    details.Add(JsonConvert.SerializeObject(new Dictionary<string, object>
                    {
                        { "productId", (string)listing["identifier"] }, { "title", (string)listing["title"] },
                        { "price", price.ToString("0.00", CultureInfo.InvariantCulture) + " " + listing["currency"] },
                        { "price_amount_micros", (long)(price * 1000000) }, { "price_currency_code", (string)listing["currency"] }
                    }));
                }
            }
            onResponse(IsReady ? BillingResponseCode.OK : BillingResponseCode.SERVICE_UNAVAILABLE, details);
        }

        /// <summary>
        /// Answers USER_CANCELED with no record, unless a test called SucceedNextPurchase: then OK
        /// with a new record, which stays owned until consumed.
        /// </summary>
        public static void LaunchBillingFlow(string sku, Action<BillingResponseCode, PurchaseRecord> onPurchasesUpdated)
        {
            if (!IsReady)
            {
                onPurchasesUpdated(BillingResponseCode.SERVICE_UNAVAILABLE, null);
                return;
            }

            if (!s_succeedNextPurchase)
            {
                onPurchasesUpdated(BillingResponseCode.USER_CANCELED, null);
                return;
            }

            s_succeedNextPurchase = false;
            s_orderCounter++;
            string orderId = "GPA.0000-" + s_orderCounter.ToString(CultureInfo.InvariantCulture);
            string token = "token-" + s_orderCounter.ToString(CultureInfo.InvariantCulture) + "-" + sku;
            long purchaseTime = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalMilliseconds;
            string json = "{\"orderId\":\"" + orderId + "\",\"packageName\":\"" + PackageName + "\",\"productId\":\"" + sku
                + "\",\"purchaseTime\":" + purchaseTime.ToString(CultureInfo.InvariantCulture)
                + ",\"purchaseState\":0,\"purchaseToken\":\"" + token + "\"}";

            PurchaseRecord record = new PurchaseRecord(json, string.Empty);
            s_owned[token] = record;
            onPurchasesUpdated(BillingResponseCode.OK, record);
        }

        /// <summary>Lists the purchases still owned (bought through a test and not consumed).</summary>
        public static void QueryPurchases(Action<BillingResponseCode, List<PurchaseRecord>> onResponse)
        {
            if (!IsReady)
            {
                onResponse(BillingResponseCode.SERVICE_UNAVAILABLE, new List<PurchaseRecord>());
                return;
            }

            onResponse(BillingResponseCode.OK, new List<PurchaseRecord>(s_owned.Values));
        }

        /// <summary>Consumes an owned purchase, so it can be bought again and is no longer listed.</summary>
        public static void ConsumePurchase(string purchaseToken, Action<BillingResponseCode> onConsumed)
        {
            bool owned = purchaseToken != null && s_owned.Remove(purchaseToken);
            onConsumed(owned ? BillingResponseCode.OK : BillingResponseCode.ITEM_NOT_OWNED);
        }

        /// <summary>Acknowledges an owned purchase; it stays owned.</summary>
        public static void AcknowledgePurchase(string purchaseToken, Action<BillingResponseCode> onAcknowledged)
        {
            bool owned = purchaseToken != null && s_owned.ContainsKey(purchaseToken);
            onAcknowledged(owned ? BillingResponseCode.OK : BillingResponseCode.ITEM_NOT_OWNED);
        }
    }
}
