// Stand-in for UnityEngine.Input: no device; keys and mouse buttons are held only when set with Input.Set.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class Input
	{
		static HashSet<KeyCode> held = new HashSet<KeyCode>(), last = new HashSet<KeyCode>();
		public static Vector3 mousePosition { get; set; }
		public static void Set(KeyCode k, bool down) { if (down) held.Add(k); else held.Remove(k); }
		internal static void EndFrame() { last = new HashSet<KeyCode>(held); }
		internal static void Reset() { held.Clear(); last.Clear(); mousePosition = Vector3.zero; }
		public static bool GetKey(KeyCode k) { return held.Contains(k); }
		public static bool GetKeyDown(KeyCode k) { return held.Contains(k) && !last.Contains(k); }
		public static bool GetKeyUp(KeyCode k) { return !held.Contains(k) && last.Contains(k); }
		public static bool GetMouseButton(int b) { return GetKey(KeyCode.Mouse0 + b); }
		public static bool GetMouseButtonDown(int b) { return GetKeyDown(KeyCode.Mouse0 + b); }
		public static bool GetMouseButtonUp(int b) { return GetKeyUp(KeyCode.Mouse0 + b); }
	}

	public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, Mouse0 = 323, Mouse1 = 324, Mouse2 = 325 }
}
