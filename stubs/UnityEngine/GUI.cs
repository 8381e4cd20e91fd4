// Stand-in for UnityEngine's immediate-mode GUI (GUI, GUILayout): nothing is shown and no button is ever pressed.
namespace UnityEngine
{
	public static class GUI
	{
		public static Color color;
		public static bool enabled;
		public static void Label(Rect r, string text) { }
		public static void Box(Rect r, string text) { }
		public static void BeginGroup(Rect r) { }
		public static void EndGroup() { }
	}

	public static class GUILayout
	{
		public static void Label(string text, params GUILayoutOption[] o) { }
		public static bool Button(string text, params GUILayoutOption[] o) { return false; }
		/// <summary>
		/// The selection never changes here, while Unity's returns the entry the user clicks.
		/// </summary>
		public static int SelectionGrid(int selected, string[] texts, int xCount, params GUILayoutOption[] o) { return selected; }
		public static void BeginArea(Rect r) { }
		public static void EndArea() { }
		public static void BeginHorizontal(params GUILayoutOption[] o) { }
		public static void EndHorizontal() { }
		public static void BeginVertical(string style, params GUILayoutOption[] o) { }
		public static void EndVertical() { }
		public static GUILayoutOption Width(float w) { return new GUILayoutOption(); }
		public static GUILayoutOption MinHeight(float h) { return new GUILayoutOption(); }
	}

	public sealed class GUILayoutOption
	{
	}
}
