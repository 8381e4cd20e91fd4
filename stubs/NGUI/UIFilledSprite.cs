// Stand-in for NGUI's UIFilledSprite: a sprite keeping how much of it is filled (0 to 1).
using UnityEngine;

public class UIFilledSprite : UISprite
{
	float mFill = 1f;
	public float fillAmount { get { return mFill; } set { mFill = Mathf.Clamp01(value); } }
}
