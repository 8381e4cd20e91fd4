using UnityEngine;

public class ScrollUV : MonoBehaviour {
	
	private UISprite spr;
	private Material _mat;
	public float offsetSpeed = 0.1f;
	
	// Use this for initialization
	void Awake()
	{
		spr = gameObject.GetComponent<UISprite>();
		_mat = spr.material;
	}
	
	void OnDestroy()
	{
		// Reset so the scrolled offset does not stay on the material after this object is gone.
		if(_mat)
			_mat.mainTextureOffset = Vector2.zero;
	}
	
	// Update is called once per frame
	void Update () {
		
		// Offset wraps into [0, 1). For example, 12 s at speed 0.1 gives 1.2 % 1 = 0.2.
		float offset = Time.time * offsetSpeed % 1;
		_mat.mainTextureOffset = new Vector2(0,offset);
	}
}
