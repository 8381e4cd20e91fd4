// Stand-in for EB's SafeAction: wraps a callback so it is skipped once its owner object has been destroyed.
namespace EB
{
	public static class SafeAction
	{
		static bool Alive(object owner)
		{
			UnityEngine.Object o = owner as UnityEngine.Object;
			return owner != null && (ReferenceEquals(o, null) || o != null);
		}

		public static Action Wrap(object owner, Action cb)
		{
			return () => { if (Alive(owner)) cb(); };
		}

		public static Action<T> Wrap<T>(object owner, Action<T> cb)
		{
			return a => { if (Alive(owner)) cb(a); };
		}

		public static Action<T1, T2> Wrap<T1, T2>(object owner, Action<T1, T2> cb)
		{
			return (a, b) => { if (Alive(owner)) cb(a, b); };
		}
	}
}
