// Stand-in for EZ GUI's EZAnimation: moves a Vector3 value of an object over unscaled time with an easing
// function, after an optional delay, then calls back.
using System;
using UnityEngine;

public abstract class EZAnimation
{
	public enum ANIM_MODE { By, To }
	public delegate float Interpolator(float time, float start, float delta, float duration);
	public delegate void CompletionDelegate(EZAnimation anim);

	public static float linear(float t, float b, float c, float d) { return c * t / d + b; }
	public static float sinusInOut(float t, float b, float c, float d) { return -c / 2f * ((float)Math.Cos(Math.PI * t / d) - 1f) + b; }
	public static float sinusOut(float t, float b, float c, float d) { return c * (float)Math.Sin(t / d * (Math.PI / 2)) + b; }

	protected GameObject subject;
	Vector3 _start, _delta;
	Interpolator _interp;
	float _duration, _delay, _time;
	CompletionDelegate _onStart, _onDone;

	protected abstract Vector3 Value { set; }

	// By: dest is an offset from begin; To: dest is where it ends.
	protected void Begin(GameObject sub, ANIM_MODE mode, Vector3 begin, Vector3 dest, Interpolator interp, float duration, float delay, CompletionDelegate startDel, CompletionDelegate del)
	{
		subject = sub;
		_start = begin;
		_delta = mode == ANIM_MODE.By ? dest : dest - begin;
		_interp = interp;
		_duration = duration;
		_delay = delay;
		_onStart = startDel;
		_onDone = del;
		sub.AddComponent<EZAnimator>().anim = this;
	}

	// Advances by dt; true once finished.
	internal bool Step(float dt)
	{
		if (_delay > 0f)
		{
			_delay -= dt;
			if (_delay > 0f) return false;
		}
		if (_time == 0f && _onStart != null) _onStart(this);
		_time += dt;
		if (_time >= _duration)
		{
			Value = _start + _delta;
			if (_onDone != null) _onDone(this);
			return true;
		}
		Value = new Vector3(_interp(_time, _start.x, _delta.x, _duration), _interp(_time, _start.y, _delta.y, _duration), _interp(_time, _start.z, _delta.z, _duration));
		return false;
	}
}

// Drives one EZAnimation on its object each frame and goes away when it ends.
public class EZAnimator : MonoBehaviour
{
	internal EZAnimation anim;

	void Update()
	{
		if (anim.Step(Time.Step)) Destroy(this);
	}
}
