/*
 * Tests the naming flow from the home screen's player button. The test opens ChangeNameUI, enters
 * a name, and presses Done or the paid button. It then checks the local user's name, the gear
 * balance and the label on the home screen.
 */
using EB.Sparx;
using UnityEngine;
using Xunit;

// Jobs that rest on the stand-ins answering as their callers expect: the player's name.
public class StandInJobTests
{
	static GameObject ChangeName()
	{
		Program.Tap("PlayerButton");
		Engine.Run(1);
		return ScreenManager.Instance.GetPopup("ChangeNameUI");
	}

	static void Choose(string name, string button)
	{
		// The "Input_Name=" tap sets the name field's text before the button is tapped. The three
		// frames that follow let the result settle.
		Program.Tap("Input_Name=" + name);
		Program.Tap(button);
		Engine.Run(3);
	}

	[Fact]
	public void NameChosenInChangeNameUIShowsOnHomesNameButton()
	{
		World.Boot();
		GameObject ui = ChangeName();
		// On first naming, the paid button and the close button are hidden, so Done is the only
		// way out.
		Assert.False(EB.Util.GetObjectExactMatch(ui, "ButtonHardCurrency").activeSelf);
		Assert.False(EB.Util.GetObjectExactMatch(ui, "CloseButton").activeSelf);

		Choose("Robo", "ButtonDone");
		Assert.Equal("Robo", Hub.Instance.LoginManager.LocalUser.Name);
		Assert.Equal("HomeUI", ScreenManager.Instance.GetPopupStack().Peek().name);
		Assert.Equal("Robo", EB.UIUtils.GetLabelContents(ScreenManager.Instance.GetPopup("HomeUI"), "PlayerButton"));
	}

	[Fact]
	public void RenamePaysGearsOnlyForANewName()
	{
		World.Boot();
		Hub.Instance.LoginManager.LocalUser.Name = "Robo";
		Hub.Instance.WalletManager.Credit(60, "level up");
		int gears = Profile.Instance.HardCurrency;
		GameObject ui = ChangeName();
		Assert.False(EB.Util.GetObjectExactMatch(ui, "ButtonDone").activeSelf);
		Assert.Equal("Robo", EB.Util.GetObjectExactMatch(ui, "Input_Name").GetComponent<UIInput>().text);
		// Done is hidden and the field is prefilled with the current name. Resubmitting "Robo"
		// through the paid button costs nothing; "Bolt" costs NameChangeCost and closes the popup.
		Choose("Robo", "ButtonHardCurrency");
		Assert.Equal(gears, Profile.Instance.HardCurrency);

		ChangeName();
		Choose("Bolt", "ButtonHardCurrency");
		Assert.Equal("Bolt", Hub.Instance.LoginManager.LocalUser.Name);
		Assert.Equal(gears - Tuning.Instance.NameChangeCost, Profile.Instance.HardCurrency);
		Assert.Null(ScreenManager.Instance.GetPopup("ChangeNameUI"));
	}
}
