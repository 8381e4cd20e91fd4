/*
 * Tests the game against the hub's server-side managers. Login should grant the starting inventory
 * only when the record is empty. Stats, profile fields, tutorials and unlocks should save and then
 * load into components newly added to a fresh GameObject. A billing answer of unpaid should
 * surface as a failure dialog in the currency store.
 */
using EB.Sparx;
using UnityEngine;
using Xunit;

public class ServerTests
{
	[Fact]
	public void LoginGrantsTheStartingInventoryOnlyToAnEmptyRecord()
	{
		World.Reset();
		// The rocket is added after Reset and before Start, so the record is not empty at login.
		// The starting grant is therefore skipped, and the grenade count stays 0.
		Hub.Instance.InventoryManager.AddItem("Rocket", 2);
		World.Start();
		Assert.True(Setup.Instance.IsLoggedIn);
		Assert.Equal(2, Hub.Instance.InventoryManager.GetCount("Rocket"));
		Assert.Equal(0, Hub.Instance.InventoryManager.GetCount("Grenade"));
	}

	[Fact]
	public void GameRecordsSaveAndLoadBackIntoFreshObjects()
	{
		World.Boot();
		StatManager.Instance.SetStat((int)StatManager.Stat.Kills, 7);
		Profile p = Profile.Instance;
		p.AddXP(1500);
		p.RemoveSoftCurrency(300);
		// The time is taken just before the energy is spent, because the restore time should be
		// exactly one hour after it.
		int at = EB.Time.Now;
		p.ConsumeEnergy(2);
		p.MarkTutorialDone("vault");
		UnlocksManager.Instance.Unlock("Rocket");
		Engine.Run(1);

		GameObject fresh = new GameObject("Fresh");
		StatManager s = fresh.AddComponent<StatManager>();
		Profile q = fresh.AddComponent<Profile>();
		UnlocksManager u = fresh.AddComponent<UnlocksManager>();
		// Three frames let the new components load the saved records. For example, 2000 rivets
		// minus 300 gives 1700, and XP 1500 gives level 2.
		Engine.Run(3);
		Assert.Equal(7f, s.GetStat((int)StatManager.Stat.Kills));
		Assert.Equal(0f, s.GetStat((int)StatManager.Stat.Wins));
		Assert.Equal(1500, q.XP);
		Assert.Equal(2, q.Level);
		Assert.Equal(1700, q.SoftCurrency);
		Assert.Equal(1, q.Energy);
		Assert.Equal(at + 3600, q.NextEnergyAt);
		Assert.True(q.IsTutorialDone("vault"));
		Assert.True(u.IsUnlocked("Rocket"));
	}

	[Fact]
	public void BillingAnswersUnpaidAndTheStoreReportsTheFailure()
	{
		World.Boot();
		Hub.Instance.WalletManager.Credit(5, "test");
		GameObject buy;
		StoreCurrencyUI store = PlayerRecordTests.Store(CurrencyType.Hard, out buy);
		// The store for hard currency sells for money. An unpaid answer should leave the wallet at
		// its 5 gears.
		store.OnItemSelected(buy);
		Engine.Run(1);
		GameObject dialog = ScreenManager.Instance.GetPopup("ConfirmationDialogUI");
		Assert.Equal("ID_UI_TRANSACTION_FAILED_UNKOWN", dialog.transform.Find("LabelDescription").GetComponent<UILabel>().text);
		Assert.Equal(5, Hub.Instance.WalletManager.Balance);
	}
}
