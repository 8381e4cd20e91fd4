// The campaign and championship from the front end: the championship screen, a stage's info panel, the first
// stage's story and its game, and what a won game opens.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// Every test calls World.Boot before anything else, then drives the game only through taps, sent
/// messages and Engine.Run counts, so each assertion checks whatever state those steps leave.
/// </summary>
public class CampaignTests
{
	// From HomeUI, the campaign button: the championship screen once it has turned onto its world.
	static GameObject OpenChampionship()
	{
		Program.Tap("CampaignButton");
		Engine.Run(420);
		return ScreenManager.Instance.GetPopup("SinglePlayerUI");
	}

	/// <summary>
	/// The stub's Transform.Find returns null for a missing path, so a mistyped path fails here
	/// with a NullReferenceException rather than as an assertion.
	/// </summary>
	static bool Active(GameObject root, string path)
	{
		return root.transform.Find(path).gameObject.activeSelf;
	}

	// A single-player game that play starts, won with the points to the match's end (tests/MatchTests.cs); then the
	// level's objects go, as the front end's level would take them, and the results close to the home screen.
	static void Win(System.Action play, int points)
	{
		// A snapshot of every GameObject taken before play starts; anything present after the
		// match that is not in this set counts as part of the level and is destroyed below.
		Object[] frontEnd = Object.FindObjectsOfType(typeof(GameObject));
		play();
		MatchTests.Scene();
		Engine.Run(10);
		// The points go to player id 0u before EndGame is sent, so the match ends with that score
		// already counted.
		Scoring.Instance.AddScore(0u, points);
		MatchTests.Rpc("EndGame", 1f);
		// Except compares by reference, and only root objects are destroyed, leaving each child to
		// go with its root.
		foreach (GameObject g in Object.FindObjectsOfType(typeof(GameObject)).Except(frontEnd))
		{
			if (g.transform.parent == null) Object.Destroy(g);
		}
		Engine.Run(400);
	}

	/// <summary>
	/// division and stage are zero-based indices into ChampionshipData's divisions and that
	/// division's _stages; for example, WinStage(0, 2, 100) wins the third stage of the first
	/// division with 100 points.
	/// </summary>
	static void WinStage(int division, int stage, int points)
	{
		ChampionshipData champ = ChampionshipData.Instance;
		Win(() =>
		{
			champ.SetupGame(division, champ.GetDivision(division)._stages[stage]);
			champ.PlayGame();
		}, points);
	}

	[Fact]
	public void TheChampionshipShowsItsDivisionsAndStagesLockedUntilWon()
	{
		World.Boot();
		GameObject sp = OpenChampionship();
		GameObject divisions = sp.transform.Find("ControlsRootPanel/Divisions").gameObject;
		// The expected values follow the d0, d1, d2 order: only d0 has its Lock child hidden.
		Assert.Equal(new[] { false, true, true }, new[] { "d0", "d1", "d2" }.Select(d => Active(divisions, d + "/Lock")));

		StageItemControl[] stages = sp.GetComponentsInChildren<StageItemControl>();
		Assert.Equal(new[] { "junkyard", "moonbase", "volcano" }, stages.Select(s => s.Stage._level));
		// Of the three stages shown, only the first is marked Current, and the other two show
		// their Locked marker.
		Assert.Equal(new[] { true, false, false }, stages.Select(s => s.Current.activeSelf));
		Assert.Equal(new[] { false, true, true }, stages.Select(s => s.Locked.activeSelf));
		Assert.Equal("2", stages[1].Locked.GetComponentInChildren<UILabel>().text);

		// d1 is still locked, so tapping it must leave every stage item on division 0.
		Program.Tap("d1");
		Engine.Run(60);
		Assert.All(sp.GetComponentsInChildren<StageItemControl>(), s => Assert.Equal(0, s.Division));
	}

	[Fact]
	public void AStageShowsItsNameModeStarsAndHighScore()
	{
		World.Boot();
		// A 2000-point win is shown below to fill two of the three stars and still show the Star_0
		// target; the later 3500-point win fills the third star and hides that target.
		WinStage(0, 0, 2000);
		GameObject sp = OpenChampionship();
		StageItemControl[] stages = sp.GetComponentsInChildren<StageItemControl>();
		Assert.True(stages[0].Completed.activeSelf);
		Assert.True(stages[1].Current.activeSelf);

		// The info panel is opened by a message carrying the stage object rather than by a tap.
		sp.SendMessage("OnStageTouched", stages[0].Stage);
		Engine.Run(90);
		StageInfoPanelUI info = Object.FindObjectOfType(typeof(StageInfoPanelUI)) as StageInfoPanelUI;
		Assert.True(info.IsVisible());
		// Labels hold string ids, and the level name gets the stage number as a "1. " prefix.
		Assert.Equal("1. ID_GAME_ATTRIBUTE_LEVEL_JUNKYARD", info.LevelNameLabel.text);
		Assert.Equal("ID_GAME_ATTRIBUTE_GAMEMODE_DEATHMATCH", info.GameModeLabel.text);
		Assert.Equal(new[] { "upgrade_star_full_big", "upgrade_star_full_big", "upgrade_star_empty_big" }, info.Stars.Select(s => s.spriteName));
		GameObject target = info.transform.Find("InfoPanel/TargetHolder").gameObject;
		Assert.True(target.activeSelf);
		Assert.Equal("ID_UI_STAGEINFO_TARGET_SCORE", target.transform.Find("LabelTargetScoreTitle").GetComponent<UILabel>().text);
		Assert.True(Active(target, "Star_0"));

		WinStage(0, 0, 3500);
		// stages[0].Stage comes from the earlier screen, while OpenChampionship fetches the popup
		// that is current now to receive the message.
		OpenChampionship().SendMessage("OnStageTouched", stages[0].Stage);
		Engine.Run(90);
		info = Object.FindObjectOfType(typeof(StageInfoPanelUI)) as StageInfoPanelUI;
		target = info.transform.Find("InfoPanel/TargetHolder").gameObject;
		Assert.Equal("ID_UI_RESULTS_SCORE", target.transform.Find("LabelTargetScoreTitle").GetComponent<UILabel>().text);
		Assert.False(Active(target, "Star_0"));
		Assert.Equal("upgrade_star_full_big", info.Stars[2].spriteName);
	}

	[Fact]
	public void TheFirstStageTellsItsStoryThenPlayStartsItsGame()
	{
		World.Boot();
		OpenChampionship();
		// The name and energy are read before play, so the story line can be checked against the
		// name and the energy against a cost of one.
		string name = EB.Sparx.Hub.Instance.LoginManager.LocalUser.Name;
		int energy = Profile.Instance.Energy;
		// FindMe opens the current stage's info panel (see the store test below), and PlayButton
		// on that panel leads to the story popup.
		Program.Tap("FindMe");
		Engine.Run(90);
		Program.Tap("PlayButton");
		Engine.Run(90);

		StoryPopupUI story = ScreenManager.Instance.GetPopup("StoryPopupUI").GetComponent<StoryPopupUI>();
		Assert.Equal("The Bronze Division at last. Time to make a name for " + name + "!", story._popupLabel.text);
		Assert.Equal(name, story._leftSpeakerLabel.text);
		Assert.Equal("Rusty", story._rightSpeakerLabel.text);
		Program.Tap("NextBtn");
		Engine.Run(60);
		Assert.Equal("Another rookie in my junkyard? I'll sell your parts for scrap.", story._popupLabel.text);
		Assert.Equal("ID_UI_COMMON_DONE", story.transform.Find("NextBtn/LabelNext").GetComponent<UILabel>().text);
		// After the last story line no game exists yet; the game appears only after the next
		// NextBtn tap, whose label now reads as done.
		Assert.Null(EB.Sparx.Hub.Instance.GameManager.Game);

		Program.Tap("NextBtn");
		Engine.Run(60);
		Assert.Null(ScreenManager.Instance.GetPopup("StoryPopupUI"));
		EB.Sparx.Game game = EB.Sparx.Hub.Instance.GameManager.Game;
		Assert.Equal("junkyard", GameAttributes.GetValue(GameAttributes.AttributeType.Level));
		Assert.Equal("kOn", GameAttributes.GetValue(GameAttributes.AttributeType.Championship));
		// Skip(1) leaves out the first player; the remaining players carry the names Rusty and
		// Bolts.
		Assert.Equal(new[] { "Rusty", "Bolts" }, game.Players.Skip(1).Select(p => (string)p.Attributes["name"]));
		Assert.Equal(energy - 1, Profile.Instance.Energy);
	}

	[Fact]
	public void AWonMissionOpensTheNextOneAndPaysItsFirstWinXPOnce()
	{
		World.Boot();
		CampaignData campaign = CampaignData.Instance;
		// The first mission's PracticeRewardXp must be positive, or the later result of 0 for a
		// repeat win would prove nothing.
		int reward = campaign.Missions[0].GetComponent<SinglePlayerRewards>().PracticeRewardXp;
		Assert.True(reward > 0);

		// Each call wins mission 0 with 100 points and returns the RewardXP that RewardsManager
		// holds for that game.
		System.Func<int> win = () =>
		{
			Win(campaign.Missions[0].Play, 100);
			return RewardsManager.Instance.RewardXP;
		};
		Assert.Equal(reward, win());
		Assert.True(campaign.IsNextMissionUnlocked());
		// A second win of the same mission pays 0 XP, so the first-win reward is paid only once.
		Assert.Equal(0, win());

		// The first-boot tutorial is marked done before PracticeButton is tapped, and CampaignUI
		// then names mission 1, the mission the win unlocked.
		Profile.Instance.MarkTutorialDone(HomeUI.TUTORIAL_FIRSTBOOT);
		Program.Tap("PracticeButton");
		Engine.Run(60);
		GameObject ui = ScreenManager.Instance.GetPopup("CampaignUI");
		Assert.Equal(campaign.Missions[1].missionName, ui.transform.Find("GameInfoPanel/MissionName").GetComponent<UILabel>().text);
	}

	[Fact]
	public void TheLastStageOfADivisionRaisesTheDivisionUpToGold()
	{
		World.Boot();
		WinStage(0, 0, 100);
		WinStage(0, 1, 100);
		Assert.Equal(0, ChampionshipData.DivisionsUnlocked());
		Assert.Equal(0, UnlocksManager.Instance.unlockedDivision);
		WinStage(0, 2, 100);
		Assert.Equal(1, ChampionshipData.DivisionsUnlocked());
		Assert.Equal(1, UnlocksManager.Instance.unlockedDivision);

		for (int i = 3; i < 9; i++)
		{
			WinStage(i / 3, i % 3, 100);
		}
		// After all nine stages, DivisionsUnlocked reaches 2 while unlockedDivision reaches 3, so
		// the two values are not kept equal.
		Assert.Equal(2, ChampionshipData.DivisionsUnlocked());
		Assert.Equal(3, UnlocksManager.Instance.unlockedDivision);
		// The screen stack is set by hand, so returning to the front end lands on SinglePlayerUI
		// above HomeUI, where the gold completion popup is expected.
		Setup.Instance.nextScreenStack = new List<string> { "HomeUI", "SinglePlayerUI" };
		Setup.Instance.ReturnToFrontendScreen();
		Engine.Run(5);
		GameObject done = ScreenManager.Instance.GetPopup("CampaignDivisionCompletedUI");
		Assert.Equal("ID_UI_CAMPAIGN_GOLD_COMPLETE", done.transform.Find("LabelCongrats").GetComponent<UILabel>().text);
		Assert.Equal("champ_belt_gold", done.transform.Find("BeltSprite").GetComponent<UISprite>().spriteName);

		Program.Tap("CampaignDivisionCompletedUI/CloseButton");
		Engine.Run(5);
		Assert.Equal(0, UnlocksManager.Instance.unlockedDivision);
	}

	[Fact]
	public void TheStagePanelsStoreTakesATapAfterItOpens()
	{
		World.Boot();
		OpenChampionship();
		World.Tap("FindMe", "InfoPanel/StoreButton");
		Assert.Null(ScreenManager.Instance.GetPopup("SinglePlayerUI"));
		World.Tap("StoreUI/BackButton");
		Assert.NotNull(ScreenManager.Instance.GetPopup("SinglePlayerUI"));
	}

	[Fact]
	public void TheFirstCinematicShowsItsSubtitlesInTurnThenOpensTheChampionship()
	{
		World.Boot();
		// ShownAsteroid is cleared so that the campaign button plays the first cinematic; the test
		// expects the flag to be set again once the cinematic has closed.
		SinglePlayerUI.ShownAsteroid = false;
		Program.Tap("CampaignButton");
		Engine.Run(60);
		UILabel subtitle = ScreenManager.Instance.GetPopup("CampaignFirstCinematicUI").transform.Find("Label_Subtitle1").GetComponent<UILabel>();
		Assert.Equal("Far out in the belt, robots fight for scrap and glory.", subtitle.text);
		// 60 more steps bring the second subtitle, and 300 after that close the cinematic.
		Engine.Run(60);
		Assert.Equal("The championship waits for a new contender.", subtitle.text);
		Assert.Null(ScreenManager.Instance.GetPopup("SinglePlayerUI"));

		Engine.Run(300);
		Assert.Null(ScreenManager.Instance.GetPopup("CampaignFirstCinematicUI"));
		Assert.True(SinglePlayerUI.ShownAsteroid);
	}
}
