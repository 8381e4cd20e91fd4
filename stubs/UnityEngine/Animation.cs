// Stand-in for UnityEngine.Animation (+ AnimationState, AnimationClip, AnimationEvent, ParticleSystem): keep settings; a played clip plays for its length (nothing moves).
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animation : Behaviour, IEnumerable
	{
		[SerializeField] List<AnimationState> states = new List<AnimationState>();
		AnimationState current;
		float startedAt;
		public AnimationClip clip;
		public AnimationState this[string name] { get { return states.Find(s => s.name == name); } }
		public IEnumerator GetEnumerator() { return states.ToArray().GetEnumerator(); }
		public AnimationClip GetClip(string name) { AnimationState s = this[name]; return s == null ? null : s.clip; }
		public bool Play() { return clip != null && Play(clip.name); }
		public bool Play(PlayMode mode) { return Play(); }
		public bool Play(string name, PlayMode mode = PlayMode.StopSameLayer)
		{
			current = this[name];
			if (current == null) return false;
			current.enabled = true;
			startedAt = Time.time;
			return true;
		}
		public void Stop() { current = null; }
		public bool isPlaying
		{
			get
			{
				return current != null && (current.wrapMode == WrapMode.Loop || current.speed <= 0f || Time.time - startedAt < current.length / current.speed);
			}
		}
		public bool IsPlaying(string name) { return isPlaying && current.name == name; }
	}

	[System.Serializable]
	public class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public float speed = 1f, normalizedTime, time, weight = 1f;
		public bool enabled;
		public int layer;
		public WrapMode wrapMode;
		public float length { get { return clip == null ? 0f : clip.length; } }
	}

	public class AnimationClip : Object
	{
		internal List<AnimationEvent> events = new List<AnimationEvent>();
		public float length;
		public WrapMode wrapMode;
		public void AddEvent(AnimationEvent e) { events.Add(e); }
	}

	public class AnimationEvent
	{
		public string functionName, stringParameter;
		public float time;
	}

	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public void Play(bool withChildren = true) { isPlaying = true; }
		public void Stop(bool withChildren = true) { isPlaying = false; }
		public bool IsAlive() { return isPlaying; }
	}
}
