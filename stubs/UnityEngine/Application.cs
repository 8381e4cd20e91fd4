// Stand-in for UnityEngine.Application: a standalone player on this machine, with no network.
namespace UnityEngine
{
	public static class Application
	{
		public static bool isEditor { get { return false; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static NetworkReachability internetReachability { get { return NetworkReachability.NotReachable; } }
		public static string loadedLevelName = "";
		public static void OpenURL(string url) { }
		public static void Quit() { }
	}

	public enum RuntimePlatform { Android = 11, LinuxPlayer = 13 }
	public enum NetworkReachability { NotReachable, ReachableViaLocalAreaNetwork = 2 }
}
