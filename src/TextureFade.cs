/*
 * Fades a UITexture from transparent to opaque over half a second once SetTexture starts it;
 * HideTexture makes it transparent and stops the fade.
 */
using UnityEngine;

public class TextureFade : MonoBehaviour 
{
	public UITexture tex;
	private bool fade = false;
	private float alpha = 0.0f;
	private float speedMult = 2.0f;

	public void HideTexture()
	{
		if(tex != null)
		{
			tex.alpha = 0;
			fade = false;
		}
	}

	public void SetTexture(UITexture t)
	{
		tex = t;
		if(tex != null)
		{
			tex.alpha = 0;
			alpha = 0.0f;
			fade = true;
		}
	}

	void Update () 
	{
		if(fade)
		{
			alpha += Time.deltaTime * speedMult;
			// Clamping to exactly 1 lets the equality check below end the fade.
			if(alpha >= 1.0f)
				alpha = 1.0f;

			tex.alpha = alpha;
			if(tex.alpha == 1)
				fade = false;
		}
	}
}
