using EB.Sparx;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class InventoryDB : MonoBehaviour
{
	/// <summary>
	/// The short tags are the keys in the inventorydb JSON. Changing one stops that field loading.
	/// </summary>
	[EB.Serializable(Tag = "inv")]
	public class MetaData
	{
		[EB.Serializable(Tag = "c")]
		public int category;
		[EB.Serializable(Tag = "n")]
		public string name;
		[EB.Serializable(Tag = "p")]
		public string assetPrefabPath;
		[EB.Serializable(Tag = "uip")]
		public string uiTexturePath;
		[EB.Serializable(Tag = "r")]
		public int softCost;
		[EB.Serializable(Tag = "g")]
		public int hardCost;
		[EB.Serializable(Tag = "ur")]
		public int unlockSoftCost;
		[EB.Serializable(Tag = "ug")]
		public int unlockHardCost;
		[EB.Serializable(Tag = "is")]
		public bool isDefault;
		[EB.Serializable(Tag = "ih")]
		public bool isHidden;
		[EB.Serializable(Tag = "sc")]
		public int startingCount;
		[EB.Serializable(Tag = "cpw")]
		public int campaignPlusWeight;
		[EB.Serializable(Tag = "cpc")]
		public int campaignPlusCount;
		[EB.Serializable(Tag = "kid")]
		public int privetorItemId;
		[EB.Serializable(Tag = "icr")]
		public bool isChampionshipTierReward;
		[EB.Serializable(Tag = "ild")]
		public string itemLevelPrefabName;
		[EB.Serializable(Tag = "os")]
		public bool onSale;

		/// <summary>
		/// 0 means not yet computed. If a name hashes to 0, the hash is recomputed on every read.
		/// </summary>
		private int _hash;

		[EB.Serializable(Tag = "q")]
		public int quantity = 1;
		[EB.Serializable(Tag = "rsq")]
		public int revengeSaleQuantity = 1;
		[EB.Serializable(Tag = "l")]
		public int levelRequired = 1;
		[EB.Serializable(Tag = "soo")]
		public int sortOrderOverride = -1;

		public int hash
		{
			get
			{
				if (_hash == 0)
				{
					_hash = EB.Hash.StringHash(name);
				}
				return _hash;
			}
		}

		public string friendlyName
		{
			get { return LocPrefix + "_NAME"; }
		}

		public string description
		{
			get { return LocPrefix + "_DESC"; }
		}

		/// <summary>
		/// Localization keys are "ID_INVENTORY_" plus the upper-cased safe key of name, followed by
		/// "_NAME" or "_DESC".
		/// </summary>
		public string LocPrefix
		{
			get { return "ID_INVENTORY_" + EB.StringUtil.SafeKey(name).ToUpper(); }
		}

		public int revengeSaleSoftCost
		{
			// The cost scales to the sale quantity and rounds up. For example, revengeSaleQuantity
			// 1, softCost 250 and quantity 3 give ceil(83.33) = 84.
			get { return Mathf.CeilToInt((float)revengeSaleQuantity * (float)softCost / quantity); }
		}

		public int revengeSaleHardCost
		{
			get { return Mathf.CeilToInt((float)revengeSaleQuantity * (float)hardCost / quantity); }
		}

		public bool RevengeSaleable
		{
			get { return revengeSaleQuantity > 0; }
		}

		public bool IsFree
		{
			get { return softCost == 0 && hardCost == 0; }
		}

		public InventoryItem.Category ItemCategory
		{
			get { return (InventoryItem.Category)category; }
		}

		public override int GetHashCode()
		{
			return hash;
		}

		/// <summary>
		/// Equality compares name hashes only, which keeps it consistent with GetHashCode.
		/// </summary>
		public override bool Equals(object obj)
		{
			return obj != null && GetHashCode() == obj.GetHashCode();
		}

		public bool IsLocked
		{
			get
			{
				// A championship reward stays locked until the total stars reach its tier's
				// NumStars. It stays locked if no tier lists it.
				if (isChampionshipTierReward)
				{
					int totalStars = ChampionshipData.TotalStars();
					ChampionshipRewardTiers.Tier tier = ChampionshipData.RewardTiers.GetTierWithWeapon(name);
					if (tier != null)
					{
						return tier.NumStars > totalStars;
					}
					return true;
				}

				// Other items are locked only below levelRequired and when not unlocked
				// individually.
				bool locked = Profile.Instance.Level < levelRequired;
				if (locked)
				{
					locked = !UnlocksManager.Instance.IsUnlocked(name);
				}
				return locked;
			}
		}

		public bool IsHidden
		{
			get { return isHidden; }
		}

		/// <summary>
		/// The sort is ascending by sortOrderOverride, so the default -1 sorts first. Ties then go
		/// to level, then hard cost, then the localization key (not the translated text).
		/// </summary>
		public static int Compare(MetaData m1, MetaData m2)
		{
			if (m1.sortOrderOverride != m2.sortOrderOverride)
			{
				return m1.sortOrderOverride > m2.sortOrderOverride ? 1 : -1;
			}
			if (m1.levelRequired != m2.levelRequired)
			{
				return m1.levelRequired > m2.levelRequired ? 1 : -1;
			}
			if (m1.hardCost != m2.hardCost)
			{
				return m1.hardCost > m2.hardCost ? 1 : -1;
			}
			return string.Compare(m1.friendlyName, m2.friendlyName);
		}
	}

	/// <summary>
	/// Map the hashed enum to the weapon meta data
	/// </summary>
	private static Dictionary<int,MetaData> _metaDataLookup = new Dictionary<int,MetaData>();

	private static Dictionary<int, MetaData> _metaDataServerIdLookup = new Dictionary<int, MetaData>();

	/// <summary>
	/// This holds one list per category, indexed by the Category value.
	/// </summary>
	private static List<MetaData>[] _metaData;
	
	/// <summary>
	/// Static constructor .. call first
	/// </summary>
	static InventoryDB()
	{
		// The size 2 matches Weapon and Boost. A category outside 0..1 in the data throws in
		// LoadMetaData.
		_metaData = new List<MetaData>[2];
		for (int i = 0; i < _metaData.Length; ++i)
		{
			_metaData[i] = new List<MetaData>();
		}
	}
	
	/// <summary>
	/// Load the inventory meta data
	/// </summary>
	public static void LoadMetaData()
	{
		List<MetaData> metaDataList = null;
		
		TextAsset asset = EB.Assets.Load<TextAsset>("inventorydb");
		object parsed = EB.JSON.Parse(asset.text);
		if (EB.Serialization.Deserialize<List<MetaData>>(parsed, ref metaDataList))
		{
			foreach (MetaData metaData in metaDataList)
			{
				// A later entry with the same name hash or server id replaces the earlier one in
				// both lookups. Both entries stay in the category list.
				_metaDataLookup[metaData.hash] = metaData;
				_metaData[metaData.category].Add(metaData);
				_metaDataServerIdLookup[metaData.privetorItemId] = metaData;

				// Entries stay locked after loading. LoadTuningData unlocks each one only around
				// Apply.
				EB.Memory.Lock(metaData);
			}
		}
		EB.Assets.Unload(asset);
		
		EB.Debug.Log("Loaded " + _metaDataLookup.Count + " items");
	}

	/// <summary>
	/// Run this after LoadMetaData. It only tunes entries already in the lookup.
	/// </summary>
	public static void LoadTuningData()
	{
		// Initialize the tuning manager
		EB.Sparx.TuningManager tuningManager = EB.Sparx.Hub.Instance.TuningManager;
		foreach (MetaData metaData in _metaDataLookup.Values)
		{
			// Add optional tuning data
			string tuningKey = "inventory." + EB.StringUtil.SafeKey(metaData.name);
			
			// Allow override and do the override
			EB.Memory.Unlock(metaData);
			tuningManager.Apply(metaData, tuningKey);
			// The entry is registered again after tuning, so a tuned server id is found by
			// GetMetaDataFromServerId.
			_metaDataServerIdLookup[metaData.privetorItemId] = metaData;
			EB.Memory.Lock(metaData);
		}
	}
	
	public static Hashtable GetStartingInventory()
	{
		// Only items with a positive startingCount are included, keyed by name.
		Hashtable hash = new Hashtable();
		
		foreach (MetaData metaData in _metaDataLookup.Values)
		{
			if (metaData.startingCount > 0)
			{
				hash[metaData.name] = metaData.startingCount;
			}
		}
		return hash;
	}
	
	/// <summary>
	/// Get meta data given a hash value
	/// </summary>
	/// <param name="hash"></param>
	public static MetaData GetMetaData(int hash)
	{
		MetaData metaData = null;
		if (_metaDataLookup.TryGetValue(hash, out metaData))
		{
			return metaData;
		}
		return null;
	}

	public static MetaData GetMetaDataFromServerId(int id)
	{
		MetaData metaData = null;
		if(_metaDataServerIdLookup.TryGetValue(id, out metaData))
		{
			return metaData;
		}
		return null;
	}

	/// <summary>
	/// Get a complete list of a category
	/// </summary>
	/// <param name="category"></param>
	/// <returns></returns>
	public static List<MetaData> GetCategoryList(InventoryItem.Category category)
	{
		// This returns a sorted copy, so callers can change it without altering the stored
		// category list.
		List<MetaData> metaData = new List<MetaData>();
		
		// Copy the list so that the store entries get used for sale, etc.
		foreach (MetaData entry in _metaData[(int)category])
		{
			metaData.Add(entry);
		}
		
		// Sort the list
		metaData.Sort(MetaData.Compare);
		
		return metaData;		
	}

	/// <summary>
	/// Determine if there is at least one weapon
	/// </summary>
	public static bool HasWeapons()
	{
		List<MetaData> weaponCategory = GetCategoryList(InventoryItem.Category.Weapon);
		foreach (MetaData metaData in weaponCategory) 
		{
			// Owning only teleport grenades does not count as having a weapon.
			if ("teleportgrenade".Equals(EB.StringUtil.SafeKey(metaData.name)))
			{
				// Ignore teleport grendades
				continue;
			}

			if (0 < EB.Sparx.Hub.Instance.InventoryManager.GetCount(metaData.name))
			{
				return true;
			}
		}
		return false;		
	}

	/// <summary>
	/// Get unlcoked items
	/// </summary>
	/// <returns></returns>
	public static List<MetaData> GetUnlockedItems(int level)
	{
		List<MetaData> metaData = new List<MetaData>();

		// Categories
		foreach (MetaData entry in _metaData[(int)InventoryItem.Category.Weapon])
		{
			if (entry.levelRequired == level)
			{
				metaData.Add(entry);					
			}
		}
		foreach (MetaData entry in _metaData[(int)InventoryItem.Category.Boost])
		{
			if (entry.levelRequired == level)
			{
				metaData.Add(entry);					
			}
		}
		
		// Sort the list
		metaData.Sort(MetaData.Compare);
		
		return metaData;	
	}

	/// <summary>
	/// Get locked items based on level of player
	/// </summary>
	/// <returns></returns>
	public static List<MetaData> GetUnlockableItemsOfType(InventoryItem.Category cat,int level, bool checkChamp)
	{
		List<MetaData> metaData = new List<MetaData>();

		// When checkChamp is false, championship tier rewards are included. When it is true, they
		// are skipped.
		bool allowLevelTwentyFiveItem = true;
		Debug.LogWarning("Metadata count " +_metaData[(int)cat].Count);
		foreach (MetaData entry in _metaData[(int)cat])
		{
			// Skip championship tier rewards when requested
			if(checkChamp)
				allowLevelTwentyFiveItem = !entry.isChampionshipTierReward;
			// An entry must sit exactly at the given level, still be locked and not be hidden.
			if (entry.levelRequired == level && entry.IsLocked && !entry.IsHidden && allowLevelTwentyFiveItem)
			{
				metaData.Add(entry);					
			}
		}
		
		// Sort the list
		metaData.Sort(MetaData.Compare);

		return metaData;		
	}

	/// <summary>
	/// Get locked items based on level of player
	/// </summary>
	/// <returns></returns>
	public static bool HasUnlockableItemOfType(InventoryItem.Category cat,int level)
	{
		foreach (MetaData entry in _metaData[(int)cat])
		{
			if (entry.levelRequired == level && entry.IsLocked && !entry.IsHidden)
			{
				return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Find the pre-requisite unlock of an item based on the item's category.  Multiple items may be 
	/// pre-requisites (example: 2 weapons of same level -> 1 boost), but are all placed in the list,
	/// ignoring weapon for a boost requirement and vice-versa.
	/// </summary>
	/// <param name="item"></param>
	/// <returns></returns>
	public static List<MetaData> GetUnlockPrerequisite(MetaData item)
	{
		List<MetaData> criteria = new List<MetaData>();

		// What is the last level the player has unlocked from this category
		int unlockedLevel = item.levelRequired;
		int stopLevel = Profile.Instance.GetMaxItemUnlockLevel(item.ItemCategory);

		// Work back until we find a list of criteria that we can show in the UI
		for (int i = unlockedLevel - 1; i >= stopLevel; --i)
		{
			// Search all items of this category
			foreach (MetaData entry in _metaData[(int)item.ItemCategory])
			{
				// Skip items not on last unlocked level or hidden
				if ((entry.levelRequired != i) || entry.IsHidden)
				{
					continue;
				}

				criteria.Add(entry);
			}

			// If we found criteria, we're done
			if (criteria.Count > 0)
			{
				break;
			}
		}

		return criteria;
	}
}
