// Stand-in for EB's Localizer: no string table ships, so a string id reads as itself; Format fills {0}-style args.
namespace EB
{
	public static class Localizer
	{
		public static bool HasString(string id)
		{
			return false;
		}

		public static string GetString(string id)
		{
			return id;
		}

		public static bool GetString(string id, out string value)
		{
			value = id;
			return HasString(id);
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
