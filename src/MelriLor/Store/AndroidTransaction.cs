/*
 * Builds an Android-specific transaction that adds a signature, the purchase data and a purchase
 * token to the base transaction. Values are collected on the nested builder, either through its
 * chainable setters or by assigning its public fields. Build then passes the builder to the
 * constructor, which copies the three values, and ToDictionary extends the base dictionary with
 * the same values.
 */
using System.Collections.Generic;

namespace MelriLor.Store
{
    public class AndroidTransaction : Transaction
    {
        public string Signature { get; private set; }
        public string PurchaseData { get; private set; }
        public string PurchaseToken { get; private set; }

        public AndroidTransaction(AndroidBuilder builder) : base(builder)
        {
            Signature = builder.Signature;
            PurchaseData = builder.PurchaseData;
            PurchaseToken = builder.PurchaseToken;
        }

        public override Dictionary<string, object> ToDictionary()
        {
            var dict = base.ToDictionary();
            // The keys match the property names, so Signature, PurchaseData and PurchaseToken
            // appear alongside whatever entries the base added.
            dict.Add("Signature", Signature);
            dict.Add("PurchaseData", PurchaseData);
            dict.Add("PurchaseToken", PurchaseToken);
            return dict;
        }

        public class AndroidBuilder : Transaction.Builder
        {
            public string Signature;
            public string PurchaseData;
            public string PurchaseToken;

            public AndroidBuilder() { }

            public AndroidBuilder SetSignature(string signature)
            {
                this.Signature = signature;
                return this;
            }

            public AndroidBuilder SetPurchaseData(string purchaseData)
            {
                this.PurchaseData = purchaseData;
                return this;
            }

            public AndroidBuilder SetPurchaseToken(string purchaseToken)
            {
                this.PurchaseToken = purchaseToken;
                return this;
            }

            /// <summary>
            /// The declared return type is Transaction, so callers that want the extra properties
            /// must cast to AndroidTransaction.
            /// </summary>
            public override Transaction Build()
            {
                return new AndroidTransaction(this);
            }

        }

    }
}
