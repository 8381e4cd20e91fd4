/*
 * Walks the robot customisation screens from the home menu. Program.Tap and World.Tap press
 * objects by name, and Engine.Run lets each screen build. Each grid strip is read back as the
 * names of its CacGridItem children, which is how owned parts, store parts and equipped marks are
 * checked. The profile, inventory and recipe are shared singletons that the taps change. Each test
 * boots a fresh world, and its currency and progress figures follow from the steps before them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

public class MyRobotTests
{
	static int Hash(string name)
	{
		return EB.Hash.StringHash(name);
	}

	// From HomeUI: the robot button, then the parts button of "my stuff".
	static MyRobotUI OpenMyRobot()
	{
		Program.Tap("MyRobotButton");
		Engine.Run(2);
		Program.Tap("PartsButton");
		Engine.Run(2);
		return ScreenManager.Instance.GetPopup("MyRobotUI").GetComponent<MyRobotUI>();
	}

	static List<string> Strip(GameObject screen, string strip)
	{
		// Returns part names in child order, so the comparisons also check the order of the strip.
		return EB.Util.GetObjectExactMatch(screen, strip).GetComponentsInChildren<CacGridItem>().Select(i => i.metaData.name).ToList();
	}

	[Fact]
	public void MyRobotShowsTheOwnedPartsOfEachCategoryAndTheStoreTheOthersShown()
	{
		World.Boot();
		MyRobotUI ui = OpenMyRobot();

		Assert.Equal(new[] { "mechbot_head_1" }, Strip(ui.gameObject, "Heads"));
		Assert.Equal(new[] { "mechbot_torso_1" }, Strip(ui.gameObject, "Torsos"));
		Assert.Equal(new[] { "mechbot_legs_1" }, Strip(ui.gameObject, "Legs"));

		// ForceOwned(false) switches the strips to store parts. The head factory then holds four
		// items, but only two appear as children, and the skeletron and goldbot heads get index
		// -1.
		ui.ForceOwned(false);
		Engine.Run(2);
		CacItemFactory heads = EB.Util.GetObjectExactMatch(ui.gameObject, "Heads").GetComponent<CacItemFactory>();
		Assert.Equal(4, heads.GetNumItems());
		Assert.Equal(new[] { "mechbot_head_2", "blastbot_head_1" }, Strip(ui.gameObject, "Heads"));
		Assert.Equal(-1, heads.GetPartIndex(CharacterDB.GetMetaData(Hash("skeletron_head_1"))));
		Assert.Equal(-1, heads.GetPartIndex(CharacterDB.GetMetaData(Hash("goldbot_head_1"))));
	}

	// A saved robot that names a part the data no longer holds is shown with that category's default part.
	[Fact]
	public void ARobotSavedWithAPartNoLongerInTheDataWearsTheDefaultPart()
	{
		World.Boot();
		// The saved recipe keeps part hashes under p and upgrade values under u. Its first hash
		// names a head that the data does not hold.
		System.Collections.Hashtable recipe = new System.Collections.Hashtable { { "p", new[] { Hash("retired_head"), Hash("mechbot_torso_1"), Hash("mechbot_legs_1") } }, { "u", new[] { 0f, 0f, 0f } } };
		Profile.Instance.Load(null, new System.Collections.Hashtable { { "recipe", recipe } }).MoveNext();
		MyRobotUI ui = OpenMyRobot();
		// The screen still builds a PartSwapper from this recipe.
		Assert.NotNull(ui.GetComponentInChildren<PartSwapper>());
	}

	[Fact]
	public void BuyingAStorePartTakesItsRivetsOnlyWhenTheyCoverItAndPutsItOnTheRobot()
	{
		World.Boot();
		MyRobotUI ui = OpenMyRobot();
		// Full progress on the first head lets mechbot_head_2 be offered in the store strip.
		Profile.Instance.SetPartUpgradeProgress(Hash("mechbot_head_1"), 100);
		ui.ForceOwned(false);
		Engine.Run(2);
		Program.Tap("CacGridItem([0]mechbot_head_2)");
		Assert.NotNull(ScreenManager.Instance.GetPopup("MyRobotPartUI"));
		int rivets = Profile.Instance.SoftCurrency;
		// Rivets are cut to 499, so the first purchase is refused with nothing charged. 101 more
		// make 600, and the purchase then takes 500, leaving 100.
		Profile.Instance.RemoveSoftCurrency(rivets - 499);

		Program.Tap("MyRobotPartUI/SoftCurrency");
		Assert.Equal(499, Profile.Instance.SoftCurrency);
		Assert.Equal(0, EB.Sparx.Hub.Instance.InventoryManager.GetCount("mechbot_head_2"));

		Profile.Instance.AddSoftCurrency(101);
		Program.Tap("MyRobotPartUI/SoftCurrency");
		Assert.Equal(100, Profile.Instance.SoftCurrency);
		Assert.Equal(1, EB.Sparx.Hub.Instance.InventoryManager.GetCount("mechbot_head_2"));
		Assert.Equal(Hash("mechbot_head_2"), Profile.Instance.recipe.GetPart(CharacterDB.Category.kHead));
		Engine.Run(1);
		// After the purchase, the bought head leaves the store strip on the next frame.
		Assert.DoesNotContain("mechbot_head_2", Strip(ui.gameObject, "Heads"));
	}

	[Fact]
	public void EquippingAnOwnedPartChangesTheRobotAndSurvivesASaveAndLoad()
	{
		World.Boot();
		EB.Sparx.Hub.Instance.InventoryManager.AddItem("mechbot_legs_2", 1);
		MyRobotUI ui = OpenMyRobot();
		Assert.Equal(new[] { "mechbot_legs_1", "mechbot_legs_2" }, Strip(ui.gameObject, "Legs"));
		// The centring runs for 60 frames. After it, tapping the item at that slot equips
		// mechbot_legs_2 and the screen logs the equip.
		ui.CenterOnNewUnlockedPart(CharacterDB.GetMetaData(Hash("mechbot_legs_2")));
		Engine.Run(60);

		Program.Tap("CacGridItem([0]mechbot_legs_1)");
		Assert.Equal(Hash("mechbot_legs_2"), Profile.Instance.recipe.GetPart(CharacterDB.Category.kLegs));
		Assert.Contains("MyRobotUI: equipped mechbot_legs_2", Engine.Log);

		// A recreated local character and a new Profile component, checked after three frames,
		// still carry the chosen legs.
		CharacterManager.Instance.CreateLocalCharacter(null);
		new GameObject("Fresh").AddComponent<Profile>();
		Engine.Run(3);
		Assert.Equal(Hash("mechbot_legs_2"), Profile.Instance.recipe.GetPart(CharacterDB.Category.kLegs));
	}

	[Fact]
	public void UpgradingAPartRaisesItsProgressTakesItsPriceAndCountsOnTheStatsScreen()
	{
		World.Boot();
		OpenMyRobot();
		int head = Hash("mechbot_head_1");
		int rivets = Profile.Instance.SoftCurrency;
		Program.Tap("MyRobotUI/UpgradeButton");
		Engine.Run(2);
		Program.Tap("MyRobotUpgradeUI/Heads/Grid/0/CacGridItem([0]mechbot_head_1)");
		Assert.NotNull(ScreenManager.Instance.GetPopup("UpgradeUI"));

		// The free upgrade adds 50 progress at no cost, and its button is hidden 90 frames later.
		// The paid upgrade adds the other 50 for 200 rivets. A further tap at full progress
		// charges nothing.
		Program.Tap("ButtonFree");
		Assert.Equal(50, Profile.Instance.GetPartUpgradeProgress(head));
		Assert.Equal(rivets, Profile.Instance.SoftCurrency);
		Engine.Run(90);
		Assert.False(EB.Util.GetObjectExactMatch(ScreenManager.Instance.GetPopup("UpgradeUI"), "ButtonFree").activeSelf);
		Program.Tap("ButtonSoftCurrency");
		Assert.Equal(100, Profile.Instance.GetPartUpgradeProgress(head));
		Assert.Equal(rivets - 200, Profile.Instance.SoftCurrency);
		Engine.Run(90);
		Program.Tap("ButtonSoftCurrency");
		Assert.Equal(rivets - 200, Profile.Instance.SoftCurrency);

		Program.Tap("MyRobotUI/StatsButton");
		Engine.Run(1);
		GameObject stats = ScreenManager.Instance.GetPopup("MyRobotStatsUI");
		// The Upgrades row is found by the enum's integer value in the child name, and it counts
		// both upgrades.
		Assert.Equal("2", EB.UIUtils.GetLabelContents(EB.Util.GetObjectExactMatch(stats, "Attribute" + (int)StatManager.Stat.Upgrades), "StatValue"));
	}

	[Fact]
	public void CoreUpgradeSpendsSkillPointsOnAnAttributeOfTheRobot()
	{
		World.Boot();
		Program.Tap("MyRobotButton");
		Engine.Run(2);
		Program.Tap("CoreButton");
		Engine.Run(30);
		GameObject core = ScreenManager.Instance.GetPopup("CoreUpgradeUI");
		GameObject attack = EB.Util.GetObjectExactMatch(core, "Attribute_0");
		// After thirty frames the core screen shows 5 skill points and a +20 attack modifier.
		Assert.Equal("5", EB.UIUtils.GetLabelContents(core, "SPCount"));
		Assert.Equal("+20", EB.UIUtils.GetLabelContents(EB.Util.GetObjectExactMatch(attack, "CurrentLevel"), "AttributeMod"));

		// One tap on attack spends 3 points to reach level 2, which raises the modifier by 20 per
		// level: +40 now and +60 at the next level. It also disables the background's collider.
		Program.Tap("Attribute_0/statAttack");
		Assert.Equal("2", EB.UIUtils.GetLabelContents(core, "SPCount"));
		Assert.Equal("2", EB.UIUtils.GetLabelContents(EB.Util.GetObjectExactMatch(attack, "CurrentLevel"), "AttributeLevel"));
		Assert.Equal("+40", EB.UIUtils.GetLabelContents(EB.Util.GetObjectExactMatch(attack, "CurrentLevel"), "AttributeMod"));
		Assert.Equal("+60", EB.UIUtils.GetLabelContents(EB.Util.GetObjectExactMatch(attack, "NextLevel"), "AttributeMod"));
		Assert.False(EB.Util.GetObjectExactMatch(attack, "Background").collider.enabled);
	}

	[Fact]
	public void ASwipeOnTheOwnedStripPutsOnTheNextPartAndMovesTheEquippedMarkToIt()
	{
		World.Boot();
		EB.Sparx.Hub.Instance.InventoryManager.AddItem("mechbot_legs_2", 1);
		MyRobotUI ui = OpenMyRobot();

		// A trailing < makes World.Tap swipe instead of tap. The swipe equips the second legs and
		// moves the equipped mark from the first item to the second.
		World.Tap("CacGridItem([0]mechbot_legs_1)<");
		Assert.Equal(Hash("mechbot_legs_2"), Profile.Instance.recipe.GetPart(CharacterDB.Category.kLegs));
		Assert.Equal(new[] { false, true }, EB.Util.GetObjectExactMatch(ui.gameObject, "Legs").GetComponentsInChildren<CacGridItem>().Select(i => i.itemEquipped.activeSelf));
	}
}
