// Stand-in for EB Sparx's InventoryManager: item counts kept in memory, with a single-player loadout that can override them.
using System;
using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
	public class InventoryManager
	{
		readonly Dictionary<string, int> _items = new Dictionary<string, int>();
		readonly Dictionary<string, int> _override = new Dictionary<string, int>();
		readonly Dictionary<string, int> _used = new Dictionary<string, int>();
		readonly List<string> _overrideKeys = new List<string>();

		public bool IsOverriden { get; private set; }
		public bool ForceOverride;
		public bool EverythingFree { get { return false; } }
		public int OverrideCount { get { return _overrideKeys.Count; } }

		public string SafeName(string name) { return StringUtil.SafeKey(name); }

		static int Get(Dictionary<string, int> d, string key)
		{
			int n;
			return d.TryGetValue(key, out n) ? n : 0;
		}

		int Count(string key) { return IsOverriden ? Get(_override, key) - Get(_used, key) : Get(_items, key); }

		public int GetCount(string name) { return Count(SafeName(name)); }

		public int AddItem(string name, int quantity)
		{
			string key = SafeName(name);
			return _items[key] = Get(_items, key) + quantity;
		}

		// Uses from the loadout while overridden, else from the inventory; returns what is left.
		public int UseItem(string name, int quantity)
		{
			string key = SafeName(name);
			int n = Math.Min(quantity, Count(key));
			if (IsOverriden) _used[key] = Get(_used, key) + n;
			else _items[key] = Get(_items, key) - n;
			return Count(key);
		}

		public bool IsEmpty()
		{
			foreach (string key in (IsOverriden ? _override : _items).Keys) if (Count(key) > 0) return false;
			return true;
		}

		public void Override(Hashtable loadout)
		{
			_override.Clear();
			_used.Clear();
			foreach (DictionaryEntry e in loadout) _override[SafeName(e.Key.ToString())] = Convert.ToInt32(e.Value);
			IsOverriden = true;
		}

		public void AddOverride(string name, int quantity)
		{
			string key = SafeName(name);
			_override[key] = Get(_override, key) + quantity;
		}

		public void ClearOverride()
		{
			_override.Clear();
			_used.Clear();
			IsOverriden = false;
		}

		public void SinglePlayerClearUsedInventory() { _used.Clear(); }

		public void AddOverrideKey(string name) { _overrideKeys.Add(name); }
		public void ClearOverrideKeys() { _overrideKeys.Clear(); }
		public string GetOverrideItem(int index) { return _overrideKeys[index]; }

		// The inventory lives here, so there is nothing to fetch.
		public void Sync() { }
	}
}
