/*
 * Tests the front end's start. A title tap shows a blocking login screen, then the intro plays,
 * login completes, and HomeUI is left alone on the popup stack. The test also checks that the log
 * has no errors and that every item in the starting inventory was granted. The options screen
 * should open from home and close back to it.
 */
using UnityEngine;
using Xunit;

public class StartTests
{
	[Fact]
	public void TitleTapPlaysTheIntroThenLogsInToTheFrontEnd()
	{
		World.Reset();
		Program.Boot();
		Engine.Run(5);
		ScreenManager sm = ScreenManager.Instance;
		Assert.NotNull(sm.GetPopup("StartUI"));
		Assert.NotNull(sm.GetPersistentScreen("SplashUI"));
		Assert.False(sm.IsLoadingScreenUp);
		Assert.False(Setup.Instance.IsLoggedIn);

		Program.Tap("StartUI");
		// The second tap should not add another popup: the stack holds 2, the start screen and the
		// login block.
		Program.Tap("StartUI");
		Assert.Equal("ID_UI_LOGIN_BLOCKING_TITLE", EB.UIUtils.GetLabelContents(sm.GetPopup("BlockingUI"), "LabelTitle"));
		Assert.Equal(2, sm.GetPopupStack().Count);
		Engine.Run(1);
		Assert.Null(sm.GetPopup("BlockingUI"));
		Assert.NotNull(sm.GetPopup("IntroSequenceUI"));
		Assert.False(Setup.Instance.IsLoggedIn);

		// Sixty frames cover the intro and the login, after which the splash screen is gone.
		Engine.Run(60);
		Assert.True(Setup.Instance.IsLoggedIn);
		Assert.Null(sm.GetPopup("IntroSequenceUI"));
		Assert.NotNull(sm.GetPopup("HomeUI"));
		Assert.Single(sm.GetPopupStack());
		Assert.Null(sm.GetPersistentScreen("SplashUI"));
		Assert.Contains("OPEN POPUP ON HOMEUI", Engine.Log);
		Assert.DoesNotContain(Engine.Log, l => l.StartsWith("Exception") || l.StartsWith("Error"));
		foreach (System.Collections.DictionaryEntry item in InventoryDB.GetStartingInventory())
		{
			Assert.Equal((int)item.Value, EB.Sparx.Hub.Instance.InventoryManager.GetCount((string)item.Key));
		}
	}

	[Fact]
	public void OptionsButtonOpensTheOptionsScreenAndItsCloseButtonReturnsHome()
	{
		World.Boot();
		Program.Tap("OptionsButton");
		Engine.Run(1);
		Assert.Equal("OptionsUI", ScreenManager.Instance.GetPopupStack().Peek().name);

		Program.Tap("OptionsUI/CloseButton");
		Assert.Null(ScreenManager.Instance.GetPopup("OptionsUI"));
		Assert.Equal("HomeUI", ScreenManager.Instance.GetPopupStack().Peek().name);
	}
}
