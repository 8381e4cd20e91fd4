/*
 * Keeps a static registry of weapon and boost prefabs, loaded once from the "Inventory/Weapons"
 * and "Inventory/Boosts" asset folders into two lists with one list per category. Load must run
 * before any accessor, because the accessors index _itemLists directly. Each loaded prefab is
 * passed to a callback that registers it for replication and then adds it to the list only if it
 * carries the expected component.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public static class Arsenal {
	private static List<InventoryItem>[] _itemLists;
	private static int _emptyWeaponIndex;

	public static void Load() {
		if(_itemLists == null) {
			// One slot per category; category enum values are cast to int and used as indices into
			// this array. The null check above makes repeated Load calls no-ops.
			_itemLists = new List<InventoryItem>[2];
			LoadArsenal();
			LoadBoosts();
		}
	}

	public static void Unload() {
	}

	public static int EmptyWeaponIndex { get { return _emptyWeaponIndex; } }

	public static Weapon WeaponAt(int index) { return _itemLists[(int)InventoryItem.Category.kWeapon][index] as Weapon; }

	public static BoostItem BoostAt(int index) { return _itemLists[(int)InventoryItem.Category.kBoost][index] as BoostItem; }

	/// <summary>
	/// Exact name match, first hit wins; Find returns null when no item matches.
	/// </summary>
	public static InventoryItem InventoryItemWithName(InventoryItem.Category eCat, string name) { return _itemLists[(int)eCat].Find(ii => ii.name == name); }

	public static int NumItems(InventoryItem.Category eCat) { return _itemLists[(int)eCat].Count; }

	public static string ItemName(InventoryItem.Category eCat, int index) { return _itemLists[(int)eCat][index].name; }

	/// <summary>
	/// Both the argument and each stored name go through SafeName before comparing, so they are
	/// normalized the same way. Returns the first matching list position, or -1 when none matches.
	/// </summary>
	public static int GetWeaponIndex(string name) {
		name = EB.Sparx.Hub.Instance.InventoryManager.SafeName(name);

		for(int i = 0; i < _itemLists[(int)InventoryItem.Category.kWeapon].Count; ++i) {
			if(EB.Sparx.Hub.Instance.InventoryManager.SafeName(_itemLists[(int)InventoryItem.Category.kWeapon][i].name) == name)
				return i;
		}

		return -1;
	}

	private delegate void FoundObject(GameObject obj, int index);

	private static void LoadArsenal() {
		_itemLists[(int)InventoryItem.Category.kWeapon] = new List<InventoryItem>();
		LoadDebugItems("Inventory/Weapons", delegate(GameObject obj, int index) {
			// Registration happens before the component check, so every loaded object is
			// registered, even one without a Weapon.
			EB.Replication.Manager.RegisterPrefab(obj);
			Weapon weapon = obj.GetComponent<Weapon>();
         if (weapon != null)
         {
            weapon.Init();
            _itemLists[(int)InventoryItem.Category.kWeapon].Add(weapon);
            // The callback's index is the object's position in the loaded asset array.
            if (weapon.name.Equals("Empty"))
            {
               _emptyWeaponIndex = index;
            }
         }
      });
	}

   private static void LoadBoosts()
   {
      _itemLists[(int)InventoryItem.Category.kBoost] = new List<InventoryItem>();
      LoadDebugItems("Inventory/Boosts", delegate(GameObject obj, int index)
      {
         EB.Replication.Manager.RegisterPrefab(obj);
         BoostItem boostItem = obj.GetComponent<BoostItem>();
         if (boostItem != null)
         {
            _itemLists[(int)InventoryItem.Category.kBoost].Add(boostItem);
         }
      });
   }


	private static void LoadDebugItems(string path, FoundObject fnCallback) {
		UnityEngine.Object[] arrObjs = EB.Assets.LoadAll(path, typeof(GameObject));
      // A null result from LoadAll means nothing is loaded and the callback is never called.
      if (arrObjs != null) {
         for (int i = 0; i < arrObjs.Length; ++i)
            fnCallback(arrObjs[i] as GameObject, i);
      }
	}
}
