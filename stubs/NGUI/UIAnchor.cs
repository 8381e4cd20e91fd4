// Stand-in for NGUI's UIAnchor: keeps its object at the screen centre plus an offset relative to the screen size.
using UnityEngine;

public class UIAnchor : MonoBehaviour
{
	public Camera uiCamera;
	public Vector2 relativeOffset;
	public bool disableWhenReady;

	void Update()
	{
		if (uiCamera == null) uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);
		if (uiCamera == null) return;
		Transform t = transform;
		Vector3 v = new Vector3(Screen.width * (0.5f + relativeOffset.x), Screen.height * (0.5f + relativeOffset.y), uiCamera.WorldToScreenPoint(t.position).z);
		t.position = uiCamera.ScreenToWorldPoint(v);
		if (disableWhenReady) enabled = false;
	}
}
