using UnityEngine;

// Lerps the local scale over time.
public class LerpScaleAnimation : LerpAnimation
{
	protected override void Apply(float t)
	{
		transform.localScale = Vector3.Lerp(startPoint, endPoint, t);
	}
}
