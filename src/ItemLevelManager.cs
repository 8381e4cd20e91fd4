/*
 * Counts uses per item hash and turns them into levels through tables parsed on demand from the
 * JSON loaded once in the constructor. The first access to Instance builds the manager, which
 * loads that asset and registers it with the SaveLoadManager. Levels caches each item's
 * deserialized table, including a null for items that have none, and GetLevel, IsMaxLevel,
 * GetLevelData and IncrementUse all read through that cache. IncrementUse saves after every
 * counted use, and Save and Load convert the use map to and from string-keyed save data.
 */
using System.Collections;
using System.Collections.Generic;
using EB.Sparx;
using UnityEngine;

/// <summary>
/// Weapon levels: each use of a weapon counts, and a weapon reaches level L once its uses reach
/// the L-th entry of its level table (the "itemleveldb" text asset, by InventoryDB itemLevelPrefabName).
/// </summary>
public class ItemLevelManager : ISaveLoadInterface
{
	private static ItemLevelManager _instance;
	public static ItemLevelManager Instance
	{
		get
		{
			// Built lazily on first access, so that first access also loads the asset and
			// registers with Hub.Instance.SaveLoadManager.
			if (_instance == null)
			{
				_instance = new ItemLevelManager();
			}
			return _instance;
		}
	}

	/// <summary>
	/// Parsed level tables keyed by prefab name, kept for the manager's lifetime so Levels can
	/// deserialize any of them later.
	/// </summary>
	private Hashtable _tables;
	/// <summary>
	/// Use counts per item hash; a hash missing here counts as zero uses.
	/// </summary>
	private Dictionary<int, int> _uses = new Dictionary<int, int>();
	/// <summary>
	/// Cache of deserialized tables; a null value records that the item has no table, so its
	/// metadata is not looked up again.
	/// </summary>
	private Dictionary<int, ItemLevelData.Level[]> _levels = new Dictionary<int, ItemLevelData.Level[]>();

	private ItemLevelManager()
	{
		TextAsset asset = EB.Assets.Load<TextAsset>("itemleveldb");
		_tables = (Hashtable)EB.JSON.Parse(asset.text);
		EB.Assets.Unload(asset);
		Hub.Instance.SaveLoadManager.Register(this);
	}

	private ItemLevelData.Level[] Levels(int hash)
	{
		ItemLevelData.Level[] levels = null;
		if (!_levels.TryGetValue(hash, out levels))
		{
			InventoryDB.MetaData md = InventoryDB.GetMetaData(hash);
			if (md != null && !string.IsNullOrEmpty(md.itemLevelPrefabName))
			{
				EB.Serialization.Deserialize(_tables[md.itemLevelPrefabName], ref levels);
			}
			// Stored even when null, so an item without metadata or without a prefab name is
			// resolved only once.
			_levels[hash] = levels;
		}
		return levels;
	}

	public bool CanItemLevel(int hash)
	{
		return Levels(hash) != null;
	}

	public int GetUses(int hash)
	{
		int uses;
		_uses.TryGetValue(hash, out uses);
		return uses;
	}

	public int GetLevel(int hash)
	{
		ItemLevelData.Level[] levels = Levels(hash);
		int level = 0;
		// Entry 0's threshold is never tested, so 0 is the floor. Example: with uses thresholds
		// [0, 5, 12] and 7 uses, 7 >= 5 moves to level 1, 7 < 12 stops, giving 1. An item with no
		// table also gives 0.
		while (levels != null && level + 1 < levels.Length && GetUses(hash) >= levels[level + 1].uses)
		{
			level++;
		}
		return level;
	}

	public bool IsMaxLevel(int hash)
	{
		ItemLevelData.Level[] levels = Levels(hash);
		// An item with no table returns false here, although GetLevel reports level 0 for it.
		return levels != null && GetLevel(hash) == levels.Length - 1;
	}

	public ItemLevelData.Level GetLevelData(int hash, int level)
	{
		ItemLevelData.Level[] levels = Levels(hash);
		// Returns null for a missing table or an out-of-range level.
		return levels != null && level >= 0 && level < levels.Length ? levels[level] : null;
	}

	// Counts one use; true when it took the weapon to a new level.
	public bool IncrementUse(int hash)
	{
		if (!CanItemLevel(hash))
		{
			return false;
		}
		// The level is read before counting so the return value can compare the level before and
		// after this use.
		int level = GetLevel(hash);
		_uses[hash] = GetUses(hash) + 1;
		Hub.Instance.SaveLoadManager.Save(this);
		return GetLevel(hash) > level;
	}

	public float GetPointsMultiplier(int hash, int level)
	{
		ItemLevelData.Level data = GetLevelData(hash, level);
		// Falls back to 1 so items without level data score unchanged.
		return data != null ? data.pointsMultiplier : 1f;
	}

	public string Key { get { return "itemlevels"; } }
	public bool PostLoadSaveRequired { get { return false; } }

	public IEnumerator Save(Id userId, Hashtable data)
	{
		foreach (KeyValuePair<int, int> p in _uses)
		{
			// Keys are written as strings; Load parses them back with int.Parse.
			data[p.Key.ToString()] = p.Value;
		}
		yield break;
	}

	public IEnumerator Load(Id userId, Hashtable data)
	{
		// Cleared first so counts absent from the loaded data do not survive from the previous
		// user.
		_uses.Clear();
		foreach (DictionaryEntry e in data)
		{
			_uses[int.Parse((string)e.Key)] = System.Convert.ToInt32(e.Value);
		}
		yield break;
	}

	public IEnumerator PostLoad(Id userId)
	{
		yield break;
	}
}
