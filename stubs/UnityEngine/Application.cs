// Stand-in for UnityEngine.Application: a standalone player on this machine, with no network. Engine scenes are not
// written: loading a level logs it and names it; the scene's objects (made meanwhile, as its file would) hear
// OnLevelWasLoaded at the next frame.
namespace UnityEngine
{
	public static class Application
	{
		public static bool isEditor { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.NotReachable; } }
		public static string loadedLevelName = "";
		public static void LoadLevel(string name)
		{
			Debug.Log("Loading level " + name);
			loadedLevelName = name;
			EB.Coroutines.NextFrame(delegate { Send("OnLevelWasLoaded", 0); });
		}
		// What a loaded level tells each of the scene's objects.
		internal static void Send(string message, object arg)
		{
			foreach (GameObject g in Object.FindObjectsOfType(typeof(GameObject))) g.SendMessage(message, arg, SendMessageOptions.DontRequireReceiver);
		}
		public static void OpenURL(string url) { }
		public static void Quit() { }
	}

	public enum RuntimePlatform { Android = 11, LinuxPlayer = 13 }
	public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork = 2 }
}
