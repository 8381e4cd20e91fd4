// Stand-in for NGUI's UITexture: a widget drawing a whole texture, keeping texture, shader and UV rectangle.
using UnityEngine;

public class UITexture : UIWidget
{
	public Texture mainTexture;
	public Shader shader;
	public Rect uvRect = new Rect(0f, 0f, 1f, 1f);

	// Sizes the widget to the texture's pixels.
	public override void MakePixelPerfect()
	{
		if (mainTexture != null)
			transform.localScale = new Vector3(mainTexture.width * uvRect.width, mainTexture.height * uvRect.height, 1f);
		base.MakePixelPerfect();
	}
}
