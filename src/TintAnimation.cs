using UnityEngine;

// Flashes the widget to a tint and fades it back to its own colour.
public class TintAnimation : LerpColorAnimation
{
	public Color tint = Color.green;

	private bool _hasColor;

	public void Animate()
	{
		if (!_hasColor)
		{
			endPoint = EB.Util.FindComponent<UIWidget>(gameObject).color;
			_hasColor = true;
		}
		startPoint = tint;
		BeginAnimation();
	}
}
