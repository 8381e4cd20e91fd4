// The start: does Unity's part for Blastron. It builds what the first scene holds (the NGUI root
// with its camera and panel, ScreenManager, and the start-up object with Setup), then runs frames
// of the engine stand-in; the game's log goes to the console.
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		Boot();
		Engine.Run(args.Length > 0 ? int.Parse(args[0]) : 300);
		Debug.Log("Host: ran " + Time.frameCount + " frames");
	}

	public static void Boot()
	{
		GameObject uiRoot = new GameObject("UI Root (2D)");
		uiRoot.AddComponent<UIRoot>();
		GameObject camera = new GameObject("Camera");
		camera.transform.parent = uiRoot.transform;
		camera.AddComponent<Camera>();
		camera.AddComponent<UICamera>();
		GameObject panel = new GameObject("Panel");
		panel.transform.parent = camera.transform;
		panel.AddComponent<UIPanel>();
		uiRoot.AddComponent<ScreenManager>();

		new GameObject("Setup").AddComponent<Setup>();
	}
}
