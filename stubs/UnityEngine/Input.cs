// Stand-in for UnityEngine.Input: there is no keyboard, mouse or touch screen, so nothing is ever held or pressed.
namespace UnityEngine
{
	public static class Input
	{
		public static Vector3 mousePosition { get { return Vector3.zero; } }
		public static bool GetKeyDown(KeyCode k) { return false; }
		public static bool GetMouseButton(int b) { return false; }
		public static bool GetMouseButtonDown(int b) { return false; }
		public static bool GetMouseButtonUp(int b) { return false; }
	}

	public enum KeyCode { Escape = 27 }
}
