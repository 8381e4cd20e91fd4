/*
 * Shows one emote in a picker. The setters restyle the child "base" and "expression" sprites. A
 * tap that was not a drag sends OnEmoteSelected with the emote name to ancestors such as
 * EmotesPanel.
 */
using UnityEngine;

public class EmoteUiItem : MonoBehaviour 
{
	public Color emptyColor;
	
	protected bool isDrag = false;
	
	protected bool _isEmpty = false;
	public bool isEmpty
	{
		get { return _isEmpty; }
		set
		{
			_isEmpty = value;
			baseSprite.color = (_isEmpty ? emptyColor : Color.white);
			emoteSprite.enabled = !(_isEmpty);
		}
	}
	
	protected string _emoteName;
	public string emoteName
	{
		get { return _emoteName; }
		set
		{
			_emoteName = value;
			emoteSprite.spriteName = value;
			// The 0.75 scale is applied after the pixel-perfect reset, so the emote shows at three
			// quarters of native size.
			emoteSprite.MakePixelPerfect();
			
			float kScale = 0.75f;
			emoteSprite.transform.localScale *= kScale;
		}
	}
	
	protected UISprite _baseSprite = null;
	protected UISprite baseSprite
	{
		get { return EB.UIUtils.GetOrAssign(ref _baseSprite, gameObject, "base"); }
	}
	
	protected UISprite _emoteSprite = null;
	protected UISprite emoteSprite
	{
		get { return EB.UIUtils.GetOrAssign(ref _emoteSprite, gameObject, "expression"); }
	}
	
	protected void OnDrag(Vector2 delta) { isDrag = true; }
	protected void OnPress (bool down)
	{
		// Fires only on release; isDrag is cleared afterwards, so a drag blocks just one
		// selection.
		if (!down && !isDrag && !isEmpty)
		{
			SendMessageUpwards("OnEmoteSelected", emoteName);
		}
		isDrag = false;
	}
}
