// Stand-in for EB Sparx's SaveLoadManager: keeps each registered object's saved data in memory (as JSON, like the server) and hands it back on load, a frame later as a server would.
using System.Collections;
using System.Collections.Generic;

namespace EB.Sparx
{
	public class SaveLoadManager
	{
		readonly List<ISaveLoadInterface> _registered = new List<ISaveLoadInterface>();
		readonly Dictionary<string, string> _saved = new Dictionary<string, string>();

		static Id UserId { get { return Hub.Instance.LoginManager.LocalUser.Id; } }

		// Loaded next frame when logged in, else after login.
		public void Register(ISaveLoadInterface o)
		{
			_registered.Add(o);
			if (Hub.Instance.State == HubState.LoggedIn) Coroutines.NextFrame(() => Load(o));
		}

		// None named saves all that is registered.
		public void Save(params ISaveLoadInterface[] objects)
		{
			foreach (ISaveLoadInterface o in objects.Length > 0 ? objects : _registered.ToArray())
			{
				Hashtable data = new Hashtable();
				Run(o.Save(UserId, data));
				_saved[o.Key] = JSON.Stringify(data);
			}
		}

		internal void Load()
		{
			foreach (ISaveLoadInterface o in _registered.ToArray()) Coroutines.NextFrame(() => Load(o));
		}

		void Load(ISaveLoadInterface o)
		{
			string s;
			Run(o.Load(UserId, _saved.TryGetValue(o.Key, out s) ? (Hashtable)JSON.Parse(s) : new Hashtable()));
			Run(o.PostLoad(UserId));
			if (o.PostLoadSaveRequired) Save(o);
		}

		static void Run(IEnumerator e)
		{
			while (e.MoveNext()) if (e.Current is IEnumerator) Run((IEnumerator)e.Current);
		}
	}
}
