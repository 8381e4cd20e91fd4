// Stand-in for NGUI's UISlicedSprite: a sprite drawn in nine slices.
public class UISlicedSprite : UISprite
{
}
