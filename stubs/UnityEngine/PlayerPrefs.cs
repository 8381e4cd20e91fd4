// Stand-in for UnityEngine.PlayerPrefs: kept in memory for the run.
using System.Collections.Generic;

namespace UnityEngine
{
	public static class PlayerPrefs
	{
		static Dictionary<string, object> prefs = new Dictionary<string, object>();
		static T Get<T>(string k, T d) { object v; return prefs.TryGetValue(k, out v) && v is T ? (T)v : d; }
		public static int GetInt(string k, int d = 0) { return Get(k, d); }
		public static string GetString(string k, string d = "") { return Get(k, d); }
		public static void SetInt(string k, int v) { prefs[k] = v; }
		public static void SetString(string k, string v) { prefs[k] = v; }
		public static bool HasKey(string k) { return prefs.ContainsKey(k); }
		public static void DeleteAll() { prefs.Clear(); }
	}
}
