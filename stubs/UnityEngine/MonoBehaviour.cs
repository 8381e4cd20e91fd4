// Stand-in for UnityEngine.MonoBehaviour: coroutines and delayed invokes run by Engine.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class MonoBehaviour : Behaviour
	{
		internal bool awoken, started, on;
		internal List<Coroutine> routines = new List<Coroutine>();

		// As Unity, refused on an inactive object.
		public Coroutine StartCoroutine(IEnumerator e)
		{
			if (!gameObject.activeInHierarchy)
			{
				Debug.LogError("Coroutine couldn't be started because the game object '" + name + "' is inactive!");
				return null;
			}
			Coroutine c = new Coroutine(this, e);
			routines.Add(c);
			Engine.routines.Add(c);
			c.Step();
			return c;
		}
		public Coroutine StartCoroutine(string method, object arg = null)
		{
			object r = Engine.Call(this, method, arg);
			if (!(r is IEnumerator)) return null;
			Coroutine c = StartCoroutine((IEnumerator)r);
			c.method = method;
			return c;
		}
		public void StopCoroutine(string method)
		{
			foreach (Coroutine c in routines.ToArray()) if (c.method == method) c.Stop();
		}
		public void StopCoroutine(Coroutine c) { if (c != null) c.Stop(); }
		public void StopAllCoroutines()
		{
			foreach (Coroutine c in routines.ToArray()) c.Stop();
		}

		public void Invoke(string method, float delay)
		{
			Engine.invokes.Add(new Engine.Invocation { owner = this, method = method, at = Time.time + delay });
		}
		public void CancelInvoke(string method) { Engine.invokes.RemoveAll(i => i.owner == (object)this && i.method == method); }
	}
}
