// Stand-in for NGUI's UISprite: keeps its atlas and sprite name.
public class UISprite : UIWidget
{
	public UIAtlas atlas;
	public string spriteName;
}
