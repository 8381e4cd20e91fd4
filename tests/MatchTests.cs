// A single-player match: the first championship stage started as its Play button does, in a level scene built as its
// file would hold it; turns and the match end are the RPCs its game mode's sequence sends.
using EB.Replication;
using UnityEngine;
using Xunit;

public class MatchTests
{
	/// <summary>
	/// Looked up on every access, so Play, which starts this stage, and the awards test, which
	/// checks its first-time flag and awards, always refer to the same first stage of division 0.
	/// </summary>
	static Division.Stage Stage { get { return ChampionshipData.Instance.GetDivision(0)._stages[0]; } }

	// What the level's scene holds: the camera, the level with its ground, navigation cells and spawn points, crate
	// locators, and the managers the level's objects look up.
	internal static void Scene()
	{
		GameObject cam = new GameObject("Main Camera", typeof(Camera), typeof(CameraController));
		cam.tag = "MainCamera";
		cam.GetComponent<Camera>().orthographic = true;
		GameObject level = new GameObject("Level");
		// The level stays inactive while its LevelData fields are filled and is activated after
		// the spawn points are set, so the component's Awake and OnEnable, which Unity defers on
		// an inactive object, run with the finished data.
		level.SetActive(false);
		LevelData data = level.AddComponent<LevelData>();
		data.collisionRegionsInX = data.collisionRegionsInY = 1;
		// A 1×1 grid with one region whose polygon is the rectangle (0,0)–(102.4,10); 102.4 is the
		// 64 cells × 1.6 wide navigation grid.
		data._collisionRegions = new[] { new LevelData.CollisionRegionInfo(new[] { 0 }, new[] { 0f, 0f, 102.4f, 0f, 102.4f, 10f, 0f, 10f }) };
		data._cellsInX = 64;
		data._cellsInY = 32;
		data._cellDim = 1.6f;
		data._navCells = new int[64 * 32];
		// Fills only the first 448 (64 × 7) entries: indices 0–383, the first six rows of 64, are
		// blocked terrain and 384–447 are walkable; every other entry keeps the array's default of
		// 0.
		for (int i = 0; i < 64 * 7; i++)
		{
			data._navCells[i] = i < 64 * 6 ? Navigation.NavWorld.cCellTerrainBlocked : Navigation.NavWorld.cCellWalkable;
		}
		data.spawnPoints = new[]
		{
			new LevelData.SpawnPoint { _name = "spawn_player", _pos = new Vector2(0.3f, 0.25f) },
			new LevelData.SpawnPoint { _name = "spawn_ai_1", _pos = new Vector2(0.5f, 0.25f) },
			new LevelData.SpawnPoint { _name = "spawn_ai_2", _pos = new Vector2(0.7f, 0.25f) },
		};
		level.SetActive(true);
		new GameObject("Firing", typeof(Firing), typeof(PlayerHUD));
		new GameObject("WeaponMonitor").AddComponent<WeaponMonitor>()._visMaterial = new Material((Shader)null);
		LootManager loot = new GameObject("LootManager", typeof(AudioEmitter)).AddComponent<LootManager>();
		// Each loot array holds the same loaded prefab three times.
		GameObject xp = (GameObject)Resources.Load("Loot/Xp"), rivets = (GameObject)Resources.Load("Loot/Rivets");
		loot._lootXpPrefabs = new[] { xp, xp, xp };
		loot._lootRivetsPrefabs = new[] { rivets, rivets, rivets };
		GameObject locators = new GameObject("Locators");
		// Three crate locators named Crates/Crate0 to Crate2 under Locators, at x = 15, 27 and 39
		// and y = 20.
		for (int i = 0; i < 3; i++)
		{
			World.Node(locators, "Crates/Crate" + i).transform.position = new Vector3(15 + 12 * i, 20, 0);
		}
	}

	// The first stage started from its Play button's code, with the level loaded; the local robot.
	static Player Play()
	{
		// The game is started before the level's objects exist; the 60 steps after Scene let the
		// match pick them up before the local player is read.
		World.Boot();
		ChampionshipData.Instance.SetupGame(0, Stage);
		ChampionshipData.Instance.PlayGame();
		Scene();
		Engine.Run(60);
		return LevelData.Instance.GetPlayer();
	}

	internal static void Rpc(string method, params object[] args)
	{
		// Goes to RPCMode.All, so the local game also runs the call, the same way the game mode's
		// own messages arrive.
		Manager.RPC(method, RPCMode.All, args);
	}

	// The local robot's turn: as the HUD's buttons do, it aims the weapon along aim and fires.
	static void Shoot(Player me, string weapon, Vector3 aim)
	{
		// The first argument selects whose turn it is: 0u here for the local robot, while the bot
		// test passes 1u.
		Rpc("NextTurn", 0u, 30f);
		me.SelectWeapon(Arsenal.GetWeaponIndex(weapon));
		PlayerControlByGUI pad = me.GetComponent<PlayerControlByGUI>();
		pad.InputStartAim();
		pad.InputAim(aim);
		// Ten steps with the aim held before release; the 100 steps after firing give the shot
		// time to land before EndTurn.
		Engine.Run(10);
		pad.InputEndAim();
		pad.InputEndFire();
		Engine.Run(100);
		Rpc("EndTurn", 0u, 1u);
	}

	[Fact]
	public void LevelLoadSpawnsTheRobotsAndTheLocalOneMovesAimsAndShootsABot()
	{
		Player me = Play();
		Assert.Contains("Loading level junkyard", Engine.Log);
		Assert.Equal(3, LevelData.Instance.GetPlayerCount());
		Player bot = LevelData.Instance.GetPlayer(1);
		Assert.True(bot.IsAI);
		Assert.Equal("Rocket", bot.CurrentWeapon.name);
		Assert.NotNull(GameHUD.Instance);

		Rpc("NextTurn", 0u, 30f);
		PlayerControlByGUI pad = me.GetComponent<PlayerControlByGUI>();
		float x = me.transform.position.x;
		pad.InputStartMove();
		pad.InputMoveDir(new Vector3(10, 0, 0));
		Engine.Run(20);
		pad.InputEndMove();
		// A drag of 10 to the right held for 20 steps must carry the robot more than 2 units.
		Assert.True(me.transform.position.x > x + 2);

		int rockets = EB.Sparx.Hub.Instance.InventoryManager.GetCount("Rocket");
		Shoot(me, "Rocket", new Vector3(0.8f, 0.3f, 0));
		Assert.Equal(rockets - 1, EB.Sparx.Hub.Instance.InventoryManager.GetCount("Rocket"));
		// One rocket must hurt the bot without killing it: its health ends between 80 and 95
		// percent.
		Assert.InRange(bot.HealthPercent, 80f, 95f);
		Assert.True(Scoring.Instance.GetScoreByPlayer(0) > 0);
	}

	[Fact]
	public void BotTakesItsTurnPicksAWeaponAndFires()
	{
		Player me = Play();
		AISimple.onlyAttackPlayer = true;
		// Raises the local score to AISimple._AdvancedInventoryThreshold before the bot's turn;
		// the last assert checks that the bot's projectile list is not empty.
		Scoring.Instance.AddScore(me.PlayerId, AISimple._AdvancedInventoryThreshold);
		Rpc("NextTurn", 1u, 30f);
		// 600 steps of the bot's turn, with onlyAttackPlayer set, must leave the local robot hurt.
		Engine.Run(600);
		Assert.True(me.HealthPercent < 100f);
		Assert.NotEmpty(LevelData.Instance.GetPlayer(1).GetComponent<AISimple>()._myArsenal[(int)Weapon.Type.kProjectile]._weaponIndices);
	}

	[Fact]
	public void ShotRobotDiesCountsAKillAndRespawns()
	{
		Player me = Play();
		Player bot = LevelData.Instance.GetPlayer(1);
		// At most five shots, stopping as soon as the bot is dying, so exactly one kill and one
		// death are counted.
		for (int i = 0; i < 5 && !bot.IsDying; i++)
		{
			Shoot(me, "Elephant Gun", new Vector3(0.8f, 0.3f, 0));
		}
		Assert.True(bot.IsDying);
		Assert.Equal(1, Scoring.Instance.GetKillsByPlayer(0));
		Assert.Equal(1, Scoring.Instance.GetDeathsByPlayer(1));
		// 300 steps must bring the bot back alive at full health.
		Engine.Run(300);
		Assert.False(bot.IsDying);
		Assert.Equal(100f, bot.HealthPercent);
	}

	static Crate Find(Crate.Type type)
	{
		// Returns the first crate of the given type, or null if none exists.
		foreach (Crate c in Object.FindObjectsOfType(typeof(Crate)))
		{
			if (c.CrateType == type)
			{
				return c;
			}
		}
		return null;
	}

	[Fact]
	public void CrateBreaksWhenARobotWalksIntoItAndItsLootIsPickedUp()
	{
		Player me = Play();
		Crate crate = Find(Crate.Type.kWeapon);
		int rockets = EB.Sparx.Hub.Instance.InventoryManager.GetCount("Rocket");
		Rpc("NextTurn", 0u, 30f);
		PlayerControlByGUI pad = me.GetComponent<PlayerControlByGUI>();
		pad.InputStartMove();
		// Walks toward the crate whichever side of the robot it lies on.
		pad.InputMoveDir(new Vector3(crate.transform.position.x > me.transform.position.x ? 10 : -10, 0, 0));
		Engine.Run(60);
		// Unity's overloaded == is true for a destroyed object, while the C# reference still reads
		// quantity and pointValue for the next two checks.
		Assert.True(crate == null);
		Assert.Equal(rockets + crate.quantity, EB.Sparx.Hub.Instance.InventoryManager.GetCount("Rocket"));
		Assert.Equal(crate.pointValue, Scoring.Instance.GetScoreByPlayer(0));
	}

	[Fact]
	public void VaultThatFallsOffTheLevelIsSpawnedAgainAtTheNextTurn()
	{
		Play();
		CrateManager.Instance.SpawnCoin();
		Engine.Run(1);
		Crate vault = Find(Crate.Type.kVault);
		// x = 120 lies past the level's 102.4 width, so the vault falls off the level and is
		// destroyed within 90 steps.
		Misc.DiscoverBody(vault.gameObject).Position = new Microsoft.Xna.Framework.FVector2(120, 20);
		Engine.Run(90);
		Assert.True(vault == null);
		Assert.Null(Find(Crate.Type.kVault));
		// A vault must exist again one step after the next turn starts.
		Rpc("NextTurn", 0u, 30f);
		Engine.Run(1);
		Assert.NotNull(Find(Crate.Type.kVault));
	}

	// A finger put on the HUD's control, dragged by drag and held for some frames, then lifted, as NGUI's UICamera sends it.
	static void Touch(string control, Vector2 drag, int frames)
	{
		GameObject g = EB.Util.GetObjectExactMatch(GameHUD.Instance.gameObject, control);
		// The control's world position is turned into screen coordinates so the fake touch starts
		// on the button.
		Vector2 at = UICamera.currentCamera.WorldToScreenPoint(g.transform.position);
		UICamera.currentTouch = new UICamera.MouseOrTouch { pos = at };
		g.SendMessage("OnPress", true);
		// The touch position is moved by the drag before OnDrag is sent, so handlers reading
		// currentTouch.pos and the drag delta agree.
		UICamera.currentTouch.pos = at + drag;
		g.SendMessage("OnDrag", drag);
		Engine.Run(frames);
		g.SendMessage("OnPress", false);
	}

	[Fact]
	public void TheHudsMoveControlWalksTheRobotAndItsSlideJumpsIt()
	{
		Player me = Play();
		Rpc("NextTurn", 0u, 30f);
		float x = me.transform.position.x;
		Touch("ButtonMove", new Vector2(100, 0), 20);
		Assert.True(me.transform.position.x > x + 2);
		float y = me.transform.position.y;
		// An upward slide of 100 held for 8 steps must lift the robot more than 0.5 units.
		Touch("ButtonJumpMove", new Vector2(0, 100), 8);
		Assert.True(me.transform.position.y > y + 0.5f);
	}

	[Fact]
	public void InACampaignMatchTheHudsWeaponButtonOpensTheWeaponSubscreen()
	{
		Play();
		Rpc("NextTurn", 0u, 30f);
		// The HUD is made visible before the weapon button is tapped.
		Rpc("TurnHudVisible");
		World.Tap("WeaponSelectButton");
		Assert.True(GameHUD.Instance.GetComponent<HUDSubscreenManager>().weaponUiContainer.activeInHierarchy);
	}

	[Fact]
	public void LootFromAShotRobotReachesTheShooterAndPaysAtTheMatchEnd()
	{
		Player me = Play();
		Shoot(me, "Rocket", new Vector3(0.8f, 0.3f, 0));
		// 150 steps let the loot from the hit reach the shooter before EndGame.
		Engine.Run(150);
		Rpc("EndGame", 1f);
		Engine.Run(60);
		// The regex requires positive xp and rivet counts with no leading zero.
		Assert.Contains(Engine.Log, l => System.Text.RegularExpressions.Regex.IsMatch(l, "^Profile: session gives [1-9][0-9]* xp, [1-9][0-9]* rivets"));
	}

	[Fact]
	public void AnEmotePickedFromTheHudsPanelShowsOverTheRobotUntilItsLifetimeEnds()
	{
		Player me = Play();
		World.Tap("EmoteButton");
		Program.Tap("Grid/[0]EmoteUiItem " + EmoteManager.Instance.Emotes[0]);
		Engine.Run(1);
		Emote emote = (Emote)Object.FindObjectOfType(typeof(Emote));
		Assert.Equal(EmoteManager.Instance.Emotes[0], emote.GetComponentInChildren<UISprite>().spriteName);
		Vector3 shown = NGUITools.FindCameraForLayer(emote.gameObject.layer).WorldToViewportPoint(emote.transform.position);
		Vector3 robot = Camera.main.WorldToViewportPoint(me.transform.position);
		// The emote must sit within 0.05 of the robot's x in viewport units and up to 0.2 above
		// it.
		Assert.InRange(shown.x - robot.x, -0.05f, 0.05f);
		Assert.InRange(shown.y - robot.y, 0f, 0.2f);
		// Steps enough to cover the lifetime, plus two, after which the emote is destroyed.
		Engine.Run((int)(emote.lifetime / Time.Step) + 2);
		Assert.True(emote == null);
	}

	[Fact]
	public void MatchEndGivesResultsXPAndRivetsSavesTheProfileAndMarksTheStagePlayed()
	{
		Player me = Play();
		Shoot(me, "Rocket", new Vector3(0.8f, 0.3f, 0));
		Assert.True(ChampionshipData.Instance.IsFirstTime(0, Stage));
		int xp = Profile.Instance.XP, rivets = Profile.Instance.SoftCurrency, awardRivets, awardXp;
		// Awards are taken from the score before EndGame, to compare with what RewardsManager
		// grants.
		Stage.GetAwards(Scoring.Instance.GetScoreByPlayer(0), 0, out awardRivets, out awardXp);

		Rpc("EndGame", 1f);
		// The bots are tied on score: sorted again, as the celebration and the results each sort it, the order holds.
		string ranked = string.Join(",", Scoring.Instance.GetEndGamePlayers().ConvertAll(p => p.PlayerId));
		for (int i = 0; i < 20; i++)
		{
			Scoring.Instance.SortEndGamePlayers();
			Assert.Equal(ranked, string.Join(",", Scoring.Instance.GetEndGamePlayers().ConvertAll(p => p.PlayerId)));
		}
		Engine.Run(60);
		Assert.NotNull(ScreenManager.Instance.GetPopup("ResultsUI"));
		Assert.False(ChampionshipData.Instance.IsFirstTime(0, Stage));
		Assert.Equal(awardXp, RewardsManager.Instance.RewardXP);
		Assert.Equal(awardRivets, RewardsManager.Instance.RewardRivets);
		// "At least", since the kept loot can add more xp and rivets on top of the stage award.
		Assert.True(Profile.Instance.XP >= xp + awardXp);
		Assert.True(Profile.Instance.SoftCurrency >= rivets + awardRivets);
		xp = Profile.Instance.XP;
		// A new Profile component must load, within 3 steps, the xp that was saved.
		Profile saved = new GameObject("Saved").AddComponent<Profile>();
		Engine.Run(3);
		Assert.Equal(xp, saved.XP);
		// Running past Tuning's BackToLobbyTimer by 60 steps must close the results and open
		// HomeUI.
		Engine.Run((int)(Tuning.Instance.BackToLobbyTimer / Time.Step) + 60);
		Assert.Null(ScreenManager.Instance.GetPopup("ResultsUI"));
		Assert.NotNull(ScreenManager.Instance.GetPopup("HomeUI"));
	}

	[Fact]
	public void PausedMatchAsksBeforeLeavingAndNoGoesBackToTheGame()
	{
		Play();
		Rpc("NextTurn", 0u, 30f);
		Rpc("TurnHudVisible");
		Program.Tap("Options/OptionsButton");
		Assert.True(LevelData.Instance.PauseGame);
		// Pausing stops game time as well as setting PauseGame.
		Assert.Equal(0f, Time.timeScale);

		Program.Tap("Options/LeaveButton");
		GameObject dialog = ScreenManager.Instance.GetPopup("ConfirmationDialogTransitionlessUI");
		Assert.Equal("ID_UI_EXITGAME_SP_TITLE", EB.UIUtils.GetLabelContents(dialog, "LabelPopupTitle"));
		// Two steps pass before the dialog's right button, the "no" answer, is tapped; afterward
		// the game must be unpaused at time scale 1.
		Engine.Run(2);
		Program.Tap("ConfirmationDialogTransitionlessUI/ButtonRight");
		Engine.Run(2);
		Assert.Null(ScreenManager.Instance.GetPopup("ConfirmationDialogTransitionlessUI"));
		Assert.False(LevelData.Instance.PauseGame);
		Assert.Equal(1f, Time.timeScale);
	}

	[Fact]
	public void AJetpackLiftsTheRobotOffGravityUntilItRunsOut()
	{
		Player me = Play();
		// A 60 turn length here instead of 30, while the 1000 steps run the jetpack until it runs
		// out.
		Rpc("NextTurn", 0u, 60f);
		me.SetBoost(0, "Jetpack");
		Assert.True(me.MyBody.IgnoreGravity);
		Engine.Run(1000);
		Assert.False(me.MyBody.IgnoreGravity);
	}

	// The gun's bullet; the bombs dropped from the top of the view, aimed as the bot aims an airstrike (they may kill the
	// bot); the spear's thrust from beside the other bot.
	[Fact]
	public void BeamMeleeAndCarpetBombFiredInAMatchLandTheirDamage()
	{
		Player me = Play();
		Player bot = LevelData.Instance.GetPlayer(1), other = LevelData.Instance.GetPlayer(2);
		string[] weapons = { "Elephant Gun", "40 Bomb", "Spear" };
		// Checks that the three names are a beam, a carpet bomb and a melee weapon, so each
		// delivery path is covered.
		Assert.Equal(new[] { Weapon.Type.kBeam, Weapon.Type.kCarpetBomb, Weapon.Type.kMelee }, System.Array.ConvertAll(weapons, w => Arsenal.WeaponAt(Arsenal.GetWeaponIndex(w))._eType));
		// One of each is added so that the bomb and the spear can be fired.
		EB.Sparx.Hub.Instance.InventoryManager.AddItem("40 Bomb", 1);
		EB.Sparx.Hub.Instance.InventoryManager.AddItem("Spear", 1);

		Shoot(me, "Elephant Gun", bot.transform.position - me.transform.position);
		float health = bot.HealthPercent, theta;
		Assert.True(health < 100f);

		// AirstrikeSolution returns in theta the angle aimed at the bot, given as its cosine and
		// sine.
		AIHelp.AirstrikeSolution(out theta, me.Position(), bot.Position(), me.MyBody);
		Shoot(me, "40 Bomb", new Vector3(Mathf.Cos(theta), Mathf.Sin(theta), 0));
		Engine.Run(90);
		// The bombs may kill the bot, which passes as well as a drop in health.
		Assert.True(bot.HealthPercent < health || Scoring.Instance.GetKillsByPlayer(me.PlayerId) == 1);

		// Places the robot 5 units to the left of the other bot so the spear thrust to the right
		// reaches it.
		me.MyBody.Position = other.MyBody.Position - new Microsoft.Xna.Framework.FVector2(5, 0);
		Shoot(me, "Spear", Vector3.right);
		Engine.Run(60);
		Assert.True(other.HealthPercent < 100f);
	}
}
