/*
 * Represents a store transaction as read-only values assembled through the nested Builder. Callers
 * chain the Set methods, each of which returns the same builder, then call Build. Build copies the
 * builder's current fields into a new Transaction, and any field never set stays null.
 * ToDictionary exposes those values under fixed string keys.
 */
using System.Collections.Generic;

namespace MelriLor.Store
{
	public class Transaction
	{
		public Transaction (Builder builder)
		{
			Product = builder.Product;
			Receipt = builder.Receipt;
			// The builder field TransactionIdentifier lands in TransactionId, which is also the
			// key that ToDictionary uses.
			TransactionId = builder.TransactionIdentifier;
			ProductIdentifier = builder.ProductIdentifier;
			BundleName = builder.BundleName;
		}

		public StoreProduct Product  { get; private set; }
        
        public string Receipt { get; private set; }
        
        public string TransactionId { get; private set; }

        public string ProductIdentifier { get; private set; }

		public string BundleName { get; private set; }

		/// <summary>
		/// Product goes in as the StoreProduct reference itself, not an identifier string.
		/// </summary>
		public virtual  Dictionary<string, object> ToDictionary ()
		{
			return new Dictionary<string, object> (){
				{ "Product",Product},
				{ "Receipt",Receipt},
				{ "TransactionId",TransactionId},
				{ "ProductIdentifier",ProductIdentifier},
				{ "BundleName",BundleName}
			};
		}

		/// <summary>
		/// The fields are public, so they can be assigned directly as well as through the chained
		/// setters. A builder can be reused, and each Build takes a snapshot of its values at that
		/// moment.
		/// </summary>
		public class Builder
		{
			public StoreProduct Product;
            
            public string Receipt;
            
            public string TransactionIdentifier;

            public string ProductIdentifier;

			public string BundleName;

			public Builder()
			{
			}



			public Builder SetBundleName (string bundleName)
			{
				BundleName = bundleName;
				return this;
			}

            public Builder SetProduct(StoreProduct product)
            {
                Product = product;
                return this;
            }

            public Builder SetReceipt(string receipt)
            {
                Receipt = receipt;
                return this;
            }

            public Builder SetTransactionId(string transactionId)
            {
                TransactionIdentifier = transactionId;
                return this;
            }

			public Builder SetProductIdentifier (string productIdentifier)
			{
				ProductIdentifier = productIdentifier;
				return this;
			}

			/// <summary>
			/// Virtual, so a subclass builder can return a derived Transaction.
			/// </summary>
			public virtual Transaction Build ()
			{
				return new Transaction (this);
			}
				
		}
	}
}
