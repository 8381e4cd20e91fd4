// The start: does Unity's part for Blastron. It builds what the first scene holds (the NGUI root
// with its camera and panel, ScreenManager, and the start-up object with Setup), then runs frames
// of the engine stand-in; the game's log goes to the console. The further arguments are taps on the touch
// screen: each names an object under the UI root by the end of its path, or types text into a UIInput
// ("Path=text"), or swipes it left or right ("Path<", "Path>"), and 60 frames run after each. An object whose collider is off takes no tap.
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		Boot();
		Engine.Run(args.Length > 0 ? int.Parse(args[0]) : 300);
		for (int i = 1; i < args.Length; i++)
		{
			Tap(args[i]);
			Engine.Run(60);
		}
		Debug.Log("Host: ran " + Time.frameCount + " frames");
	}

	public static void Boot()
	{
		GameObject uiRoot = new GameObject("UI Root (2D)");
		uiRoot.layer = LayerMask.NameToLayer("GUI");
		uiRoot.AddComponent<UIRoot>();
		GameObject camera = new GameObject("Camera");
		camera.transform.parent = uiRoot.transform;
		camera.AddComponent<Camera>().orthographic = true;
		camera.AddComponent<UICamera>();
		GameObject panel = new GameObject("Panel");
		panel.transform.parent = camera.transform;
		panel.AddComponent<UIPanel>();
		uiRoot.AddComponent<ScreenManager>();

		new GameObject("Setup").AddComponent<Setup>();
	}

	// What NGUI's UICamera sends to the object touched and let go (OnPress, OnClick), or dragged a quarter of the screen
	// left or right and let go (OnPress, OnDrag, OnPress), or the text typed into its UIInput.
	public static void Tap(string arg)
	{
		float swipe = arg.EndsWith("<") ? -0.25f : arg.EndsWith(">") ? 0.25f : 0f;
		string[] typed = (swipe == 0f ? arg : arg.Substring(0, arg.Length - 1)).Split('=', 2);
		GameObject root = GameObject.Find("UI Root (2D)");
		string path = null;
		GameObject g = root == null ? null : Find(root.transform, typed[0], "", ref path);
		if (g == null)
		{
			Debug.Log("Host: no " + arg);
		}
		else if (typed.Length > 1)
		{
			Debug.Log("Host: type " + path + " = " + typed[1]);
			g.GetComponent<UIInput>().text = typed[1];
		}
		else
		{
			Debug.Log("Host: " + (swipe == 0f ? "tap " : "swipe " + arg[arg.Length - 1] + " ") + path);
			UICamera.currentTouch = new UICamera.MouseOrTouch();
			UICamera.currentTouchID = 0;
			g.SendMessage("OnPress", true, SendMessageOptions.DontRequireReceiver);
			if (swipe != 0f)
			{
				UICamera.currentTouch.totalDelta = new Vector2(swipe * Screen.width, 0f);
				g.SendMessage("OnDrag", UICamera.currentTouch.totalDelta, SendMessageOptions.DontRequireReceiver);
			}
			g.SendMessage("OnPress", false, SendMessageOptions.DontRequireReceiver);
			if (swipe == 0f) g.SendMessage("OnClick", null, SendMessageOptions.DontRequireReceiver);
			UICamera.currentTouchID = -1;
		}
	}

	static GameObject Find(Transform t, string end, string above, ref string path)
	{
		foreach (Transform c in t)
		{
			string p = above + c.name;
			if (!c.gameObject.activeInHierarchy || c.collider != null && !c.collider.enabled) continue;
			if (p == end || p.EndsWith("/" + end))
			{
				path = p;
				return c.gameObject;
			}
			GameObject g = Find(c, end, p + "/", ref path);
			if (g != null) return g;
		}
		return null;
	}
}
