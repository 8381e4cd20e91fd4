using UnityEngine;

// Lerps the local position over time, timed as LerpAlphaAnimation is.
public class LerpAnimation : LerpAlphaAnimation
{
	public new Vector3 startPoint;
	public new Vector3 endPoint;

	protected override void Apply(float t)
	{
		transform.localPosition = Vector3.Lerp(startPoint, endPoint, t);
	}
}
