using System;
using System.Collections;
using EB.Sparx;
using UnityEngine;

// Buys items into the server inventory with gears or rivets, and uses them up in game.
public class InventoryListener : MonoBehaviour
{
	public enum PurchaseResult
	{
		Success,
		Failed,
		Ok = Success,
		SUCCESS = Success,
	}

	public static InventoryListener Instance { get; private set; }

	void Awake()
	{
		Instance = this;
	}

	// items: name -> quantity
	public static void PurchaseHard(Hashtable items, string source, int cost, EB.Action<PurchaseResult> onComplete)
	{
		WalletListener.Instance.Debit(cost, source, delegate(bool ok)
		{
			Complete(items, ok, onComplete);
		});
	}

	public static void PurchaseSoft(Hashtable items, string source, int cost, EB.Action<PurchaseResult> onComplete)
	{
		Complete(items, Profile.Instance.RemoveSoftCurrency(cost), onComplete);
	}

	static void Complete(Hashtable items, bool paid, EB.Action<PurchaseResult> onComplete)
	{
		if (paid)
		{
			foreach (DictionaryEntry e in items)
			{
				int count = Hub.Instance.InventoryManager.AddItem(e.Key.ToString(), Convert.ToInt32(e.Value));
				EB.Debug.Log("InventoryListener: bought " + e.Value + " " + e.Key + ", now " + count + "; rivets " + Profile.Instance.SoftCurrency + ", gears " + Profile.Instance.HardCurrency);
			}
			ScreenManager.Instance.BroadcastMessage("OnInventoryUpdated", SendMessageOptions.DontRequireReceiver);
		}
		onComplete(paid ? PurchaseResult.Success : PurchaseResult.Failed);
	}

	// Uses 'count' of an item; false when the inventory does not hold that many.
	public bool UseInGame(string name, int count)
	{
		InventoryManager inventory = Hub.Instance.InventoryManager;
		if (inventory.GetCount(name) < count)
		{
			return false;
		}
		inventory.UseItem(name, count);
		return true;
	}
}
