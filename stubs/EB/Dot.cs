// Stand-in for EB's Dot: reads values from parsed JSON by a dotted path such as "recipe.p[0]".
using System;
using System.Collections;
using System.Globalization;

namespace EB
{
	public static class Dot
	{
		static object Find(string path, object src)
		{
			foreach (string part in path.Split('.'))
			{
				string key = part;
				int b = key.IndexOf('[');
				string idx = null;
				if (b >= 0)
				{
					idx = key.Substring(b);
					key = key.Substring(0, b);
				}
				if (key.Length > 0)
				{
					IDictionary d = src as IDictionary;
					if (d == null || !d.Contains(key)) return null;
					src = d[key];
				}
				while (idx != null && idx.StartsWith("["))
				{
					int e = idx.IndexOf(']');
					int n = int.Parse(idx.Substring(1, e - 1));
					IList l = src as IList;
					if (l == null || n < 0 || n >= l.Count) return null;
					src = l[n];
					idx = idx.Substring(e + 1);
				}
			}
			return src;
		}

		public static string String(string path, object src, string def)
		{
			object v = Find(path, src);
			return v == null ? def : Convert.ToString(v, CultureInfo.InvariantCulture);
		}

		public static int Integer(string path, object src, int def)
		{
			object v = Find(path, src);
			try { return v == null ? def : Convert.ToInt32(v, CultureInfo.InvariantCulture); }
			catch (FormatException) { return def; }
		}

		public static float Single(string path, object src, float def)
		{
			object v = Find(path, src);
			try { return v == null ? def : Convert.ToSingle(v, CultureInfo.InvariantCulture); }
			catch (FormatException) { return def; }
		}

		public static bool Bool(string path, object src, bool def)
		{
			object v = Find(path, src);
			if (v == null) return def;
			if (v is bool) return (bool)v;
			if (v is string) return (string)v == "true" || (string)v == "1";
			return Convert.ToDouble(v, CultureInfo.InvariantCulture) != 0;
		}

		public static ArrayList Array(string path, object src, ArrayList def)
		{
			return Find(path, src) as ArrayList ?? def;
		}

		public static Hashtable Object(string path, object src, Hashtable def)
		{
			return Find(path, src) as Hashtable ?? def;
		}
	}
}
