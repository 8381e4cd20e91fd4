/*
 * Tests the player record through its screens and through Profile directly: energy spending, its
 * hourly timer and refills, XP levels, boost and currency purchases, the beginner sale clock and
 * level locks. Each test boots a fresh world, opens popups with Open, presses their buttons with
 * Click and jumps game time with Skip. Results are read back from Profile and from the hub's
 * wallet and inventory managers. ServerTests also uses Store to open the currency store.
 */
using UnityEngine;
using Xunit;

public class PlayerRecordTests
{
	internal static GameObject Open(string name)
	{
		GameObject g = ScreenManager.Instance.OpenPopup(name);
		// One frame lets the new popup set itself up before the caller looks for its children.
		Engine.Run(1);
		return g;
	}

	internal static void Click(GameObject root, string path)
	{
		root.transform.Find(path).SendMessage("OnClick");
		// Two frames let the click's work, and any popup it opens, finish before the test asserts.
		Engine.Run(2);
	}

	static void Skip(float secs)
	{
		// Sets timeScale to secs divided by Time.Step, so the single frame that follows spans secs
		// of game time; for example, Skip(3600) moves the clock one hour. The scale is then set
		// back to 1 so later frames run at normal speed.
		Time.timeScale = secs / Time.Step;
		Engine.Frame();
		Time.timeScale = 1f;
	}

	[Fact]
	public void EnergyTimerRestoresEnergyAfterTheGrantTime()
	{
		World.Boot();
		Profile p = Profile.Instance;
		Transform bar = Open("SinglePlayerUI").transform.Find("ControlsRootPanel");
		Engine.Run(2);
		Assert.Equal(3, p.Energy);
		p.ConsumeEnergy(1);
		p.ConsumeEnergy(1);
		// With two of the three energy points spent, one is left. After these frames the refill
		// timer shows a countdown from one hour.
		Engine.Run(40);
		Assert.Equal(1, p.Energy);
		Assert.Equal("59:59", bar.Find("TimeWidget/Label").GetComponent<UILabel>().text);
		// Jumping the full hour should restore one point, which takes energy from 1 to 2.
		Skip(3600);
		Engine.Run(40);
		Assert.Equal(2, p.Energy);
	}

	[Fact]
	public void GetMoreEnergyRefillsFreeOnceThenForGears()
	{
		World.Boot();
		Profile p = Profile.Instance;
		p.ConsumeEnergy(3);
		// The first refill from empty is free, fills energy back to 3 and leads to EnergyFullUI.
		Click(Open("GetMoreEnergyUI"), "OnFreeRefill/BuyEnergyButton");
		Assert.Equal(3, p.Energy);
		Assert.NotNull(ScreenManager.Instance.GetPopup("EnergyFullUI"));

		EB.Sparx.WalletManager w = EB.Sparx.Hub.Instance.WalletManager;
		p.ConsumeEnergy(3);
		ScreenManager.Instance.CloseAllPopups();
		GameObject open = Open("GetMoreEnergyUI");
		Click(open, "OnEnergyDefault/BuyEnergyButton");
		// With no gears the paid refill fails and leaves energy at 0. Crediting 25 gears and
		// buying again leaves 5, so the refill costs 20.
		Assert.Equal(0, p.Energy);
		Assert.NotNull(ScreenManager.Instance.GetPopup("CurrencyInsufficientUI"));
		w.Credit(25, "test");
		Click(open, "OnEnergyDefault/BuyEnergyButton");
		Assert.Equal(3, p.Energy);
		Assert.Equal(5, w.Balance);
	}

	[Fact]
	public void SeXPAwardsXPAndLevelsUpAtTheTuningThreshold()
	{
		World.Boot();
		Profile p = Profile.Instance;
		SeXP.CreateAtVP(new Vector3(0.5f, 0.5f, 0f), 999);
		Engine.Run(2);
		Assert.Equal(999, p.XP);
		Assert.Equal(1, p.Level);
		// 999 + 1501 = 2500 XP, which should be level 3 with a level progress of 0.5.
		SeXP.CreateAtVP(Vector3.zero, 1501);
		Engine.Run(2);
		Assert.Equal(2500, p.XP);
		Assert.Equal(3, p.Level);
		Assert.Equal(0.5f, p.LevelProgress);
	}

	[Fact]
	public void BoostStoreBuysWithRivetsOrGearsIntoTheInventory()
	{
		World.Boot();
		GameObject g = Open("StorePurchaseBoostUI");
		StorePurchaseBoostUI store = g.GetComponent<StorePurchaseBoostUI>();
		EB.Sparx.InventoryManager inv = EB.Sparx.Hub.Instance.InventoryManager;
		EB.Sparx.WalletManager w = EB.Sparx.Hub.Instance.WalletManager;
		Profile p = Profile.Instance;

		store.SetParameters(InventoryDB.GetMetaData(EB.Hash.StringHash("Health Pack")));
		Click(g, "ButtonSoftCurrency");
		// The health pack is bought with rivets; the test expects 1800 rivets and 3 packs
		// afterwards.
		Assert.Equal(1800, p.SoftCurrency);
		Assert.Equal(3, inv.GetCount("Health Pack"));

		store.SetParameters(InventoryDB.GetMetaData(EB.Hash.StringHash("Jetpack")));
		Click(g, "ButtonHardCurrency");
		// Without gears the jetpack is not added. After 15 gears are credited the purchase goes
		// through and leaves 5, so it costs 10.
		Assert.Equal(0, inv.GetCount("Jetpack"));
		w.Credit(15, "test");
		Click(g, "ButtonHardCurrency");
		Assert.Equal(1, inv.GetCount("Jetpack"));
		Assert.Equal(5, w.Balance);
	}

	// The currency store opened for a currency, as the store opens it, with the server's offers; and the buy button of its first offer.
	internal static StoreCurrencyUI Store(CurrencyType kind, out GameObject buy)
	{
		StoreCurrencyUI store = ScreenManager.Instance.OpenPopup("StoreCurrencyUI", false, true).GetComponent<StoreCurrencyUI>();
		// The kind is set before the frames run, so the grid that is read afterwards is built for
		// that currency.
		store.currencyType = kind;
		Engine.Run(2);
		buy = store.transform.Find("Panel/Grid").GetChild(0).Find("GetMoreButton").gameObject;
		return store;
	}

	[Fact]
	public void CurrencyStoreBuysRivetsWithGearsFromTheWallet()
	{
		World.Boot();
		GameObject buy;
		StoreCurrencyUI store = Store(CurrencyType.Soft, out buy);
		EB.Sparx.WalletManager w = EB.Sparx.Hub.Instance.WalletManager;
		w.Credit(15, "test");
		store.OnItemSelected(buy);
		Engine.Run(1);
		Click(ScreenManager.Instance.GetPopup("ConfirmationDialogUI"), "ButtonLeft");
		Assert.Equal(3000, Profile.Instance.SoftCurrency);
		Assert.Equal(5, w.Balance);
		// This click dismisses the dialog left by the first purchase. With only 5 gears left, the
		// second purchase leaves rivets at 3000 and shows the failure text.
		Click(ScreenManager.Instance.GetPopup("ConfirmationDialogUI"), "ButtonLeft");
		store.OnItemSelected(buy);
		Engine.Run(1);
		Click(ScreenManager.Instance.GetPopup("ConfirmationDialogUI"), "ButtonLeft");
		Assert.Equal(3000, Profile.Instance.SoftCurrency);
		GameObject dialog = ScreenManager.Instance.GetPopup("ConfirmationDialogUI");
		Assert.Equal("ID_UI_TRANSACTION_FAILED_UNKOWN", dialog.transform.Find("LabelDescription").GetComponent<UILabel>().text);
	}

	[Fact]
	public void BeginnerSaleRunsFortyEightHoursFromTheMultiplayerTutorial()
	{
		World.Boot();
		Profile p = Profile.Instance;
		Assert.False(p.HasBeginnerSaleStarted());
		// Finishing the multiplayer tutorial starts the sale. The two hour digits read 4 and 8 for
		// a 48-hour run.
		p.MarkTutorialDone(HomeUI.TUTORIAL_MP);
		GameObject open = Open("BeginnerSaleUI");
		Engine.Run(1);
		Assert.Equal("4", open.transform.Find("Timer/Active/LabelHour0").GetComponent<UILabel>().text);
		Assert.Equal("8", open.transform.Find("Timer/Active/LabelHour1").GetComponent<UILabel>().text);
		Skip(48 * 3600);
		Engine.Run(1);
		Assert.True(p.HasBeginnerSaleExpired());
		Assert.False(open.transform.Find("Timer/Active").gameObject.activeSelf);
		Assert.True(open.transform.Find("Timer/SaleEnded").gameObject.activeSelf);
	}

	[Fact]
	public void ItemsAboveThePlayersLevelStayLockedUntilUnlockedOrReached()
	{
		World.Boot();
		InventoryDB.MetaData rocket = InventoryDB.GetMetaData(EB.Hash.StringHash("Rocket"));
		InventoryDB.MetaData mine = InventoryDB.GetMetaData(EB.Hash.StringHash("Land Mine"));
		Assert.True(rocket.IsLocked);
		// Unlocking the rocket by name clears its lock. The land mine stays locked until 3000 XP
		// raises the player's level.
		UnlocksManager.Instance.Unlock("Rocket");
		Assert.False(rocket.IsLocked);
		Assert.True(mine.IsLocked);
		Profile.Instance.AddXP(3000);
		Assert.False(mine.IsLocked);
	}
}
