// Stand-in for EB's UIUtils: sets and reads NGUI labels by child name, tints, sizes and lays out label/sprite pairs.
using UnityEngine;

namespace EB
{
	public static class UIUtils
	{
		static UILabel Label(GameObject go, string name)
		{
			GameObject g = go == null || name == null ? go : Util.GetObjectExactMatch(go, name);
			return g == null ? null : Util.FindComponent<UILabel>(g);
		}

		public static void SetLabelContents(GameObject go, object value)
		{
			SetLabelContents(go, null, value);
		}

		public static void SetLabelContents(GameObject go, string name, object value)
		{
			UILabel l = Label(go, name);
			if (l != null) l.text = value == null ? string.Empty : value.ToString();
		}

		public static string GetLabelContents(GameObject go, string name)
		{
			UILabel l = Label(go, name);
			return l == null ? null : l.text;
		}

		// field, or when it is not set yet the T on (or below) the child called name.
		public static T GetOrAssign<T>(ref T field, GameObject go, string name) where T : Component
		{
			if (field == null)
			{
				GameObject g = Util.GetObjectExactMatch(go, name);
				if (g != null) field = Util.FindComponent<T>(g);
			}
			return field;
		}

		// Size in pixels of the label's text: a glyph is half as wide as the font size (the label's scale) and a line as high.
		public static Vector2 GetLabelTextSize(UILabel label)
		{
			int longest = 0;
			string[] lines = label.text.Split('\n');
			foreach (string s in lines) longest = Mathf.Max(longest, s.Length);
			Vector3 scale = label.transform.localScale;
			return new Vector2(longest * 0.5f * scale.x, lines.Length * scale.y);
		}

		public static void AssignTextAndResize(UILabel label, string text, Vector3 defaultScale)
		{
			label.text = text;
			label.transform.localScale = defaultScale;
		}

		// The stand-in's labels have no width limit, so the text fits as it is.
		public static void ResizeLabelForText(UILabel label)
		{
		}

		public static void TruncateWithEllipsis(UILabel label, string text)
		{
			label.text = text;
		}

		// Lines up the sprite and then the label beside it, centred on their parent.
		public static void CenterSpriteAndLabel(GameObject go, string spriteName, string labelName)
		{
			GameObject s = Util.GetObjectExactMatch(go, spriteName);
			UILabel l = Label(go, labelName);
			if (s == null || l == null) return;
			float sw = s.transform.localScale.x, lw = GetLabelTextSize(l).x, left = -(sw + lw) / 2f;
			s.transform.localPosition = new Vector3(left + sw / 2f, s.transform.localPosition.y, s.transform.localPosition.z);
			l.transform.localPosition = new Vector3(left + sw + lw / 2f, l.transform.localPosition.y, l.transform.localPosition.z);
		}

		public static void ApplyTints(GameObject go, string name, Color color)
		{
			GameObject g = Util.GetObjectExactMatch(go, name);
			if (g == null) return;
			foreach (UIWidget w in Util.FindAllComponents<UIWidget>(g)) w.color = color;
		}

		// Lets letters, digits, spaces, '_' and '-' into a player name; drops the rest.
		public static char TextValidatorForName(string text, char ch)
		{
			return char.IsLetterOrDigit(ch) || ch == ' ' || ch == '_' || ch == '-' ? ch : '\0';
		}
	}
}
