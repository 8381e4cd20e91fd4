/*
 * Exercises the game's static data tables and the progression rules built on them. World.Boot
 * gives every test a fresh world first. Items are looked up in InventoryDB by the hash of their
 * display name, so the Item helper depends on EB.Hash.StringHash producing the same key the table
 * was indexed with. Later steps change shared singletons (unlocks, XP, championship stars,
 * item-use counts, part upgrade progress) in a set order. Each asserted value holds only after the
 * calls written before it in that test.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Xunit;

public class GameDataTests
{
	/// <summary>
	/// Looks up item metadata by the hash of its name, so the name must match the data exactly,
	/// including spaces and case.
	/// </summary>
	static InventoryDB.MetaData Item(string name)
	{
		return InventoryDB.GetMetaData(EB.Hash.StringHash(name));
	}

	/// <summary>
	/// Reduces a metadata list to its distinct names in list order, so duplicate entries of one
	/// item count once. Callers that need a fixed order sort the result afterwards.
	/// </summary>
	static string[] Names(List<InventoryDB.MetaData> list)
	{
		return list.Select(m => m.name).Distinct().ToArray();
	}

	[Fact]
	public void InventoryDbReadsTheItemsAndDefaultsFromTheDataFile()
	{
		World.Boot();

		InventoryDB.MetaData rocket = Item("Rocket");
		Assert.Equal(InventoryItem.Category.Weapon, rocket.ItemCategory);
		// Boxes the six fields into one array so a single assertion checks them all. Each value
		// must keep its exact type, int or string, to compare equal.
		Assert.Equal(new object[] { 200, 5, 2, "rocket", 1, -1 }, new object[] { rocket.softCost, rocket.quantity, rocket.levelRequired, rocket.itemLevelPrefabName, rocket.revengeSaleQuantity, rocket.sortOrderOverride });
		Assert.Equal(40, rocket.revengeSaleSoftCost);
		// Server ids are a second key into the same table, separate from the name hash.
		Assert.Equal("Shield", InventoryDB.GetMetaDataFromServerId(202).name);
		Assert.Equal(20, InventoryDB.GetStartingInventory()["Grenade"]);
		List<InventoryDB.MetaData> boosts = InventoryDB.GetCategoryList(InventoryItem.Category.Boost);
		// Only index 0 is checked, so this relies on the order in which GetCategoryList returns
		// its items.
		Assert.Equal("Health Pack", boosts[0].name);
	}

	[Fact]
	public void UnlockRulesFollowLevelUnlocksAndChampionshipStars()
	{
		World.Boot();

		// The names are sorted before comparing, so only the set of items unlocked at level 2
		// matters here.
		Assert.Equal(new[] { "Damage Boost", "Rocket" }, Names(InventoryDB.GetUnlockedItems(2)).OrderBy(n => n));
		// With the flag false, level 1 offers only the Elephant Gun. With it true, level 1 offers
		// nothing and level 3 offers only the Ricochet Grenade.
		Assert.Equal(new[] { "Elephant Gun" }, Names(InventoryDB.GetUnlockableItemsOfType(InventoryItem.Category.Weapon, 1, false)));
		Assert.Empty(InventoryDB.GetUnlockableItemsOfType(InventoryItem.Category.Weapon, 1, true));
		Assert.Equal(new[] { "Ricochet Grenade" }, Names(InventoryDB.GetUnlockableItemsOfType(InventoryItem.Category.Weapon, 3, true)));
		// The Ricochet Grenade's prerequisite resolves to the Rocket's metadata.
		Assert.Equal(new[] { "Rocket" }, Names(InventoryDB.GetUnlockPrerequisite(Item("Ricochet Grenade"))));

		// Unlocking through UnlocksManager removes the grenade from the unlockable list at once,
		// so that list reflects the current unlock state on each call.
		UnlocksManager.Instance.Unlock("Ricochet Grenade");
		Assert.Empty(InventoryDB.GetUnlockableItemsOfType(InventoryItem.Category.Weapon, 3, true));
		// 3000 XP opens Land Mine but not 40 Bomb, so IsLocked reads the profile as it stands now.
		Profile.Instance.AddXP(3000);
		Assert.False(Item("Land Mine").IsLocked);
		Assert.True(Item("40 Bomb").IsLocked);

		ChampionshipData champ = ChampionshipData.Instance;
		// Scores of 99999 points and 99 kills go on the first three stages of division 0 and the
		// first stage of division 1. These four stages account for the 12 stars asserted below.
		for (int d = 0; d < 2; ++d)
		{
			foreach (Division.Stage stage in champ.GetDivision(d)._stages.Take(d == 0 ? 3 : 1))
			{
				champ.UpdateStarState(d, stage, 99999, 99);
			}
		}
		Assert.Equal(12, ChampionshipData.TotalStars());
		// Once those stars are earned, the Elephant Gun is no longer listed as unlockable at level
		// 1.
		Assert.Empty(InventoryDB.GetUnlockableItemsOfType(InventoryItem.Category.Weapon, 1, false));
	}

	[Fact]
	public void DailyOffersDbKeepsTheOffersInDayOrder()
	{
		World.Boot();

		// GetItemAt is zero-based while day counts from 1, so index 6 holds the seventh day's
		// offer.
		Assert.Equal(1, DailyOffersDB.GetItemAt(0).day);
		Assert.Equal("DailyOffers/dailyoffer_day7", DailyOffersDB.GetItemAt(6).assetPrefabPath);
		// Out-of-range indices on either side return null rather than throwing.
		Assert.Null(DailyOffersDB.GetItemAt(-1));
		Assert.Null(DailyOffersDB.GetItemAt(DailyOffersDB.GetAllMetaData().Count));
	}

	[Fact]
	public void GameAttributesOfAPlayedMissionReachTheGame()
	{
		World.Boot();

		// The default attributes are built as a Hashtable and read back through the GetValue
		// overload that takes an explicit table, then mapped to the MP mode.
		Hashtable mp = Misc.CreateDefaultAttributes();
		Assert.Equal(GameAttributes.ModeType.MP, GameAttributes.GetMode(GameAttributes.GetValue(GameAttributes.AttributeType.Mode, mp)));
		Assert.Equal(GameAttributes.GameModeType.DeathMatch, GameAttributes.GetGameMode());
		Assert.False(Misc.isChampionship);

		// Playing the first campaign mission switches the global state to single player. The
		// tutorial mode, the junkyard level and the infinite-ammo aux flag are then read from
		// GameAttributes.
		CampaignData.Instance.Missions[0].Play();
		Assert.True(Misc.isSP);
		Assert.True(GameAttributes.IsTutorialGameMode());
		Assert.Equal("junkyard", GameAttributes.GetValue(GameAttributes.AttributeType.Level));
		Assert.True(GameAttributes.IsAuxFlagSet(GameAttributes.AuxFlagsType.InfiniteAmmo));

		// The player attributes carry the local recipe in a form that DeserializeRecipe turns back
		// into an equal recipe. They also carry level 1 for the fresh profile.
		Hashtable player = Misc.CreatePlayerAttributes();
		Assert.Equal(CharacterManager.Instance.LocalPlayer.recipe, CharacterManager.Instance.DeserializeRecipe(player));
		Assert.Equal(1, player["level"]);
		// An unknown mode name throws ArgumentException instead of falling back to a default.
		Assert.Throws<System.ArgumentException>(() => GameAttributes.GetGameMode("Bogus"));
	}

	[Fact]
	public void ChampionshipStarsUnlockStagesAndDivisionsInOrder()
	{
		World.Boot();
		ChampionshipData champ = ChampionshipData.Instance;
		Division.Stage[] stages = champ.GetDivision(0)._stages;

		// 27 is the star maximum reported across all divisions.
		Assert.Equal(27, ChampionshipData.MaxStars());
		// IsFirstTime stays true until SetPlayed marks the stage, and being played alone does not
		// unlock stage 1.
		Assert.True(champ.IsFirstTime(0, stages[0]));
		champ.SetPlayed(0, stages[0], true);
		Assert.False(champ.IsFirstTime(0, stages[0]));
		Assert.False(champ.IsStageUnlocked(0, 1));

		// A later, lower score does not reduce the stored stars. After scores of 2000 and then 0,
		// stage 0 still holds one star. That star unlocks stage 1 and makes it division 0's
		// current stage.
		champ.UpdateStarState(0, stages[0], 2000, 0);
		champ.UpdateStarState(0, stages[0], 0, 0);
		Assert.Equal(1, ChampionshipData.StarState(0, stages[0]));
		Assert.True(champ.IsStageUnlocked(0, 1));
		Assert.Same(stages[1], ChampionshipData.CurrentForDiv(0));

		// 99999 points with 2 kills earns no star on stage 1, so points alone do not decide the
		// stars.
		champ.UpdateStarState(0, stages[1], 99999, 2);
		Assert.Equal(0, ChampionshipData.StarState(0, stages[1]));
		// SetHighScore returns true only when it stores a new best. 100 points with 2 kills is
		// accepted, then 99999 points with 1 kill is refused, leaving the stored pair at 100 and
		// 2.
		Assert.True(champ.SetHighScore(0, stages[1], 100, 2));
		Assert.False(champ.SetHighScore(0, stages[1], 99999, 1));
		int points, kills;
		champ.GetHighScore(0, stages[1], out points, out kills);
		Assert.Equal(new[] { 100, 2 }, new[] { points, kills });
		int rivets, xp;
		// For this stage, division 0 with 5 as the second argument awards 120 rivets and 200 XP.
		stages[1].GetAwards(0, 5, out rivets, out xp);
		Assert.Equal(new[] { 120, 200 }, new[] { rivets, xp });

		// No division is unlocked until stage 2 is scored. 9000 points there opens division 1 and
		// its first stage, and stage 2 becomes division 0's current stage.
		Assert.Equal(0, ChampionshipData.DivisionsUnlocked());
		Assert.False(champ.IsStageUnlocked(1, 0));
		champ.UpdateStarState(0, stages[2], 9000, 0);
		Assert.Equal(1, ChampionshipData.DivisionsUnlocked());
		Assert.True(champ.IsStageUnlocked(1, 0));
		Assert.Same(stages[2], ChampionshipData.CurrentForDiv(0));
		Assert.Equal(2 + 1 + 3, ChampionshipData.TotalStars());
		// With the same first argument, a second argument of 2 gives false and 3 gives true.
		Assert.False(champ.IsFinishedChampionship(2, 2));
		Assert.True(champ.IsFinishedChampionship(2, 3));
	}

	[Fact]
	public void CampaignPlusStartsOnceTheLastMissionIsWon()
	{
		World.Boot();
		CampaignData campaign = CampaignData.Instance;
		EB.Sparx.InventoryManager inv = EB.Sparx.Hub.Instance.InventoryManager;

		// Mission index 1 is set directly before playing. The players after the local one are that
		// mission's opponents, Rusty and Bolts, and the mission stocks 10 grenades.
		campaign.CurrentMission = 1;
		campaign.CurrentMissionPrefab().Play();
		Assert.Equal(new[] { "Rusty", "Bolts" }, EB.Sparx.Hub.Instance.GameManager.Game.Players.Skip(1).Select(p => (string)p.Attributes["name"]));
		Assert.Equal(10, inv.GetCount("Grenade"));
		Assert.Equal(200, campaign.GetCurrentMissionRewards().PracticeRewardXp);
		// The next mission counts as unlocked only after mission 2 is unlocked by name through
		// UnlocksManager.
		Assert.False(campaign.IsNextMissionUnlocked());
		UnlocksManager.Instance.Unlock(campaign.Missions[2].name);
		Assert.True(campaign.IsNextMissionUnlocked());

		SinglePlayerPrefab last = campaign.Missions[campaign.Missions.Count - 1];
		// The last mission accepts 500 and refuses the lower 400. That recorded score is what
		// makes IsCampaignPlus true.
		Assert.True(campaign.SetHighScore(last, 500));
		Assert.False(campaign.SetHighScore(last, 400));
		Assert.True(campaign.IsCampaignPlus());
		// Under campaign plus, the current mission plays with four players and stocks 10 rockets
		// and 30 teleport grenades.
		campaign.CurrentMissionPrefab().Play();
		Assert.Equal(4, EB.Sparx.Hub.Instance.GameManager.Game.Players.Count);
		Assert.Equal(10, inv.GetCount("Rocket"));
		Assert.Equal(30, inv.GetCount("Teleport Grenade"));
	}

	[Fact]
	public void WeaponUsesRaiseItsLevelAlongItsTable()
	{
		World.Boot();
		ItemLevelManager levels = ItemLevelManager.Instance;
		// Load is driven by one MoveNext on its enumerator. The empty table means the Rocket
		// starts with no recorded uses.
		levels.Load(null, new Hashtable()).MoveNext();
		int rocket = EB.Hash.StringHash("Rocket"), teleport = EB.Hash.StringHash("Teleport Grenade");

		// Seven uses leave the Rocket at level 0. The eighth returns true as it reaches level 1,
		// whose points multiplier is 1.1.
		for (int i = 0; i < 7; ++i)
		{
			Assert.False(levels.IncrementUse(rocket));
		}
		Assert.Equal(0, levels.GetLevel(rocket));
		Assert.True(levels.IncrementUse(rocket));
		Assert.Equal(1, levels.GetLevel(rocket));
		Assert.Equal(1.1f, levels.GetPointsMultiplier(rocket, 1));
		// Level 5 has no data for the Rocket, and level 1 is not its max.
		Assert.Null(levels.GetLevelData(rocket, 5));
		Assert.False(levels.IsMaxLevel(rocket));

		// Saved counts are keyed by the item hash written as a decimal string. 80 uses load the
		// Rocket straight to its max level, whose multiplier is 1.6.
		Hashtable saved = new Hashtable { { rocket.ToString(), 80 } };
		levels.Load(null, saved).MoveNext();
		Assert.True(levels.IsMaxLevel(rocket));
		Assert.Equal(1.6f, levels.GetPointsMultiplier(rocket, levels.GetLevel(rocket)));

		// The Teleport Grenade cannot level, its uses never report a level-up, and its multiplier
		// stays 1.
		Assert.False(levels.CanItemLevel(teleport));
		Assert.False(levels.IncrementUse(teleport));
		Assert.Equal(1f, levels.GetPointsMultiplier(teleport, 0));
	}

	[Fact]
	public void RecipePartsGiveHealthAndArmorAndUnlockTheirTiers()
	{
		World.Boot();
		CharacterDB.Recipe recipe = CharacterManager.Instance.LocalPlayer.recipe;
		Assert.Equal("mechbot_torso_1", CharacterDB.GetMetaData(recipe.GetPart(CharacterDB.Category.kTorso)).name);
		// The torso and head attribute assets are replaced in memory: health from 10 to 30 on the
		// torso, and a fixed armor of 20 on the head.
		Resources.Load<PartAttributes>("attributes/mechbot_torso_1").BaseAttributes = new List<RobotAttribute> { new RobotAttribute { type = RobotAttribute.RobotAttributeType.Health, minValue = 10, maxValue = 30 } };
		Resources.Load<PartAttributes>("attributes/mechbot_head_1").BaseAttributes = new List<RobotAttribute> { new RobotAttribute { type = RobotAttribute.RobotAttributeType.Armor, minValue = 20, maxValue = 20 } };
		// 50 upgrade progress gives the torso 20 health, halfway between 10 and 30.
		Profile.Instance.SetPartUpgradeProgress(recipe.GetPart(CharacterDB.Category.kTorso), 50);
		Assert.Equal(20f, Profile.Instance.GetRobotAttributeValue(RobotAttribute.RobotAttributeType.Health));

		GameObject robot = new GameObject("robot");
		robot.AddComponent<ReplicationView>();
		Health health = robot.AddComponent<Health>();
		Engine.Frame();
		health.hitPoints = 100;
		health.Initialize(recipe, null);
		// MaxHP comes out at 120 from the 100 hit points set beforehand together with the recipe's
		// parts.
		Assert.Equal(120f, health.MaxHP);
		// Two hits of 50 leave 80 and then 60 hit points. The second carries the robot's own
		// instantiator id, and its damage still applies.
		health.ApplyHit(new Misc.HitInfo { _damage = 50, _attackerID = 7 });
		Assert.Equal(80f, health._hitPoints);
		health.ApplyHit(new Misc.HitInfo { _damage = 50, _attackerID = robot.GetComponent<ReplicationView>().instantiatorId });
		Assert.Equal(60f, health._hitPoints);
		// A final hit of 100 kills the robot. After the next frame its GameObject compares equal
		// to null, which is Unity's check for a destroyed object.
		health.ApplyHit(new Misc.HitInfo { _damage = 100, _attackerID = 7 });
		Assert.True(health.IsDead);
		Engine.Frame();
		Assert.True(robot == null);

		CharacterDB.MetaData head2 = CharacterDB.GetMetaData(EB.Hash.StringHash("mechbot_head_2"));
		CharacterDB.MetaData blast = CharacterDB.GetMetaData(EB.Hash.StringHash("blastbot_head_1"));
		Assert.True(head2.IsLocked);
		Assert.True(blast.IsLocked);
		// Maxing mechbot_head_1's progress unlocks both the next mechbot head and the blastbot
		// head.
		Profile.Instance.SetPartUpgradeProgress(EB.Hash.StringHash("mechbot_head_1"), PartManager.maxUpgradeProgress);
		Assert.False(head2.IsLocked);
		Assert.False(blast.IsLocked);
	}
}
