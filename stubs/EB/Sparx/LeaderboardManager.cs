// Stand-in for EB Sparx's LeaderboardManager: boards kept in memory, holding the scores the local user reported.
using System;
using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
	public class LeaderboardManager
	{
		public enum UpdateType { Set, Add, ReplaceHighest }
		public delegate void ScoresCallback(int leaderboardId, string error, Dictionary<Id, Hashtable> records);
		public delegate void PositionCallback(int leaderboardId, string error, int position, int size);

		readonly Dictionary<string, Dictionary<Id, Hashtable>> _boards = new Dictionary<string, Dictionary<Id, Hashtable>>();

		Dictionary<Id, Hashtable> Board(int id, string context)
		{
			Dictionary<Id, Hashtable> b;
			string key = id + "/" + context;
			if (!_boards.TryGetValue(key, out b)) _boards[key] = b = new Dictionary<Id, Hashtable>();
			return b;
		}

		// The records of the given users (all when null), highest score first.
		List<KeyValuePair<Id, Hashtable>> Ranked(int id, string context, Id[] userIds)
		{
			List<KeyValuePair<Id, Hashtable>> r = new List<KeyValuePair<Id, Hashtable>>();
			foreach (KeyValuePair<Id, Hashtable> kv in Board(id, context)) if (userIds == null || Array.IndexOf(userIds, kv.Key) >= 0) r.Add(kv);
			r.Sort((a, b) => ((int)b.Value["score"]).CompareTo((int)a.Value["score"]));
			return r;
		}

		public void ReportScore(int id, string context, UpdateType type, int score, params string[] info)
		{
			User u = Hub.Instance.LoginManager.LocalUser;
			Hashtable r;
			if (!Board(id, context).TryGetValue(u.Id, out r)) Board(id, context)[u.Id] = r = new Hashtable { { "score", type == UpdateType.Add ? 0 : score } };
			int old = (int)r["score"];
			r["score"] = type == UpdateType.Set ? score : type == UpdateType.Add ? old + score : Math.Max(old, score);
			r["name"] = u.Name;
			r["info"] = new ArrayList(info);
		}

		public void GetScores(int id, string context, int count, int start, Id[] userIds, ScoresCallback cb)
		{
			List<KeyValuePair<Id, Hashtable>> ranked = Ranked(id, context, userIds);
			Dictionary<Id, Hashtable> r = new Dictionary<Id, Hashtable>();
			for (int i = Math.Max(start, 0); i < ranked.Count && r.Count < count; i++) r[ranked[i].Key] = ranked[i].Value;
			cb(id, null, r);
		}

		// The local user's place (0 = first; after everyone when unranked) and the board's size.
		public void GetUserPosition(int id, string context, Id[] userIds, PositionCallback cb)
		{
			List<KeyValuePair<Id, Hashtable>> ranked = Ranked(id, context, userIds);
			int pos = ranked.FindIndex(kv => kv.Key == Hub.Instance.LoginManager.LocalUser.Id);
			cb(id, null, pos < 0 ? ranked.Count : pos, ranked.Count);
		}
	}
}
