// Stand-in for UnityEngine.Animation (+ AnimationState, AnimationClip, AnimationEvent, ParticleSystem): a clip is art and
// stays blank, but it carries its events (from the prefab's view, or added by code): a played clip sends each one to its
// object once the clip's time has passed it, and ends past its length and its last event. A MonoBehaviour here so that
// the engine steps it. A state asked for by a name that no clip has is a blank one of no length. A particle system keeps
// whether it plays.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	public class Animation : MonoBehaviour, IEnumerable
	{
		public AnimationClip[] clips = new AnimationClip[0];
		List<AnimationState> states;
		AnimationState playing;
		List<AnimationEvent> pending;

		List<AnimationState> States
		{
			get
			{
				if (states == null)
				{
					states = new List<AnimationState>();
					foreach (AnimationClip c in clips) states.Add(new AnimationState { name = c.name, clip = c, speed = 1f });
				}
				return states;
			}
		}

		public AnimationState this[string name] { get { return States.Find(s => s.name == name) ?? new AnimationState { name = name, clip = new AnimationClip() }; } }
		public IEnumerator GetEnumerator() { return States.GetEnumerator(); }
		public AnimationClip GetClip(string name) { AnimationState s = States.Find(x => x.name == name); return s == null ? null : s.clip; }
		public bool Play() { return clips.Length > 0 && Play(clips[0].name); }

		public bool Play(string name, PlayMode mode = PlayMode.StopSameLayer)
		{
			playing = States.Find(s => s.name == name);
			if (playing == null) return false;
			playing.time = 0f;
			pending = new List<AnimationEvent>(playing.clip.events);
			return true;
		}

		public void Stop() { playing = null; }
		public bool isPlaying { get { return playing != null; } }
		public bool IsPlaying(string name) { return playing != null && playing.name == name; }

		void Update()
		{
			AnimationState s = playing;
			if (s == null) return;
			s.time += Time.deltaTime * s.speed;
			foreach (AnimationEvent e in pending.ToArray())
				if (e.time <= s.time && pending.Remove(e)) gameObject.SendMessage(e.functionName, e.stringParameter);
			if (s == playing && s.time >= s.length && pending.Count == 0) playing = null;
		}
	}

	public class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public float speed, normalizedTime, time;
		public bool enabled;
		public WrapMode wrapMode;
		public float length { get { return clip.length; } }
	}

	public class AnimationClip : Object
	{
		public float length;
		public List<AnimationEvent> events = new List<AnimationEvent>();
		public void AddEvent(AnimationEvent e) { events.Add(e); }
	}

	public class AnimationEvent
	{
		public string functionName, stringParameter;
		public float time;
	}

	public enum WrapMode { Loop = 2 }

	public class ParticleSystem : Component
	{
		public bool isPlaying { get; private set; }
		public void Play(bool withChildren = true) { isPlaying = true; }
		public void Stop() { isPlaying = false; }
		public bool IsAlive() { return isPlaying; }
	}
}
