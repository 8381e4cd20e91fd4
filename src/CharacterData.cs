using UnityEngine;

// Sits on a robot part's prefab: the part's art and its picture in the menus.
public class CharacterData : MonoBehaviour
{
	public SmoothMoves.TextureAtlas PartAtlas;
	public SmoothMoves.TextureAtlas FaceAtlas;
	public string CAC_UI_SpriteName = string.Empty;
}
