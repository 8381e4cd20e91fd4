using UnityEngine;
using Xunit;

public class StoreTests
{
	static void Tap(params string[] taps)
	{
		foreach (string t in taps)
		{
			Program.Tap(t);
			Engine.Run(60);
		}
	}

	static void Dump(Transform t, string ind)
	{
		System.Console.WriteLine(ind + t.name + (t.gameObject.activeSelf ? "" : " (off)"));
		foreach (Transform c in t) Dump(c, ind + "  ");
	}

	[Fact]
	public void Scratch()
	{
		World.Boot();
		Engine.Run(300);
		World.Prefab("BlockingUI").AddComponent<BlockingUI>();
		ScreenManager.Instance.OpenPopup("StoreUI");
		Engine.Run(60);
		Tap("WeaponButton", "CheckboxCategoryTab4");
		//dump
		Tap("WeaponUiItem (GameObject)[1] ID_INVENTORY_TELEPORTGRENADE_NAME", "ButtonSoftCurrency");
		Tap("CloseButton");
		foreach (Transform c in GameObject.Find("Grid").transform) System.Console.WriteLine(c.name + " " + c.gameObject.activeInHierarchy);
		Tap("WeaponUiItem (GameObject)[9] ID_INVENTORY_BLOWITUPFISH_NAME", "ButtonHardCurrency", "ButtonHardCurrency");
		System.Console.WriteLine("rivets " + Profile.Instance.SoftCurrency + " tg " + EB.Sparx.Hub.Instance.InventoryManager.GetCount("Teleport Grenade"));
	}
}
