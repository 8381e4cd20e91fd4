using UnityEngine;

// Lerps the colour of the widget over time, timed as LerpAlphaAnimation is.
public class LerpColorAnimation : LerpAlphaAnimation
{
	public new Color startPoint;
	public new Color endPoint;

	private UIWidget _widget;

	protected override void Apply(float t)
	{
		if (_widget == null)
		{
			_widget = EB.Util.FindComponent<UIWidget>(gameObject);
		}
		_widget.color = Color.Lerp(startPoint, endPoint, t);
	}
}
