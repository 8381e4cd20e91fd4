using System.Collections.Generic;
using EB.Sparx;
using UnityEngine;
using Xunit;

// Jobs that rest on the stand-ins answering as their callers expect: the player's name, saving, paused menus, the camera.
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
		Program.Tap("Input_Name=" + name);
		Program.Tap(button);
		Engine.Run(3);
	}

	[Fact]
	public void NameChosenInChangeNameUIShowsOnHomesNameButton()
	{
		World.Boot();
		GameObject ui = ChangeName();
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
		Choose("Robo", "ButtonHardCurrency");
		Assert.Equal(gears, Profile.Instance.HardCurrency);

		ChangeName();
		Choose("Bolt", "ButtonHardCurrency");
		Assert.Equal("Bolt", Hub.Instance.LoginManager.LocalUser.Name);
		Assert.Equal(gears - Tuning.Instance.NameChangeCost, Profile.Instance.HardCurrency);
		Assert.Null(ScreenManager.Instance.GetPopup("ChangeNameUI"));
	}

	[Fact]
	public void MatchEndSaveKeepsRewardsGivenAfterTheLastProfileSave()
	{
		World.Boot();
		Profile.Instance.Save();
		Profile.Instance.HoFPoints += 40;
		Hub.Instance.SaveLoadManager.Save(new ISaveLoadInterface[] { });

		Profile fresh = new GameObject("Fresh").AddComponent<Profile>();
		Engine.Run(3);
		Assert.Equal(40, fresh.HoFPoints);
	}

	[Fact]
	public void LeaveGameConfirmationOpensAndAnswersWhileTheMatchIsPaused()
	{
		World.Boot();
		World.Make<EBUI_TransitionInfo>(World.Prefab("ConfirmationDialogUI"), "Window");
		List<ConfirmationDialogUI.ButtonIds> got = new List<ConfirmationDialogUI.ButtonIds>();
		Time.timeScale = 0f;

		ScreenManager.Instance.Confirmation(true, "ID_UI_EXITGAME_MP_TITLE", "ID_UI_EXITGAME_MP_BODY", "ID_UI_COMMON_YES", "ID_UI_COMMON_NO", got.Add);
		GameObject dialog = ScreenManager.Instance.GetPopup("ConfirmationDialogUI");
		Engine.Run(15);
		Assert.Equal(0f, EB.Util.GetObjectExactMatch(dialog, "Window").transform.localPosition.y);

		EB.Util.GetObjectExactMatch(dialog, "ButtonLeft").SendMessage("OnClick");
		Engine.Run(15);
		Assert.Equal(new[] { ConfirmationDialogUI.ButtonIds.Left }, got);
		Assert.Null(ScreenManager.Instance.GetPopup("ConfirmationDialogUI"));
	}

	[Fact]
	public void ExplosionShownWithTheMonitorsUnsetCurves()
	{
		World.Boot();
		WeaponMonitor monitor = new GameObject("WeaponMonitor").AddComponent<WeaponMonitor>();
		monitor._visMaterial = new Material((Shader)null);
		monitor.Blast(Vector3.zero, 10f, 5f);
		Assert.Equal(0f, monitor._blastScale.Evaluate(0.5f));
	}
}
