// Stand-in for UnityEngine's coroutine and yield instruction types: Coroutine steps a stack of IEnumerators.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class YieldInstruction
	{
	}

	public sealed class WaitForSeconds : YieldInstruction
	{
		internal float seconds;
		public WaitForSeconds(float seconds) { this.seconds = seconds; }
	}

	public sealed class WaitForEndOfFrame : YieldInstruction
	{
	}

	public sealed class WaitForFixedUpdate : YieldInstruction
	{
	}

	public sealed class Coroutine : YieldInstruction
	{
		internal MonoBehaviour owner;
		internal Stack<IEnumerator> stack = new Stack<IEnumerator>();
		internal string method;
		internal bool done;
		internal object wait;
		internal int frame;
		internal float until;

		internal Coroutine(MonoBehaviour owner, IEnumerator e)
		{
			this.owner = owner;
			stack.Push(e);
		}

		internal void Stop()
		{
			done = true;
			owner.routines.Remove(this);
			Engine.routines.Remove(this);
		}

		// Whether the thing yielded lets the coroutine go on in the given phase (0 update, 1 fixed, 2 end of frame).
		internal bool Ready(int phase)
		{
			if (done) return false;
			if (wait is WaitForFixedUpdate) return phase == 1;
			if (wait is WaitForEndOfFrame) return phase == 2;
			if (phase != 0 || frame >= Time.frameCount && !(wait is Coroutine)) return false;
			if (wait is WaitForSeconds) return Time.time >= until;
			if (wait is Coroutine) return ((Coroutine)wait).done;
			return true;
		}

		internal void Step()
		{
			while (!done)
			{
				IEnumerator e = stack.Peek();
				bool more;
				try
				{
					more = e.MoveNext();
				}
				catch (Exception x)
				{
					Debug.LogException(x);
					Stop();
					return;
				}
				if (!more)
				{
					stack.Pop();
					if (stack.Count > 0) continue;
					Stop();
					foreach (Coroutine c in Engine.routines.ToArray()) if (c.wait == this) c.Step();
					return;
				}
				object w = e.Current;
				if (w is IEnumerator) { stack.Push((IEnumerator)w); continue; }
				if (w is Coroutine && ((Coroutine)w).done) continue;
				wait = w;
				frame = Time.frameCount;
				if (w is WaitForSeconds) until = Time.time + ((WaitForSeconds)w).seconds;
				return;
			}
		}
	}
}
