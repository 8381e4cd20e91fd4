// Stand-in for EZ GUI's AnimatePosition and AnimateScale: animate an object's local position or scale.
using UnityEngine;

public class AnimatePosition : EZAnimation
{
	protected override Vector3 Value { set { subject.transform.localPosition = value; } }

	public static AnimatePosition Do(GameObject sub, ANIM_MODE mode, Vector3 begin, Vector3 dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del)
	{
		AnimatePosition a = new AnimatePosition();
		a.Begin(sub, mode, begin, dest, interp, dur, delay, startDel, del);
		return a;
	}

	public static AnimatePosition Do(GameObject sub, ANIM_MODE mode, Vector3 dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del)
	{
		return Do(sub, mode, sub.transform.localPosition, dest, interp, dur, delay, startDel, del);
	}
}

public class AnimateScale : EZAnimation
{
	protected override Vector3 Value { set { subject.transform.localScale = value; } }

	public static AnimateScale Do(GameObject sub, ANIM_MODE mode, Vector3 dest, Interpolator interp, float dur, float delay, CompletionDelegate startDel, CompletionDelegate del)
	{
		AnimateScale a = new AnimateScale();
		a.Begin(sub, mode, sub.transform.localScale, dest, interp, dur, delay, startDel, del);
		return a;
	}
}
