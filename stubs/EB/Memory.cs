// Stand-in for EB's Memory: marks objects as locked (read-only data) and unlocks them for edits.
using System.Collections.Generic;

namespace EB
{
	public static class Memory
	{
		static readonly HashSet<object> _locked = new HashSet<object>();

		public static void Lock(object o, bool deep = false)
		{
			_locked.Add(o);
		}

		public static void Unlock(object o)
		{
			_locked.Remove(o);
		}
	}
}
