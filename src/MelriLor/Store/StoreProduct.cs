/*
 * Describes one purchasable store item by combining definition data with per-product state. The
 * definition covers the identifier, category, flags, per-store purchase options and free-form
 * properties; the state is kept in KeyValueStorage under "st:p:" plus the identifier. Initialise
 * or Construct must run first, because every state-backed property reads or writes m_state. Load
 * rebuilds the definition from a dictionary and stores it as JSON in that state, which Construct
 * later replays; Save writes the same keys back out. The Sale setter can swap the current purchase
 * option away from the default.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using MelriLor.Core.Storage;
using MelriLor.Core;

namespace MelriLor.Store
{
	public class StoreProduct : ScriptableObject
	{
		[SerializeField]
		private string m_identifier;
		[SerializeField]
		private string m_category;
		[SerializeField]
		private string m_description;
		[SerializeField]
		private bool m_consumable;
		[SerializeField]
		private bool m_subscription;
		[SerializeField]
		private List<Purchasing> m_productPurchasing = new List<Purchasing> ();
		[SerializeField]
		private DefaultPurchasingIdentifier m_defaultPurchasingIdentifier = new DefaultPurchasingIdentifier ();

        public ProductProperties Properties = new ProductProperties ();
        public List<StoreProduct> BundleProducts = new List<StoreProduct>();

		/// <summary>
		/// Resolved at runtime from m_productPurchasing: m_defaultPurchasing by
		/// UpdateStoreIdentifier, m_purchasing by the same or by the Sale setter.
		/// </summary>
		[NonSerialized]
		private Purchasing m_defaultPurchasing;
		[NonSerialized]
		private Purchasing m_purchasing;
		[NonSerialized]
		private SaleInformation m_saleInformation;

		/// <summary>
		/// Obtained from KeyValueStorage by Initialise or Construct; until then it is null, and the
		/// state-backed properties and Load fail.
		/// </summary>
		private DictionaryValue m_state;

		public string Identifier
		{
			get { return m_identifier; }
			set { m_identifier = value; }
		}
		
		/// <summary>
		/// State-backed values fall back to the given default while no value is stored: Enabled and
		/// New start true, Purchased and Discontinued false, PurchaseCount 0.
		/// </summary>
		public bool Enabled
		{
			get { return m_state.Get<bool>(EnabledKey, true); }
			set { m_state[EnabledKey] = value; }
		}
		
		public string Category
		{
			get { return m_category; }
			private set { m_category = value; }
		}
		
		public string Description
		{
			get { return m_description; }
			private set { m_description = value; }
		}
		
		public bool Consumable
		{
			get { return m_consumable; }
			private set { m_consumable = value; }
		}

		public bool Subscription 
		{
			get { return m_subscription; }
			private set { m_subscription = value; }
		}

		public List<Purchasing> ProductPurchasing
		{
			get { return m_productPurchasing; }
		}

        /// <summary>
        /// Linear search returning the first option whose Name matches, or null if none does;
        /// GetPurchasingFromPurchaseProductIdentifier works the same way on ProductIdentifier.
        /// </summary>
        public Purchasing GetPurchasingByName(string bundleName)
        {
            for (int i = 0; i < m_productPurchasing.Count; i++)
            {
                if (m_productPurchasing[i].Name == bundleName)
                {
                    return m_productPurchasing[i];
                }
            }

            return null;
        }
		
		public Purchasing GetPurchasingFromPurchaseProductIdentifier(string productIdentifier)
		{
			for(int i = 0; i < m_productPurchasing.Count; i++)
			{
				if (m_productPurchasing[i].ProductIdentifier == productIdentifier)
				{
					return m_productPurchasing[i];
				}
			}
			
			return null;
		}
		
		public bool Purchased
		{
			get { return m_state.Get<bool>(PurchasedKey, false); }
			private set { m_state[PurchasedKey] = value; }
		}

		public int PurchaseCount
		{
			get { return m_state.Get<int>(PurchaseCountKey, 0); }
			private set { m_state[PurchaseCountKey] = value; }
		}

		public bool New
		{
			get { return m_state.Get<bool>(NewKey, true); }
			set { m_state[NewKey] = value; }
		}
		
		public bool Discontinued
		{
			get { return m_state.Get<bool>(DiscountinuedKey,false); }
			private set { m_state[DiscountinuedKey] = value; }
		}

		public Purchasing PurchaseInformation
		{
			get {return m_purchasing; }
		}

		public Purchasing DefaultPurchaseInformation
		{
			get {return m_defaultPurchasing; }
		}

		/// <summary>
		/// Reference comparison, true once the Sale setter has switched m_purchasing away from the
		/// default option. If no default was found and no sale is set, both are null and this is
		/// false.
		/// </summary>
		public bool OnSale
		{
			get {return m_defaultPurchasing != m_purchasing; }
		}

		public SaleInformation Sale
		{
			get { return m_saleInformation; }
			set 
			{ 
				// A sale is applied only if its Name matches one of this product's options;
				// otherwise the sale and the current option stay as they were. Setting null
				// restores the default option.
				if ( value != null )
				{
					foreach( Purchasing purchase in ProductPurchasing )
					{
						if ( purchase.Name == value.Name )
						{
							m_saleInformation = value;
							m_purchasing = purchase;
							break;
						}
					}
				}
				else
				{
					m_saleInformation = null;
					m_purchasing = m_defaultPurchasing;
				}
			}
		}
		
		public void Initialise()
		{
			// Unlike Construct, this does not reload a stored definition; it relies on the
			// serialized fields, only attaching the state and resolving the default option.
			string key = string.Format( "st:p:{0}", Identifier );
			
			if(!KeyValueStorage.TryGetKeyValue(key, out m_state))
			{
				m_state = KeyValueStorage.SetDictionary( key );
			}
			
			UpdateStoreIdentifier();
		}
		
		public virtual void Construct( string identifier )
		{
			Identifier = identifier;
			string key = string.Format( "st:p:{0}", Identifier );
			
			if(!KeyValueStorage.TryGetKeyValue(key, out m_state))
			{
				m_state = KeyValueStorage.SetDictionary( key );
			}
			else
			{
				string definition = null;
				
				// The JSON written by an earlier Load is parsed back and replayed through Load,
				// which also rewrites it into the state.
				if (m_state.TryGetValue(DefinitionKey, out definition))
				{
					var dictionary = JSON.Deserialise(definition) as IDictionary<string, object>;

					if ( dictionary != null )
					{
						Load( dictionary );
					}
				}
			}
		}
		
		public virtual void OnPurchased( Transaction transaction )
		{
            // Bundle contents are marked first, each through its own OnPurchased, so nested
            // bundles are handled recursively; null entries are skipped.
            foreach (StoreProduct product in BundleProducts)
            {
                if (product != null)
                {
                    product.OnPurchased(transaction);
                }
            }

			Purchased = true;
			// Reads the stored count and writes it back plus one, so repeated purchases accumulate
			// in the state.
			PurchaseCount++;

            Log.Debug( "StoreProduct: Purchased - {0}", ToString() );
		}
		
		public virtual void OnRestored( Transaction transaction )
		{
            foreach (StoreProduct product in BundleProducts)
            {
                if (product != null)
                {
                    product.OnRestored(transaction);
                }
            }

			Purchased = true;
			PurchaseCount++;
		}
		
		public virtual bool Load (IDictionary<string, object> definition)
		{
			// These four keys are read without a presence check, and consumable is unboxed
			// directly, so a value that is not a bool throws; only subscription is optional.
			Identifier = definition["identifier"] as string; 
			Category = definition["category"] as string;
			Description = definition["description"] as string;
			Consumable = (bool)definition["consumable"];

            if ( definition.ContainsKey( "subscription" ) )
            {
                this.Subscription = (bool)definition["subscription"];
            }
            else
            {
                this.Subscription = false;
            }

			// The current option, default option and any sale are cleared, so
			// UpdateStoreIdentifier below sets both options from the new list.
			m_purchasing = null;
			m_defaultPurchasing = null;
			m_saleInformation = null;
			
			m_productPurchasing = new List<Purchasing>();
			
			Properties = new ProductProperties ();
			
			object purchaseInformation;
			
			if ( definition.TryGetValue( "purchaseInformation", out purchaseInformation) )
			{
				var purchaseInformationArray = purchaseInformation as List<object>;
				
				if ( purchaseInformationArray != null )
				{
					foreach( var item in purchaseInformationArray )
					{
						var information = item as Dictionary<string, object>;
						
						if ( information != null )
						{
							var bundleName = information["name"] as string;
							var purchasing = new Purchasing( bundleName );
							
							// Each StoreType name is also a possible key in the option entry. An
							// entry holding a key equal to a store's name gets that value, through
							// ToString, as the product identifier for that store; absent or null
							// values are skipped.
							var names = Enum.GetNames(typeof(StoreType));
							foreach( var value in names )
							{
								object productId;
								var store = (StoreType)Enum.Parse(typeof(StoreType), value);
								if ( information.TryGetValue( value, out productId ) )
								{
									if( null != productId )
									{
										purchasing[store] = productId.ToString();
									}
								}
							}
							
							m_productPurchasing.Add( purchasing );
						}
					}
				}
			}
			
			object properties;
			
			if (definition.TryGetValue( "properties", out properties ))
			{
				var dictionary = properties as Dictionary<string, object>;
				
				if ( dictionary != null )
				{
					foreach (KeyValuePair<string, object> item in dictionary)
					{
						Properties[item.Key] = item.Value.ToString();
					}
				}
			}
			
			object defaultIdentifier;
			
			if (definition.TryGetValue("defaultPurchasing", out defaultIdentifier))
			{
				m_defaultPurchasingIdentifier.Identifier = defaultIdentifier as string;
			}
			
			m_state[IdentifierKey] = Identifier;
			m_state[DefinitionKey] = JSON.Serialise(definition,false,false);
			
			UpdateStoreIdentifier();
			
			return true;
		}
		
		public virtual Dictionary<string, object> Save()
		{
			var save = new Dictionary<string, object>();
			
			save["identifier"] = Identifier;
			save["category"] = Category;
			save["description"] = Description;
			save["consumable"] = Consumable;
			// name repeats the identifier; class is written only for subclasses, using the runtime
			// type name.
			save["name"] = Identifier;
			save["subscription"] = Subscription;

			if ( typeof(StoreProduct) != GetType() )
			{
				save["class"] = GetType().Name;
			}
			
			var purchasingInstructions = new List<object>();
			
			foreach(var purchase in ProductPurchasing)
			{
				var purchaseInstructions = new Dictionary<string, object>();
				
				purchaseInstructions["name"] = purchase.Name;
				
				var values = Enum.GetValues(typeof(StoreType));
				
				// Every store type is written for every option, including stores with no product
				// identifier set, so Load finds the same keys.
				foreach( StoreType value in values )
				{
					purchaseInstructions[value.ToString()] = purchase[value];
				}
				
				purchasingInstructions.Add( purchaseInstructions );
			}
			
			save["purchaseInformation"] = purchasingInstructions;
			
			var properties = new Dictionary<string, object>();
			
			foreach( KeyValuePair<string, string> property in Properties )
			{
				properties[property.Key] = property.Value;
			}
			
			save["properties"] = properties;
			save["defaultPurchasing"] = m_defaultPurchasingIdentifier.Identifier;
			
			return save;
		}

        /// <summary>
        /// Picks the first option whose Name equals the default identifier. The current option is
        /// set only when it is null, so an active sale survives, while the reset in Load makes it
        /// follow the default.
        /// </summary>
        private void UpdateStoreIdentifier()
        {
            foreach (var purchase in ProductPurchasing)
            {
                if (purchase.Name == m_defaultPurchasingIdentifier.Identifier)
                {
					m_defaultPurchasing = purchase;

                    if ( m_purchasing == null )
                    {
                        m_purchasing = purchase;
                    }

                    break;
                }
            }
        }

		
		public override string ToString ()
		{
			return string.Format ("[StoreProduct: Identifier={0}, Category={1}, Description={2}, Consumable={3}, ProductPurchasing={4}, Purchased={5}, New={6}, Discontinued={7}, PurchaseInformation={8}, DefaultPurchaseInformation={9}, Sale={10}, Subscription={11}, PurchaseCount={12}]", Identifier, Category, Description, Consumable, ProductPurchasing, Purchased, New, Discontinued, PurchaseInformation, DefaultPurchaseInformation, Sale, Subscription, PurchaseCount);
		}
		
		/// <summary>
		/// Short keys inside the per-product state dictionary; IdentifierKey is public, the rest
		/// are used only in this class.
		/// </summary>
		public static readonly string IdentifierKey = "i";
		private static readonly string EnabledKey = "e";
		private static readonly string PurchasedKey = "p";
		private static readonly string NewKey = "n";
		private static readonly string DiscountinuedKey = "d";
		private static readonly string DefinitionKey = "df";
		private static readonly string PurchaseCountKey = "pc";
	}
}
