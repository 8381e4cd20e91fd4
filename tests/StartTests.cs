using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void StartLogsInLoadsTheDataAndOpensTheFrontEnd()
	{
		World.Boot();

		Assert.True(Setup.Instance.IsLoggedIn);
		Assert.True(InventoryDB.HasWeapons());
		Assert.NotNull(ScreenManager.Instance.GetPopup("HomeUI"));
		Assert.Contains("OPEN POPUP HomeUI", Engine.Log);
		foreach (System.Collections.DictionaryEntry item in InventoryDB.GetStartingInventory())
		{
			Assert.Equal((int)item.Value, EB.Sparx.Hub.Instance.InventoryManager.GetCount((string)item.Key));
		}
	}
}
