/*
 * Maps one product name to its identifier on each supported store, with pricing hidden from the
 * Unity inspector. The indexer reads or writes the field for a given StoreType. For any other
 * store value it yields null, or ignores the write.
 */
using System;
using UnityEngine;

namespace MelriLor.Store
{
	[Serializable]
	public class Purchasing
	{
		public string Name;

		public string GooglePlay;

		public string iTunesConnect;

		public string Amazon;

		[HideInInspector]
		public IPurchaseInformation Pricing;

		public Purchasing(string name)
		{
			Name = name;
		}

		/// <summary>
		/// Returns the GooglePlay id whichever store is in use; use the indexer to get a
		/// store-specific id.
		/// </summary>
		public string ProductIdentifier
		{
			get
			{
				return GooglePlay;	
			}
		}

		public string this [StoreType store] {
			get {
				switch (store) {
				case StoreType.GooglePlay:
					return GooglePlay;
				case StoreType.iTunesConnect:
					return iTunesConnect;
				case StoreType.Amazon:
					return Amazon;
				default:
					return null;
				}
			}

			set {
				switch (store) {
				case StoreType.GooglePlay:
					GooglePlay = value;
					break;
				case StoreType.iTunesConnect:
					iTunesConnect = value;
					break;
                case StoreType.Amazon:
					Amazon = value;
					break;
				default:
					break;
				}
			}
		}


	}

}
