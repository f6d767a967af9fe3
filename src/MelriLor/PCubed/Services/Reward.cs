/*
 * Turns a string-keyed data tree into a reward made of items plus optional rank-range, partition
 * and GUID values, and ToDataTree writes most of it back under the same keys. Items are built
 * through AddItem, which hands each entry to Item.CreateFromDataTree. The nullable rank and
 * partition properties stay null unless their keys are read, and ToDataTree emits them only when
 * set, so absent fields stay absent on a round trip.
 */
using System;
using System.Collections.Generic;
using MelriLor.Core;

namespace MelriLor.PCubed.Services
{
    public class Reward
    {
		/// <summary>
		/// A single component of a reward (currency, item)
		/// </summary>
		public class Item
		{
			public long Type;
			public long Quantity;
			
			// used in legacy reward system ONLY
			public string Data;
			
			public Item ()
			{
			}
			
			public static Item CreateFromDataTree(IDictionary<string, object> dataTree)
			{
				Item item = new Item();
				
				// The helper results are ignored, so an item is returned even when keys are
				// missing or mistyped; "amount" is the key for Quantity both here and in
				// ToDataTree.
				Helpers.TryGetTypedValue<long>(dataTree, "type", out item.Type);
				Helpers.TryGetTypedValue<long>(dataTree, "amount", out item.Quantity);
				Helpers.TryGetTypedValue<string>(dataTree, "data", out item.Data);
				
				return item;
			}
			
			/// <summary>
			/// Always includes "data", even when it is null.
			/// </summary>
			public Dictionary<string, object> ToDataTree()
			{
				return new Dictionary<string, object>()
				{
					{"type", Type},
					{"amount", Quantity},
					{"data", Data}
				};
			}
		}

		private List<Item> m_items = new List<Item>();

		public Reward()
        {
		}
		
		public static Reward CreateFromDataTree(IDictionary<string, object> dataTree)
		{
			if (dataTree != null) {
				var reward = new Reward();

				IList<object> itemArray;
				// Entries in "items" that are not dictionaries are skipped silently rather than
				// failing the whole reward.
				if (Helpers.TryGetTypedValue<IList<object>>(dataTree, "items", out itemArray)) {
					for (int index = 0; index < itemArray.Count; ++index) {
						IDictionary<string, object> itemMap = itemArray[index] as IDictionary<string, object>;
						if (itemMap != null) {
							reward.AddItem(itemMap);
						}
					}
				}
				
				int minRank;
				// Each of these values is set only if read, leaving the property null otherwise.
				if (Helpers.TryGetTypedValue<int>(dataTree, "lb_min_rank", out minRank)){
					reward.MinRank = minRank;
				}
				
				int maxRank;
				if (Helpers.TryGetTypedValue<int>(dataTree, "lb_max_rank", out maxRank)){
					reward.MaxRank = maxRank;
				}
				
				int partition;
				if (Helpers.TryGetTypedValue<int>(dataTree, "lb_partition", out partition)){
					reward.Partition = partition;
				}
				
				string guid;
				if (Helpers.TryGetTypedValue<string>(dataTree, "guid", out guid)){
					reward.GUID = guid;
				}
				
				return reward;
			}
			
			return null;
		}

		/// <summary>
		/// Gets the items.
		/// </summary>
		/// <value>The items.</value>
		public List<Item> Items { get { return m_items; } }
		
		// used to determine if item can be given
		public int? MinRank { get; private set; }
		public int? MaxRank { get; private set; }
		public int? Partition { get; private set; }
		
		// only used in legacy reward system - to distinguish which reward is being claimed - will disappear 
		// once ASAP is used for all rewards - these don't match LTEs
		public string GUID{ get; private set; }
		
		public void AddItem(IDictionary<string, object> dataTree)
		{
			m_items.Add(Item.CreateFromDataTree(dataTree));		
		}
		
		public Dictionary<string, object> ToDataTree(){
		    var requestObject = new Dictionary<string, object>();
		    // Only set values are written; "items" is always written, as an empty list when the
		    // reward has no items.
		    if (MinRank.HasValue){
		        requestObject["lb_min_rank"] = MinRank;
		    }
		    if (MaxRank.HasValue){
		        requestObject["lb_max_rank"] = MaxRank;
		    }
		    if (Partition.HasValue){
		        requestObject["lb_partition"] = Partition;
		    }
		    
		    requestObject["items"] = Items.ConvertAll(i=>i.ToDataTree());
		    
		    return requestObject;
		}
    }
}
