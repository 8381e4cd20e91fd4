// Stand-in for EB's EventEmitter: keeps handlers registered by event name.
using System;
using System.Collections.Generic;

namespace EB
{
	public class EventEmitter
	{
		readonly Dictionary<string, List<Delegate>> _handlers = new Dictionary<string, List<Delegate>>();

		public void On(string name, Action cb)
		{
			Add(name, cb);
		}

		public void On<T>(string name, Action<T> cb)
		{
			Add(name, cb);
		}

		void Add(string name, Delegate cb)
		{
			List<Delegate> l;
			if (!_handlers.TryGetValue(name, out l)) _handlers[name] = l = new List<Delegate>();
			l.Add(cb);
		}

		public void Clear()
		{
			_handlers.Clear();
		}
	}
}
