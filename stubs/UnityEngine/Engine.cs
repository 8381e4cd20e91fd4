// Plumbing for the host and the tests (not Unity API): runs the frames of the engine stand-in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		public static readonly List<string> Log = new List<string>();
		internal static List<GameObject> scene = new List<GameObject>();
		internal static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		internal static List<Coroutine> routines = new List<Coroutine>();
		internal static List<KeyValuePair<Object, float>> destroys = new List<KeyValuePair<Object, float>>();
		internal static List<Invocation> invokes = new List<Invocation>();

		internal class Invocation
		{
			public MonoBehaviour owner;
			public string method;
			public float at;
		}

		// One whole frame.
		public static void Frame()
		{
			Time.Advance();
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.on && !b.started && !b.dead)
				{
					b.started = true;
					object r = Call(b, "Start", null);
					if (r is IEnumerator && b.on) b.StartCoroutine((IEnumerator)r);
				}
			// FixedUpdate runs exactly once per frame here; Unity runs it zero or more times per
			// frame, on a fixed time step.
			Each("FixedUpdate");
			Resume(1);
			Each("Update");
			foreach (Invocation i in invokes.ToArray())
				if (i.at <= Time.time && invokes.Remove(i)) Call(i.owner, i.method, null);
			Resume(0);
			Each("LateUpdate");
			Resume(2);
			foreach (KeyValuePair<Object, float> d in destroys.ToArray())
				if (d.Value <= Time.time)
				{
					destroys.Remove(d);
					Object.DestroyImmediate(d.Key);
				}
		}

		public static void Run(int frames)
		{
			for (int i = 0; i < frames; i++) Frame();
		}

		// Destroys every scene object, clears the log, sets the time and the random numbers back to the start.
		public static void Reset()
		{
			foreach (GameObject g in scene.ToArray()) if (g.transform.parent == null) Object.DestroyImmediate(g);
			scene.Clear();
			behaviours.Clear();
			routines.Clear();
			destroys.Clear();
			invokes.Clear();
			Log.Clear();
			Time.Reset();
			Random.rng = new System.Random(0);
			Camera.all.Clear();
			Resources.cache.Clear();
		}

		static void Each(string m)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.on && b.started) Call(b, m, null);
		}

		static void Resume(int phase)
		{
			foreach (Coroutine c in routines.ToArray()) if (c.Ready(phase)) c.Step();
		}

		// Brings the behaviours of g (and below it, or only c) in line with its activation: Awake, OnEnable, OnDisable.
		internal static void Refresh(GameObject g, Component only = null)
		{
			if (g.dead) return;
			bool inScene = g.InScene;
			if (inScene && !g.inScene) { g.inScene = true; scene.Add(g); }
			bool act = inScene && g.activeInHierarchy;
			foreach (Component c in only != null ? new Component[] { only } : g.components.ToArray())
			{
				MonoBehaviour b = c as MonoBehaviour;
				if (b == null || b.dead) continue;
				if (act && !b.awoken)
				{
					b.awoken = true;
					behaviours.Add(b);
					Call(b, "Awake", null);
					act = g.activeInHierarchy && !g.dead && !b.dead;
				}
				bool want = act && b.enabledField;
				if (want && !b.on) { b.on = true; Call(b, "OnEnable", null); }
				else if (!want && b.on) { b.on = false; Call(b, "OnDisable", null); }
				if (!act) b.StopAllCoroutines();
			}
			if (only == null)
				foreach (Transform t in g.transform.children.ToArray()) Refresh(t.gameObject);
		}

		internal static void Gone(Component c)
		{
			MonoBehaviour b = c as MonoBehaviour;
			if ((object)b == null) return;
			if (b.on) { b.on = false; Call(b, "OnDisable", null); }
			b.StopAllCoroutines();
			invokes.RemoveAll(i => i.owner == (object)b);
			if (b.awoken) Call(b, "OnDestroy", null);
			behaviours.Remove(b);
		}

		static Dictionary<Type, Dictionary<string, MethodInfo[]>> methods = new Dictionary<Type, Dictionary<string, MethodInfo[]>>();

		static MethodInfo Find(Type t, string m, bool arg)
		{
			Dictionary<string, MethodInfo[]> d;
			if (!methods.TryGetValue(t, out d)) methods[t] = d = new Dictionary<string, MethodInfo[]>();
			MethodInfo[] r;
			if (!d.TryGetValue(m, out r))
			{
				r = new MethodInfo[2];
				for (Type b = t; b != null && b != typeof(MonoBehaviour); b = b.BaseType)
					foreach (MethodInfo mi in b.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
					{
						int n = mi.GetParameters().Length;
						if (mi.Name == m && n < 2 && r[n] == null && !mi.ContainsGenericParameters) r[n] = mi;
					}
				d[m] = r;
			}
			return arg && r[1] != null ? r[1] : r[0] ?? r[1];
		}

		// Calls a message on b if it has one; logs what it throws.  Returns what it returned.
		internal static object Call(Component b, string m, object arg)
		{
			MethodInfo mi = Find(b.GetType(), m, arg != null);
			if (mi == null) return null;
			try
			{
				object[] a = mi.GetParameters().Length == 0 ? null : new object[] { arg };
				return mi.Invoke(b, a);
			}
			catch (TargetInvocationException x)
			{
				Debug.LogException(x.InnerException);
			}
			catch (ArgumentException x)
			{
				Debug.LogException(x);
			}
			return null;
		}

		internal static bool Send(GameObject g, string m, object arg)
		{
			bool r = false;
			if (!g.activeInHierarchy) return false;
			foreach (Component c in g.components.ToArray())
				if (c is MonoBehaviour && !c.dead && Find(c.GetType(), m, arg != null) != null)
				{
					r = true;
					Call(c, m, arg);
				}
			return r;
		}
	}
}
