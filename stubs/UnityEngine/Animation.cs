// Stand-in for UnityEngine.Animation (+ AnimationState, AnimationClip, AnimationEvent, ParticleSystem): clips are art, so none
// plays; a state asked for by name is a blank one of no length. A particle system keeps whether it plays.
using System.Collections;

namespace UnityEngine
{
	public class Animation : Behaviour, IEnumerable
	{
		public AnimationState this[string name] { get { return new AnimationState { name = name, clip = new AnimationClip() }; } }
		public IEnumerator GetEnumerator() { yield break; }
		public AnimationClip GetClip(string name) { return null; }
		public bool Play() { return false; }
		public bool Play(string name, PlayMode mode = PlayMode.StopSameLayer) { return false; }
		public void Stop() { }
		public bool isPlaying { get { return false; } }
		public bool IsPlaying(string name) { return false; }
	}

	public class AnimationState
	{
		public string name;
		public AnimationClip clip;
		public float speed, normalizedTime;
		public bool enabled;
		public WrapMode wrapMode;
		public float length { get { return clip.length; } }
	}

	public class AnimationClip : Object
	{
		public float length;
		public void AddEvent(AnimationEvent e) { }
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
