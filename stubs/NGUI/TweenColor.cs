// Stand-in for NGUI's TweenColor: tweens the colour of the widget on its object (or below it).
using UnityEngine;

public class TweenColor : UITweener
{
	public Color from = Color.white;
	public Color to = Color.white;

	protected override void Sample(float f)
	{
		UIWidget w = GetComponentInChildren<UIWidget>();
		if (w != null) w.color = Color.Lerp(from, to, f);
	}

	public static TweenColor Begin(GameObject go, float duration, Color color)
	{
		TweenColor t = Begin<TweenColor>(go, duration);
		UIWidget w = go.GetComponentInChildren<UIWidget>();
		t.from = w != null ? w.color : Color.white;
		t.to = color;
		return t;
	}
}
