// Stand-in for EB's Localizer: reads the language file, the string table Resources/Languages/en ("ID = text" a line);
// an id not in it reads as itself; Format fills {0}-style args.
using System.Collections.Generic;

namespace EB
{
	public static class Localizer
	{
		static Dictionary<string, string> _strings;

		static Dictionary<string, string> Strings
		{
			get
			{
				if (_strings == null)
				{
					_strings = new Dictionary<string, string>();
					UnityEngine.TextAsset table = UnityEngine.Resources.Load<UnityEngine.TextAsset>("Languages/en");
					foreach (string line in table != null ? table.text.Split('\n') : new string[0])
					{
						int eq = line.IndexOf(" = ");
						if (eq > 0) _strings[line.Substring(0, eq)] = line.Substring(eq + 3).TrimEnd('\r');
					}
				}
				return _strings;
			}
		}

		public static bool HasString(string id)
		{
			return Strings.ContainsKey(id);
		}

		public static string GetString(string id)
		{
			string value;
			GetString(id, out value);
			return value;
		}

		public static bool GetString(string id, out string value)
		{
			if (Strings.TryGetValue(id, out value)) return true;
			value = id;
			return false;
		}

		public static string Format(string id, params object[] args)
		{
			return string.Format(GetString(id), args);
		}

		// Seconds as h:mm:ss (with days as "Nd " in front when any), or h:mm without seconds.
		public static string FormatTime(int secs, bool withSeconds)
		{
			if (secs < 0) secs = 0;
			int d = secs / 86400, h = secs / 3600 % 24, m = secs / 60 % 60, s = secs % 60;
			string t = withSeconds ? string.Format("{0}:{1:00}:{2:00}", h, m, s) : string.Format("{0}:{1:00}", h, m);
			return d > 0 ? d + "d " + t : t;
		}

		public static string GetOldLanguageCode(Language lang)
		{
			switch (lang)
			{
				case Language.Korean: return "ko";
				case Language.ChineseSimplified: return "zh";
				case Language.ChineseTraditional: return "zh_TW";
				case Language.Japanese: return "ja";
				default: return "en";
			}
		}
	}
}
