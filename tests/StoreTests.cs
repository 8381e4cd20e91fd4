/*
 * Tests the stores, daily offers and the vault by tapping through the front end the way a player
 * would. Item finds a weapon's entry in the grid, and Count reads how many of a prize the player
 * holds. Purchases are checked against rivets, gears, energy and inventory counts. Vault tests
 * also call the gacha manager directly to cover token and price checks, spin results and restock
 * staleness.
 */
using System.Collections.Generic;
using EB.Sparx;
using UnityEngine;
using Xunit;

public class StoreTests
{
	// The weapon store's item for a weapon, by the name the store gives it.
	static string Item(string weapon)
	{
		foreach (Transform c in ScreenManager.Instance.GetPopup("StoreWeaponUI").transform.Find("Panel/Grid"))
		{
			if (c.name.EndsWith(" ID_INVENTORY_" + weapon + "_NAME")) return c.name;
		}
		return null;
	}

	static InventoryManager Inventory { get { return Hub.Instance.InventoryManager; } }

	[Fact]
	public void WeaponStoreSellsAWeaponForRivetsIntoTheInventory()
	{
		World.Boot();
		World.Tap("StoreButton", "WeaponButton");
		World.Tap(Item("TELEPORTGRENADE"), "ButtonSoftCurrency");
		// Buying the teleport grenade should leave 1850 rivets and 10 grenades, and the purchase
		// screen's Count label shows 10.
		Assert.Equal(1850, Profile.Instance.SoftCurrency);
		Assert.Equal(10, Inventory.GetCount("Teleport Grenade"));
		Assert.Equal("10", EB.UIUtils.GetLabelContents(ScreenManager.Instance.GetPopup("StorePurchaseWeaponUI"), "Count"));
	}

	[Fact]
	public void AWeaponDearerThanTheWalletOpensTheInsufficientCurrencyScreenUntilTheGearsAreThere()
	{
		World.Boot();
		World.Tap("StoreButton", "WeaponButton", "CheckboxCategoryTab3");
		Hub.Instance.WalletManager.Credit(40, "test");
		// Forty gears buy 5 fish and leave 0 gears. A second buy should open the hard-currency
		// shortfall screen and leave the count unchanged. Crediting 25 and retrying brings the
		// count to 10 and leaves 5 gears.
		World.Tap(Item("BLOWITUPFISH"), "ButtonHardCurrency");
		Assert.Equal(5, Inventory.GetCount("Blow-It-Up-Fish"));
		Assert.Equal(0, Profile.Instance.HardCurrency);
		World.Tap("ButtonHardCurrency");
		GameObject insufficient = ScreenManager.Instance.GetPopup("CurrencyInsufficientUI");
		Assert.Equal("ID_UI_CURRENCY_INSUFFICIENT_TITLE_HARD", EB.UIUtils.GetLabelContents(insufficient, "LabelTitle"));
		Assert.Equal(5, Inventory.GetCount("Blow-It-Up-Fish"));

		Hub.Instance.WalletManager.Credit(25, "test");
		World.Tap("CurrencyInsufficientUI/CloseButton", "ButtonHardCurrency");
		Assert.Equal(10, Inventory.GetCount("Blow-It-Up-Fish"));
		Assert.Equal(5, Profile.Instance.HardCurrency);
	}

	[Fact]
	public void CurrencyStoreListsTheServersGearOffersAndABuyForMoneyAnswersUnpaid()
	{
		World.Boot();
		World.Tap("StoreButton", "CurrencyButton");
		Transform grid = ScreenManager.Instance.GetPopup("StoreCurrencyUI").transform.Find("Panel/Grid");
		// Three gear offers are listed, and no blocking screen is left over after they load.
		Assert.Equal(3, grid.childCount);
		Assert.Null(ScreenManager.Instance.GetPopup("BlockingUI"));

		// The offer bought with money answers unpaid, so the gears stay at 0 and the screen for
		// buying rivets with gears opens.
		World.Tap("Grid/[1] CurrencyOffer - 550 for '$9.99'/GetMoreButton");
		Assert.Contains("WalletManager: 550 for $9.99 answers unpaid", Engine.Log);
		Assert.Equal(0, Profile.Instance.HardCurrency);
		GameObject offer = ScreenManager.Instance.GetPopup("CurrencyInsufficientHardToBuySoftUI");
		Assert.Equal(100, offer.GetComponentInChildren<StoreCurrencyInteractive>().purchaseOption.quantity);
	}

	[Fact]
	public void APlayedStageUsesEnergyThatTheEnergyButtonRefills()
	{
		World.Boot();
		Program.Tap("CampaignButton");
		// The 420 frames give the campaign scene time to load before its buttons are tapped.
		Engine.Run(420);
		World.Tap("FindMe", "PlayButton", "NextBtn", "NextBtn");
		// Playing a stage costs one energy. After the player leaves and returns, the energy button
		// refills to 3.
		Assert.Equal(2, Profile.Instance.Energy);
		Hub.Instance.GameManager.LeaveGame();
		Engine.Run(60);
		Program.Tap("CampaignButton");
		Engine.Run(420);
		World.Tap("EnergyButton", "BuyEnergyButton");
		Assert.Equal(3, Profile.Instance.Energy);
		Assert.NotNull(ScreenManager.Instance.GetPopup("EnergyFullUI"));
	}

	[Fact]
	public void DailyOffersShowOnTheFrontEndAndGiveOneOfferADay()
	{
		World.Boot();
		Profile.Instance.MarkTutorialDone(HomeUI.TUTORIAL_FIRSTBOOT);
		Profile.Instance.MarkTutorialDone(HomeUI.TUTORIAL_MP);
		Hub.Instance.LoginManager.LocalUser.Name = "Robo";
		// With both tutorials done and a name set, leaving the store should show the daily offers.
		World.Tap("StoreButton", "StoreUI/BackButton");
		Assert.NotNull(ScreenManager.Instance.GetPopup("DailyOffersUI"));

		// The second collect on the same day adds nothing, so rivets stay at 2500 and the
		// collected count stays at 1.
		World.Tap("ButtonCollect", "ButtonCollect");
		Assert.Equal(2500, Profile.Instance.SoftCurrency);
		Assert.Equal(1, Profile.Instance.DailyOffersCollected);
		// One frame is scaled to a full day, so the next offer becomes collectable.
		Time.timeScale = 86400f / Time.Step;
		Engine.Frame();
		Time.timeScale = 1f;
		World.Tap("ButtonCollect");
		Assert.Equal(5, Profile.Instance.HardCurrency);
		Assert.Equal(2, Profile.Instance.DailyOffersCollected);
		World.Tap("DailyOffersUI/CloseButton");
		Assert.True(Profile.Instance.DailyOffersSeen);
	}

	[Fact]
	public void VaultSpinsTheFreeTokenForOnePrizeOfItsBoxShowsItAndTakesTapsAgain()
	{
		World.Boot();
		World.Tap("VaultButton", "BackButton", "VaultButton", "ButtonFree");
		GachaBox box = Hub.Instance.GachaManager.GetGachaSet("base").Boxes[0];
		List<GachaPossiblePrize> prizes = new List<GachaPossiblePrize>(box.PossiblePrizes);
		// Records each possible prize's count before the spin, so the spin's single win can be
		// found by comparing counts afterwards.
		List<int> before = prizes.ConvertAll(Count);
		World.Tap("ButtonSpin");
		Engine.Run(400); // the spin's clip, then its prizes shown ever slower, the last one held
		Assert.Contains(Engine.Log, l => l.StartsWith("Gacha server: base/bronze paid by token_bronze gives "));
		// Exactly one prize's count should rise, the bronze token should be used up and the free
		// bundle should be gone.
		Assert.Single(prizes.FindAll(p => Count(p) > before[prizes.IndexOf(p)]));
		Assert.Equal(0, Inventory.GetCount("token_bronze"));
		Assert.False(VaultTimer.Instance.FreeBundleAvailable);
		Assert.NotEmpty(ScreenManager.Instance.GetPopup("GachaUI").transform.Find("Spinner/RewardDetails/ItemName").GetComponent<UILabel>().text);

		int rivets = Profile.Instance.SoftCurrency;
		World.Tap("ButtonSoft", "ButtonSpin");
		Engine.Run(400);
		Assert.Contains(Engine.Log, l => l.StartsWith("Gacha server: base/bronze paid by currency gives "));
		// The rivet spin should cost the box's soft-currency price.
		Assert.Equal(rivets - box.SoftCurrency.Cost, Profile.Instance.SoftCurrency);
		World.Tap("BackButton");
		Assert.Equal("HomeUI", ScreenManager.Instance.GetPopupStack().Peek().name);
	}

	[Fact]
	public void TheVaultTutorialGivesATokenForTheTutorialBoxOnTheFirstSpin()
	{
		World.Boot();
		Profile.Instance.MarkTutorialDone(HomeUI.TUTORIAL_FIRSTBOOT);
		Hub.Instance.LoginManager.LocalUser.Name = "Robo";
		World.Tap("StoreButton", "StoreUI/BackButton");
		Assert.Equal(1, Inventory.GetCount(GachaManager.GachaConfig.DefaultTutorialBoxName));
		Assert.Null(ScreenManager.Instance.GetPopup("ErrorUI"));

		World.Tap("VaultButton", "ButtonFree", "ButtonSpin");
		// Spinning the tutorial box uses its token and gives rockets, and the free bundle stays
		// available.
		Assert.Equal(0, Inventory.GetCount(GachaManager.GachaConfig.DefaultTutorialBoxName));
		Assert.Equal(8, Inventory.GetCount("Rocket"));
		Assert.True(VaultTimer.Instance.FreeBundleAvailable);
	}

	[Fact]
	public void AVaultPickNeedsTheTokensOrThePriceAndARestockMakesANewVersion()
	{
		World.Boot();
		GachaManager vault = GachaManager.Instance;
		int picks = 0;
		// With no token held, the pick should not return a non-null result, so picks stays 0.
		vault.DoGachaPick("base", "bronze", 0, 0, "token", (r, xp, prespin) => picks += r == null ? 0 : 1);
		Assert.Equal(0, picks);
		Profile.Instance.RemoveSoftCurrency(500);
		GachaManager.GachaResult result = null;
		vault.DoGachaPick("base", "bronze", 0, 500, "", (r, xp, prespin) => result = r);
		// After removing 500 rivets, the expected balance is 1500, plus the reward only when the
		// pick returns rivets ("sc").
		Assert.Equal(1500 + (result.rewardType == "sc" ? result.rewardCount : 0), Profile.Instance.SoftCurrency);

		bool fresh = false;
		vault.CheckGachaTimestamp(ok => fresh = ok);
		Assert.True(fresh);
		Engine.Run(60);
		// After the restock, the stored timestamp is stale. Initialize makes it fresh again.
		vault.Restock(null);
		vault.CheckGachaTimestamp(ok => fresh = ok);
		Assert.False(fresh);
		vault.Initialize();
		vault.CheckGachaTimestamp(ok => fresh = ok);
		Assert.True(fresh);
	}

	static int Count(GachaPossiblePrize prize)
	{
		// An "sc" prize is counted by the rivet balance. Any other prize is counted in the
		// inventory under its Data name.
		return prize.Type == "sc" ? Profile.Instance.SoftCurrency : Inventory.GetCount(prize.Data);
	}
}
