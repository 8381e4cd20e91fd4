// Stand-in for EB's Coroutines: runs coroutines, next-frame calls, timeouts and intervals on a hidden MonoBehaviour.
using System.Collections;
using UnityEngine;

namespace EB
{
	public static class Coroutines
	{
		class Runner : MonoBehaviour
		{
		}

		static Runner _runner;

		static Runner Host
		{
			get
			{
				if (_runner == null)
				{
					GameObject go = new GameObject("EB.Coroutines");
					go.hideFlags = HideFlags.HideAndDontSave;
					Object.DontDestroyOnLoad(go);
					_runner = go.AddComponent<Runner>();
				}
				return _runner;
			}
		}

		public static Coroutine Run(IEnumerator e)
		{
			return Host.StartCoroutine(e);
		}

		public static Coroutine NextFrame(Action cb)
		{
			return Run(After(null, cb));
		}

		public static Coroutine SetTimeout(Action cb, int ms)
		{
			return Run(After(new WaitForSeconds(ms / 1000f), cb));
		}

		public static object SetInterval(Action cb, int ms)
		{
			return Run(Every(ms / 1000f, cb));
		}

		public static void ClearInterval(object handle)
		{
			if (handle != null) Host.StopCoroutine((Coroutine)handle);
		}

		static IEnumerator After(object wait, Action cb)
		{
			yield return wait;
			cb();
		}

		static IEnumerator Every(float secs, Action cb)
		{
			while (true)
			{
				yield return new WaitForSeconds(secs);
				cb();
			}
		}
	}
}
