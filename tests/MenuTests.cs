using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class MenuTests
{
	// World.Boot with the prefabs ScreenManager builds itself from: the fader and the foreground.
	internal static void Boot()
	{
		World.Reset();
		GameObject fader = (GameObject)Resources.Load("UI/fader");
		fader.AddComponent<MeshRenderer>();
		fader.AddComponent<Fader>();
		GameObject fg = (GameObject)Resources.Load("UI/ForegroundBg");
		fg.AddComponent<MeshRenderer>();
		fg.AddComponent<Foreground>();
		Program.Boot();
		Engine.Run(5);
	}

	internal static GameObject Child(GameObject parent, string name)
	{
		GameObject g = new GameObject(name);
		g.transform.parent = parent.transform;
		return g;
	}

	internal static T Child<T>(GameObject parent, string name) where T : Component
	{
		return Child(parent, name).AddComponent<T>();
	}

	// The T on the object at path below root ("A/B"), making what is missing.
	internal static T Make<T>(GameObject root, string path) where T : Component
	{
		GameObject g = root;
		foreach (string n in path.Split('/'))
		{
			Transform t = g.transform.Find(n);
			g = t != null ? t.gameObject : Child(g, n);
		}
		T c = g.GetComponent<T>();
		return c != null ? c : g.AddComponent<T>();
	}

	public class PopupSpy : MonoBehaviour
	{
		public int opened, focused, closed;
		void OnOpenPopup() { opened++; }
		void OnFocusPopup() { focused++; }
		void OnClosePopup() { closed++; }
	}

	// The ConfirmationDialogUI prefab: title, description and two buttons with labels.
	internal static GameObject DialogPrefab()
	{
		GameObject p = (GameObject)Resources.Load("UI/ConfirmationDialogUI");
		Child<UILabel>(p, "LabelPopupTitle");
		Child<UILabel>(p, "LabelDescription");
		foreach (string side in new string[] { "Left", "Right" })
		{
			ButtonScript b = Child<ButtonScript>(p, "Button" + side);
			b.transform.localPosition = new Vector3(side == "Left" ? -150f : 150f, -100f, 0f);
			Child<UISprite>(b.gameObject, "Background");
			Child<UILabel>(b.gameObject, "Label" + side);
		}
		p.AddComponent<ConfirmationDialogUI>();
		return p;
	}

	static string Label(GameObject go, string name)
	{
		return EB.UIUtils.GetLabelContents(go, name);
	}

	[Fact]
	public void ConfirmationButtonClickClosesTheDialogAndReportsTheButton()
	{
		Boot();
		DialogPrefab();
		List<ConfirmationDialogUI.ButtonIds> got = new List<ConfirmationDialogUI.ButtonIds>();

		ScreenManager.Instance.Confirmation(false, "Title", "Desc", "No", "Yes", got.Add);
		Engine.Run(2);
		GameObject dialog = ScreenManager.Instance.GetPopup("ConfirmationDialogUI");
		Assert.Equal("Title", Label(dialog, "LabelPopupTitle"));
		Assert.Equal("Desc", Label(dialog, "LabelDescription"));
		Assert.Equal("Yes", Label(dialog, "LabelRight"));
		Assert.Same(dialog, ScreenManager.Instance.GetPopupStack().Peek().popupObj);

		EB.Util.GetObjectExactMatch(dialog, "ButtonRight").SendMessage("OnClick");
		Engine.Run(1);

		Assert.Equal(new[] { ConfirmationDialogUI.ButtonIds.Right }, got);
		Assert.Null(ScreenManager.Instance.GetPopup("ConfirmationDialogUI"));
		Assert.NotNull(ScreenManager.Instance.GetPopup("HomeUI"));
		Assert.True(dialog == null);
	}

	[Fact]
	public void DialogWaitsForItsIntroAndOutroTransitions()
	{
		Boot();
		Child<EBUI_TransitionInfo>(DialogPrefab(), "Window");
		List<ConfirmationDialogUI.ButtonIds> got = new List<ConfirmationDialogUI.ButtonIds>();
		ScreenManager.Instance.EnableTransitionBlocker(true);

		ScreenManager.Instance.Confirmation(true, "T", "D", "No", "Yes", got.Add);
		GameObject dialog = ScreenManager.Instance.GetPopup("ConfirmationDialogUI");
		Transform window = EB.Util.GetObjectExactMatch(dialog, "Window").transform;
		Assert.Equal(-800f, window.localPosition.y);
		Engine.Run(3);
		Assert.InRange(window.localPosition.y, -799f, -1f);
		Assert.True(ScreenManager.Instance.GetTransitionBlockerState());
		Engine.Run(10);
		Assert.Equal(0f, window.localPosition.y);
		Assert.False(ScreenManager.Instance.GetTransitionBlockerState());

		EB.Util.GetObjectExactMatch(dialog, "ButtonLeft").SendMessage("OnClick");
		Engine.Run(3);
		Assert.Empty(got);
		Assert.NotNull(ScreenManager.Instance.GetPopup("ConfirmationDialogUI"));
		Engine.Run(10);
		Assert.Equal(new[] { ConfirmationDialogUI.ButtonIds.Left }, got);
		Assert.Null(ScreenManager.Instance.GetPopup("ConfirmationDialogUI"));
	}

	[Fact]
	public void OneButtonDialogHidesTheRightButtonAndCentresTheLeft()
	{
		Boot();
		DialogPrefab();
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
		Boot();
		int gui = LayerMask.NameToLayer("GUI");
		ScreenManager sm = ScreenManager.Instance;
		sm.gameObject.layer = gui;
		foreach (string n in new[] { "A", "B" })
		{
			GameObject p = (GameObject)Resources.Load("UI/" + n);
			p.layer = gui;
			p.AddComponent<PopupSpy>();
		}

		PopupSpy a = sm.OpenPopup("A").GetComponent<PopupSpy>();
		GameObject b = sm.OpenPopup("B");
		Assert.Equal(0, a.gameObject.layer);
		Assert.Equal(-100f, b.transform.localPosition.z);
		sm.ClosePopup();
		Assert.Equal(1, b.GetComponent<PopupSpy>().closed);
		Assert.Equal(gui, a.gameObject.layer);
		Assert.Equal(2, a.opened);
		Assert.Same(a.gameObject, sm.GetPopupStack().Peek().popupObj);

		b = sm.OpenPopup("B", true);
		Assert.Equal(gui, a.gameObject.layer);
		sm.ClosePopup("A");
		Assert.Single(sm.GetPopupStack());
		Assert.Equal(1, a.closed);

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
		Boot();
		GachaManager.Instance.Initialize();
		GameObject go = new GameObject("GachaAttract");
		UILabel name = Make<UILabel>(go, "ItemName");
		LerpAlphaAnimation fade = name.gameObject.AddComponent<LerpAlphaAnimation>();
		Make<UITexture>(go, "ItemTexture");
		GachaAttract attract = go.AddComponent<GachaAttract>();
		attract.SetData(new List<string> { "sc" });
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
}
