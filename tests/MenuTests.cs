/*
 * Drives menu screens through ScreenManager and their UI widgets, then steps the engine with
 * Engine.Run so opening, animation and destruction can finish before checking. The popup tests
 * rely on ScreenManager's stack of open popups: opening one over another moves the lower one off
 * the GUI layer, and closing the top one restores it. PopupSpy observes the popup messages that
 * are sent. Widgets are found by exact child names, so the assertions hold only for the names the
 * prefabs use.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MenuTests
{
	/// <summary>
	/// Counts the three popup messages. SendMessage delivers them by method name, so each method
	/// name must match its message exactly.
	/// </summary>
	public class PopupSpy : MonoBehaviour
	{
		public int opened, focused, closed;
		void OnOpenPopup() { opened++; }
		void OnFocusPopup() { focused++; }
		void OnClosePopup() { closed++; }
	}

	static string Label(GameObject go, string name)
	{
		// Reads the text of the label found under the named child.
		return EB.UIUtils.GetLabelContents(go, name);
	}

	[Fact]
	public void ConfirmationButtonClickClosesTheDialogAndReportsTheButton()
	{
		World.Boot();
		List<ConfirmationDialogUI.ButtonIds> got = new List<ConfirmationDialogUI.ButtonIds>();

		// The callback receives the id of the pressed button. Two frames pass before the dialog's
		// labels are read.
		ScreenManager.Instance.Confirmation(false, "Title", "Desc", "No", "Yes", got.Add);
		Engine.Run(2);
		GameObject dialog = ScreenManager.Instance.GetPopup("ConfirmationDialogUI");
		Assert.Equal("Title", Label(dialog, "LabelPopupTitle"));
		Assert.Equal("Desc", Label(dialog, "LabelDescription"));
		Assert.Equal("Yes", Label(dialog, "LabelRight"));
		// While the dialog is open, it is the top entry of the popup stack.
		Assert.Same(dialog, ScreenManager.Instance.GetPopupStack().Peek().popupObj);

		// A click is simulated by sending OnClick. After one frame the callback has received Right
		// once, the dialog is destroyed and HomeUI is still open.
		EB.Util.GetObjectExactMatch(dialog, "ButtonRight").SendMessage("OnClick");
		Engine.Run(1);

		Assert.Equal(new[] { ConfirmationDialogUI.ButtonIds.Right }, got);
		Assert.Null(ScreenManager.Instance.GetPopup("ConfirmationDialogUI"));
		Assert.NotNull(ScreenManager.Instance.GetPopup("HomeUI"));
		Assert.True(dialog == null);
	}

	[Fact]
	public void OneButtonDialogHidesTheRightButtonAndCentresTheLeft()
	{
		World.Boot();
		// An empty right label gives a one-button dialog: the right button is hidden and the left
		// one sits at x 0. Setting both labels again shows the right button and moves the left one
		// back to x -150.
		ScreenManager.Instance.Confirmation(false, "T", "D", "Ok", "", null);
		GameObject dialog = ScreenManager.Instance.GetPopup("ConfirmationDialogUI");
		ConfirmationDialogUI ui = dialog.GetComponent<ConfirmationDialogUI>();
		GameObject left = EB.Util.GetObjectExactMatch(dialog, "ButtonLeft");
		Assert.False(EB.Util.GetObjectExactMatch(dialog, "ButtonRight").activeSelf);
		Assert.Equal(new Vector3(0f, -100f, 0f), left.transform.localPosition);

		ui.SetParameters(false, "D", "T", "No", "Yes");
		Assert.True(EB.Util.GetObjectExactMatch(dialog, "ButtonRight").activeSelf);
		Assert.Equal(new Vector3(-150f, -100f, 0f), left.transform.localPosition);
	}

	[Fact]
	public void PopupOverAnotherPausesItAndClosingRestoresIt()
	{
		World.Boot();
		int gui = LayerMask.NameToLayer("GUI");
		ScreenManager sm = ScreenManager.Instance;
		// The manager and both popup prefabs are put on the GUI layer so the layer swaps below can
		// be observed.
		sm.gameObject.layer = gui;
		foreach (string n in new[] { "A", "B" })
		{
			GameObject p = (GameObject)Resources.Load("UI/" + n);
			p.layer = gui;
			p.AddComponent<PopupSpy>();
		}

		// Opening B over A drops A to layer 0 and places B at z -100. Closing B sends B one close
		// message and returns A to the GUI layer with a second open message.
		PopupSpy a = sm.OpenPopup("A").GetComponent<PopupSpy>();
		GameObject b = sm.OpenPopup("B");
		Assert.Equal(0, a.gameObject.layer);
		Assert.Equal(-100f, b.transform.localPosition.z);
		sm.ClosePopup();
		Assert.Equal(1, b.GetComponent<PopupSpy>().closed);
		Assert.Equal(gui, a.gameObject.layer);
		Assert.Equal(2, a.opened);
		Assert.Same(a.gameObject, sm.GetPopupStack().Peek().popupObj);

		// Opening with true leaves A on the GUI layer. Closing A by name then leaves a single
		// entry on the stack.
		b = sm.OpenPopup("B", true);
		Assert.Equal(gui, a.gameObject.layer);
		sm.ClosePopup("A");
		Assert.Single(sm.GetPopupStack());
		Assert.Equal(1, a.closed);

		// The queued B stays unopened through two frames. It appears only on the frame after
		// CloseAllPopups, as the single stack entry.
		sm.QueuePopup("B");
		Engine.Run(2);
		Assert.Null(sm.GetPopup("B"));
		sm.CloseAllPopups();
		Engine.Run(1);
		Assert.NotNull(sm.GetPopup("B"));
		Assert.Single(sm.GetPopupStack());
	}

	[Fact]
	public void GachaAttractFadesItsItemInAndOut()
	{
		World.Boot();
		GachaManager.Instance.Initialize();
		GameObject go = new GameObject("GachaAttract");
		UILabel name = World.Make<UILabel>(go, "ItemName");
		LerpAlphaAnimation fade = name.gameObject.AddComponent<LerpAlphaAnimation>();
		World.Make<UITexture>(go, "ItemTexture");
		GachaAttract attract = go.AddComponent<GachaAttract>();
		attract.SetData(new List<string> { "sc" });
		// With one entry cycling, the label is mid-fade after 3 frames and fully opaque and idle
		// after 8. It holds full alpha through frame 98 and is at 0 by frame 108.
		attract.EnableCycling(true);

		Engine.Run(3);
		Assert.Equal("ID_UI_CURRENCY_STORE_SOFT_DESCRIPTION", name.text);
		Assert.InRange(name.alpha, 0.01f, 0.99f);
		Assert.True(fade.IsAnimating());
		Engine.Run(5);
		Assert.Equal(1f, name.alpha);
		Assert.False(fade.IsAnimating());
		Engine.Run(90);
		Assert.Equal(1f, name.alpha);
		Engine.Run(10);
		Assert.Equal(0f, name.alpha);
		Assert.False(fade.IsAnimating());
	}

	[Fact]
	public void GachaTableButtonBlendsInItsHighlightAndTheTokenScalesAwayThenCallsBack()
	{
		World.Boot();
		GameObject go = (GameObject)Object.Instantiate(World.Prefab("GachaTableItem"));
		RotateAtSpeed glow = go.transform.Find("SingleButtonLayout/Starbursts/TokenStarburstRotator").GetComponent<RotateAtSpeed>();
		LerpScaleAnimation token = go.transform.Find("SingleButtonLayout/TokenContainer").GetComponent<LerpScaleAnimation>();
		GachaTableItem table = go.GetComponent<GachaTableItem>();
		// The tile's green channel is mid-blend after two frames and the tile is pure red after
		// five, so the highlight colour lerps in. By then the starburst, disabled before the
		// click, has turned about 15 degrees.
		table.highlightedTileBgColor = Color.red;
		table.SetData(new EB.Sparx.GachaBox { Token = "token_gold", SoftCurrency = { Cost = 100 } }, 0);
		UIWidget tile = go.transform.Find("Shared/TiledSprite").GetComponent<UIWidget>();
		Assert.False(glow.enabled);

		go.transform.Find("SingleButtonLayout/ButtonSoft").SendMessage("OnClick");
		Engine.Run(2);
		Assert.Equal(GachaTableItem.Selection.SelectedSoft, table.Selected);
		Assert.InRange(tile.color.g, 0.01f, 0.99f);
		Engine.Run(3);
		Assert.Equal(Color.red, tile.color);
		Assert.Equal(15f, glow.transform.localRotation.eulerAngles.z, 2);

		int done = 0;
		// ScaleToken(false) shrinks the token to zero over about seven frames, then deactivates it
		// and calls the callback exactly once.
		table.ScaleToken(false, () => done++);
		Engine.Run(2);
		Assert.InRange(token.transform.localScale.x, 0.01f, 0.99f);
		Engine.Run(5);
		Assert.Equal(Vector3.zero, token.transform.localScale);
		Assert.False(token.IsAnimating() || token.gameObject.activeSelf);
		Assert.Equal(1, done);
	}

	[Fact]
	public void EmptyNameIsRefusedWithTheErrorDialogAndTheInputGivenBack()
	{
		World.Boot();
		// World.Tap takes a child name, or name=value to type into an input. An empty name opens
		// the error dialog and leaves the user's name empty. Its left button returns to the input
		// for a second try.
		World.Tap("PlayerButton", "Input_Name=", "ButtonDone");
		Assert.Equal("The name is empty.", Label(ScreenManager.Instance.GetPopup("ConfirmationDialogUI"), "LabelDescription"));
		Assert.Equal(string.Empty, EB.Sparx.Hub.Instance.LoginManager.LocalUser.Name);

		World.Tap("ButtonLeft", "Input_Name=Robo", "ButtonDone");
		Assert.Equal("Robo", EB.Sparx.Hub.Instance.LoginManager.LocalUser.Name);
	}
}
