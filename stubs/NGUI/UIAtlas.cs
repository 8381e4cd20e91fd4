// Stand-in for NGUI's UIAtlas: the sprite sheet a UISprite names; it holds no sprites here.
using UnityEngine;

public class UIAtlas : MonoBehaviour
{
}
