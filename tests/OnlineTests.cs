/*
 * Plays through the online front end and the in-game HUD of a networked game. Named controls are
 * pressed with World.Tap and Program.Tap, and frames are stepped with Engine.Run. Game state is
 * read back from the Hub's game manager, GameAttributes and the profile. Engine.Log serves both as
 * a progress signal and as a record of exceptions.
 */
using System.Collections.Generic;
using System.Linq;
using EB.Replication;
using EB.Sparx;
using UnityEngine;
using Xunit;

public class OnlineTests
{
	// A private game joined from the front end, what the level's scene holds, then what loading it sends; the mode's sequence orders the players.
	static int JoinPrivateGameWithItsHud()
	{
		World.Boot();
		World.Tap("OnlineButton", "PrivateMatchButton", "CodeInput=77", "PlayButton");
		// The returned log count lets callers examine only the entries written after the level
		// load.
		int before = Engine.Log.Count;
		GameObject cam = new GameObject("Main Camera");
		cam.tag = "MainCamera";
		cam.AddComponent<Camera>();
		cam.AddComponent<CameraController>();
		new GameObject("Level").AddComponent<LevelData>();
		// OnNetworkLoadedLevel is sent by hand once the camera and level objects exist.
		Setup.Instance.SendMessage("OnNetworkLoadedLevel");
		Engine.Run(5);
		GameHUD.Instance.SetPlayerOrder(new List<uint> { 0 });
		return before;
	}

	[Fact]
	public void OnlinePlayGoesFromModeToLevelSelectAndStartsAGameOnTheLevelPicked()
	{
		World.Boot();
		// GameModeItem_A opens the level select. Picking moonbase starts a public DeathMatch game
		// hosted locally and closes every popup.
		World.Tap("OnlineButton", "GameModeItem_A");
		Assert.NotNull(ScreenManager.Instance.GetPopup("MatchmakingLevelSelectUI"));

		World.Tap("MatchmakingLevelSelectUiItem([1] moonbase)");

		Game game = Hub.Instance.GameManager.Game;
		Assert.Equal("moonbase", GameAttributes.GetValue(GameAttributes.AttributeType.Level));
		Assert.Equal("DeathMatch", GameAttributes.GetValue(GameAttributes.AttributeType.GameMode));
		Assert.False(game.IsPrivate);
		Assert.True(game.IsHost);
		Assert.False(ScreenManager.Instance.PopupOpen);
	}

	// Alone in a deathmatch the local robot places first: the server's tuning pays 100 XP and rivets for that, and 0.1 of each a point.
	[Fact]
	public void OnlineMatchEndPaysTheTuningsRewardForThePlaceAndPoints()
	{
		World.Boot();
		World.Tap("OnlineButton", "GameModeItem_A");
		Program.Tap("MatchmakingLevelSelectUiItem([1] moonbase)");
		// Frames are stepped until the level-load log line appears. The loop is capped at 60
		// frames, so the test cannot hang if that line never comes.
		for (int i = 0; i < 60 && !Engine.Log.Contains("Loading level moonbase"); i++)
		{
			Engine.Frame();
		}
		MatchTests.Scene();
		Engine.Run(60);
		// 200 points at 0.1 each add 20 to the 100 for first place, so XP and rivets both rise by
		// 120.
		Scoring.Instance.AddScore(0, 200);
		int xp = Profile.Instance.XP, rivets = Profile.Instance.SoftCurrency;

		Manager.RPC("EndGame", RPCMode.All, 1f);
		Engine.Run(60);
		Assert.Equal(100 + 20, RewardsManager.Instance.RewardXP);
		Assert.Equal(100 + 20, RewardsManager.Instance.RewardRivets);
		Assert.Equal(rivets + 120, Profile.Instance.SoftCurrency);
		Assert.Equal(xp + 120, Profile.Instance.XP);
	}

	[Fact]
	public void PrivateGameIsMadeOnlyOnceACodeIsTyped()
	{
		World.Boot();
		// Without a code, Play makes no game and leaves PrivateGameUI open.
		World.Tap("OnlineButton", "PrivateMatchButton", "PlayButton");
		Assert.Null(Hub.Instance.GameManager.Game);
		Assert.NotNull(ScreenManager.Instance.GetPopup("PrivateGameUI"));

		World.Tap("CodeInput=77", "PlayButton");

		Assert.True(Hub.Instance.GameManager.Game.IsPrivate);
		Assert.Equal("MP", GameAttributes.GetValue(GameAttributes.AttributeType.Mode));
		Assert.False(ScreenManager.Instance.PopupOpen);
	}

	[Fact]
	public void HudChatShowsALineTypedAndSentAndKeepsItsLinesWhenTheInputButtonHides()
	{
		int before = JoinPrivateGameWithItsHud();

		// A message of only spaces goes first and adds no line and raises no exception. Only Hello
		// all appears, both on the HUD and in ChatUI.
		World.Tap("PhoneChatInput/PhoneChatInput=   ", "SendButton", "PhoneChatInput/PhoneChatInput=Hello all", "SendButton");

		Assert.DoesNotContain(Engine.Log.Skip(before), l => l.StartsWith("Exception"));
		HudChat hudChat = GameHUD.Instance.GetComponentInChildren<HudChat>();
		UILabel[] lines = hudChat.HudChatMessageObjects.Select(o => o.GetComponentInChildren<UILabel>()).Where(l => l.enabled).ToArray();
		Assert.Single(lines);
		Assert.EndsWith("Hello all", lines[0].text);
		ChatItem item = Assert.Single(ChatUI.Instance.GetComponentsInChildren<ChatItem>());
		Assert.Equal("Hello all", EB.UIUtils.GetLabelContents(item.gameObject, "ChatText"));

		// Hiding the chat input button leaves the line already shown active.
		GameHUD.Instance.SendMessage("OnHudChatAvailable", false);
		Assert.False(hudChat.InputButton.activeSelf);
		Assert.True(lines[0].gameObject.activeInHierarchy);
	}

	[Fact]
	public void HudOptionsMuteControlTogglesTheSoundAndLeaveAsksToConfirm()
	{
		JoinPrivateGameWithItsHud();
		GameObject cross = EB.Util.GetObjectExactMatch(GameHUD.Instance.gameObject, "Cross");
		Assert.False(cross.activeSelf);

		// Each tap on the mute control flips EB.Options.sound between 0 and 1, and the cross is
		// shown while sound is 0.
		World.Tap("Options/MuteControl");
		Assert.Equal(0, EB.Options.sound);
		Assert.True(cross.activeSelf);
		World.Tap("Options/MuteControl");
		Assert.Equal(1, EB.Options.sound);

		// Leave asks for confirmation through the dialog, whose title is a localisation key.
		World.Tap("Options/LeaveButton");
		GameObject dialog = ScreenManager.Instance.GetPopup("ConfirmationDialogUI");
		Assert.Equal("ID_UI_EXITGAME_MP_TITLE", EB.UIUtils.GetLabelContents(dialog, "LabelPopupTitle"));
	}
}
