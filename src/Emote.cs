/*
 * Shows an emote sprite that follows a player's "Facial expression" node on screen and removes
 * itself after a set time. Each frame it maps the node's world position through the main camera's
 * viewport into the UI camera, adds an offset, and mirrors the offset and the "base" node's scale
 * when the player faces left. When it is destroyed, it tells EmoteManager.
 */
using UnityEngine;

public class Emote : MonoBehaviour
{
	/// <summary>
	/// Time in seconds before the emote destroys itself; zero or less keeps it until something else
	/// destroys it.
	/// </summary>
	public float 	lifetime;
	public Vector2	offset;

	float			startTime;
	Camera			uiCamera;
	GameObject		playerObj;
	
    public UIAtlas Emote_Atlas;
	public string  Emote_SpriteName;

	void Start()
	{
		startTime = Time.time;
	}
	
	public void Init(GameObject playerObject, string spriteName)
	{
		playerObj = playerObject;

		GameObject spriteObj = EB.Util.GetObjectExactMatch(gameObject, "Sprite");
		UISprite emote_sprite = spriteObj.AddComponent<UISprite>();
		emote_sprite.atlas = Emote_Atlas;
		emote_sprite.spriteName = spriteName;
		emote_sprite.depth = 1;
		emote_sprite.MakePixelPerfect();
	}
	
	void Update()
	{
		if(uiCamera == null)
		{
			uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		}
	
		if(playerObj != null)
		{
			Player playerv2 = playerObj.GetComponent<Player>();
			Vector2 off = new Vector2(offset.x, offset.y);
			GameObject node = EB.Util.GetObjectExactMatch(gameObject, "base");	
			Vector3 scl = node.transform.localScale;
			if(playerv2.RightFacing)
			{
				scl.x = Mathf.Abs(scl.x);
			}
			else
			{
				// When the player faces left, the offset's x and the base node's x scale are both
				// flipped.
				off.x = -1.0f*offset.x;
				scl.x = -1.0f*Mathf.Abs(scl.x);
			}
							
			GameObject faceObj = EB.Util.GetObjectExactMatch(playerObj,"Facial expression");		
			Vector3 worldPos = faceObj.transform.position;
			Vector3 viewportPos = Camera.main.WorldToViewportPoint(worldPos);
			viewportPos.x += off.x;
			viewportPos.y += off.y;
			Vector3 mappedUiPos = uiCamera.ViewportToWorldPoint(viewportPos);
			transform.position = mappedUiPos;
						
			// Only the UI-camera x and y are kept; the local z is reset to 0.
			Vector3 pos = new Vector3(transform.localPosition.x, transform.localPosition.y, 0);
			transform.localPosition = pos;		
			node.transform.localScale = scl;
		}
			
		if (Time.time - startTime > lifetime && lifetime > 0)
		{
			Destroy(gameObject);
		}
	}
	
	void OnDestroy()
	{
		EmoteManager.Instance.OnEmoteDestroyed(gameObject);
	}
}
