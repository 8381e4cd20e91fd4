// Stand-in for NGUI's UITweener: moves a value from 0 to 1 over its duration in unscaled time, then calls onFinished.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
	public enum Style { Once, Loop, PingPong }
	public delegate void OnFinished(UITweener tween);

	public Style style = Style.Once;
	public float delay;
	public float duration = 1f;
	public OnFinished onFinished;
	float mTime;

	void Update()
	{
		mTime += Time.Step;
		if (mTime < delay) return;
		float f = duration > 0f ? (mTime - delay) / duration : 1f;
		if (style == Style.Once && f >= 1f)
		{
			Sample(1f);
			enabled = false;
			if (onFinished != null) onFinished(this);
			return;
		}
		Sample(style == Style.Loop ? Mathf.Repeat(f, 1f) : style == Style.PingPong ? Mathf.PingPong(f, 1f) : f);
	}

	// Starts over from the beginning.
	public void Reset()
	{
		mTime = 0f;
	}

	protected abstract void Sample(float factor);

	protected static T Begin<T>(GameObject go, float duration) where T : UITweener
	{
		T t = go.GetComponent<T>();
		if (t == null) t = go.AddComponent<T>();
		t.duration = duration;
		t.Reset();
		t.enabled = true;
		return t;
	}
}
