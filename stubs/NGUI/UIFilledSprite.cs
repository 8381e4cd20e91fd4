// Stand-in for NGUI's UIFilledSprite: a sprite keeping how much of it is filled.
public class UIFilledSprite : UISprite
{
	public float fillAmount;
}
