/*
 * Checks single framework pieces on top of the stubs, each from World.Reset or World.Boot, by
 * asserting the state left after a counted number of Engine.Run steps or after a direct call. Some
 * tests build a prefab or a bare GameObject and read the components on it, while others drive
 * singletons such as Profile, InventoryDB or ScreenManager and inspect what they expose.
 * SequenceSpy stands in for a script that receives sequence events: it records each argument, so a
 * test can see which sequence fired and with what.
 */
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using Xunit;

public class FrameworkTests
{
	/// <summary>
	/// OnSequence is private and is found by its name; got keeps every argument in the order it
	/// arrived.
	/// </summary>
	public class SequenceSpy : MonoBehaviour
	{
		public List<object> got = new List<object>();
		void OnSequence(object info) { got.Add(info); }
	}

	[Fact]
	public void EmotesPanelLaysItsFactoryItemsOutInTheGrid()
	{
		World.Reset();
		GameObject hud = (GameObject)Resources.Load("GameHUDTablet");
		EmotesPanel emotes = ((GameObject)Object.Instantiate(hud.transform.Find("EmotesPanel").gameObject)).GetComponent<EmotesPanel>();
		UIGrid grid = emotes.GetComponentInChildren<UIGrid>();

		Engine.Run(1);
		Assert.False(grid.gameObject.activeSelf);
		EB.Util.GetObjectExactMatch(emotes.gameObject, "EmoteButton").SendMessage("OnClick");
		Engine.Run(1);
		string[] names = EmoteManager.Instance.Emotes;
		Assert.True(grid.gameObject.activeSelf);
		Assert.Equal(names.Length, grid.transform.childCount);
		// Item i is named with its index in brackets followed by the emote name and sits at x =
		// 200 × i, so the first three items are at 0, 200 and 400.
		for (int i = 0; i < names.Length; i++)
		{
			Transform item = grid.transform.GetChild(i);
			Assert.Equal(string.Format("[{0}]EmoteUiItem {1}", i, names[i]), item.name);
			Assert.Equal(new Vector3(200f * i, 0f, 0f), item.localPosition);
		}
	}

	[Fact]
	public void SeXPAwardsXPAndTweensItsLabelAway()
	{
		World.Boot();
		// Clears the private static _seXPObjectTemplate by reflection before the prefab's texture
		// is set, so no template left by an earlier test is in play.
		typeof(SeXP).GetField("_seXPObjectTemplate", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
		Texture2D twinkle = new Texture2D(1, 1);
		twinkle.SetPixel(0, 0, Color.white);
		((GameObject)Resources.Load("UI/SeXP")).GetComponent<SeXP>()._twinkleTex = twinkle;
		int xp = Profile.Instance.XP;

		SeXP.CreateAtVP(new Vector3(0.5f, 0.15f, 0f), 40);
		SeXP sexp = (SeXP)Object.FindObjectOfType(typeof(SeXP));
		UILabel label = sexp.GetComponent<UILabel>();
		Vector3 at = sexp.transform.localPosition;
		Engine.Run(1);
		Assert.Equal(xp + 40, Profile.Instance.XP);
		Assert.Equal("+40 XP", label.text);
		// In cumulative steps, step 1 gives the XP award, step 9 finds the scale tween finished
		// with x between 50 and 75, step 64 finds the label risen and partly faded, and step 74
		// finds it gone.
		Engine.Run(8);
		Assert.InRange(sexp.transform.localScale.x, 50f, 75f);
		Assert.False(sexp.GetComponent<TweenScale>().enabled);
		Engine.Run(55);
		Assert.InRange(sexp.transform.localPosition.y, at.y + 1f, at.y + Screen.height - 1f);
		Assert.InRange(label.alpha, 0.01f, 0.99f);
		Engine.Run(10);
		// The local variable still holds the reference, so the check relies on Object's overloaded
		// == to report a destroyed object rather than on Assert.Null.
		Assert.True(sexp == null);
	}

	[Fact]
	public void InventoryLoadReadsTaggedFieldsAndKeepsDefaults()
	{
		World.Boot();
		// Server id 103 has every field set; sortOrderOverride -1 and isHidden false are the
		// defaults that the test name says are kept.
		InventoryDB.MetaData rocket = InventoryDB.GetMetaDataFromServerId(103);
		Assert.Equal("Rocket", rocket.name);
		Assert.Equal(InventoryItem.Category.Weapon, rocket.ItemCategory);
		Assert.Equal(200, rocket.softCost);
		Assert.Equal(2, rocket.levelRequired);
		Assert.Equal(5, rocket.quantity);
		Assert.Equal("rocket", rocket.itemLevelPrefabName);
		Assert.Equal(-1, rocket.sortOrderOverride);
		Assert.False(rocket.isHidden);
		InventoryDB.MetaData empty = InventoryDB.GetMetaDataFromServerId(100);
		Assert.True(empty.isHidden && empty.isDefault);
		Assert.Equal(0, empty.startingCount);
	}

	[Fact]
	public void StatusBarShowsTheBeginnerSaleCountdown()
	{
		World.Boot();
		GameObject bar = ScreenManager.Instance.GetPersistentScreen("StatusBar");
		GameObject sale = bar.transform.Find("BeginnerSale").gameObject;
		Engine.Run(1);
		Assert.False(sale.activeSelf);

		// After TUTORIAL_MP is marked done, the sale shows within 31 steps; 1d 23:59:59 is one
		// second short of two days.
		Profile.Instance.MarkTutorialDone(HomeUI.TUTORIAL_MP);
		Engine.Run(31);
		Assert.True(sale.activeSelf);
		Assert.Equal("1d 23:59:59", EB.UIUtils.GetLabelContents(sale, "Timer"));
	}

	[Fact]
	public void DialogOpenedActivatesItsScreenSequence()
	{
		World.Boot();
		GameObject seq = new GameObject("Sequence");
		seq.AddComponent<EB.Sequence.Component>().eventType = "SequenceEvent_OnScreenOpened";
		SequenceSpy spy = seq.AddComponent<SequenceSpy>();

		// No Engine.Run is called, so the sequence must receive the screen name before
		// Confirmation returns.
		ScreenManager.Instance.Confirmation(false, "T", "D", "No", "Yes", null);
		Assert.Equal(new object[] { "ConfirmationDialogUI" }, spy.got);
	}

	[Fact]
	public void IntroSequenceMutesTheJukeboxUntilItCloses()
	{
		World.Boot();
		List<bool> got = new List<bool>();
		// The callback type takes its arguments by ref; only the first one, mute, is recorded.
		Messenger<bool, bool>.Callback listener = delegate(ref bool mute, ref bool p) { got.Add(mute); };
		Messenger<bool, bool>.AddListener("MuteAudioJukebox", listener);
		GameObject intro = (GameObject)Object.Instantiate(World.Prefab("IntroSequenceUI"));
		// The intro is destroyed right after it is created, so one step should bring a mute
		// followed by an unmute.
		Object.Destroy(intro);
		Engine.Run(1);
		// The listener is removed before the assertion, so a failing check still leaves no
		// listener behind for later tests.
		Messenger<bool, bool>.RemoveListener("MuteAudioJukebox", listener);
		Assert.Equal(new[] { true, false }, got);
	}

	[Fact]
	public void MaterialReplaceSwapsTheBoneAnimationMaterial()
	{
		World.Reset();
		GameObject robot = new GameObject("Robot");
		SmoothMoves.BoneAnimation bones = robot.AddComponent<SmoothMoves.BoneAnimation>();
		Material orig = new Material((Shader)null), other = new Material((Shader)null), swap = new Material((Shader)null);
		// Only the entry equal to OrigMat is replaced; other stays at index 1.
		bones.mMaterials = new[] { orig, other };
		SMMaterialReplace replace = robot.AddComponent<SMMaterialReplace>();
		replace.OrigMat = orig;
		replace.NewMat = swap;
		Engine.Run(1);
		Assert.Equal(new[] { swap, other }, bones.mMaterials);
	}
}
