// Stand-in for NGUI's NGUITools: hierarchy helpers (add child, activate, find upwards, camera for a layer) and colour codes.
using UnityEngine;

public static class NGUITools
{
	// Instantiates the prefab under the parent, reset to the parent's origin and layer.
	public static GameObject AddChild(GameObject parent, GameObject prefab)
	{
		GameObject go = (GameObject)Object.Instantiate(prefab);
		Transform t = go.transform;
		t.parent = parent.transform;
		t.localPosition = Vector3.zero;
		t.localRotation = Quaternion.identity;
		t.localScale = Vector3.one;
		go.layer = parent.layer;
		return go;
	}

	public static void SetActive(GameObject go, bool state)
	{
		go.SetActive(state);
	}

	public static T FindInParents<T>(GameObject go) where T : Component
	{
		for (Transform t = go.transform; t != null; t = t.parent)
		{
			T c = t.GetComponent<T>();
			if (c != null) return c;
		}
		return null;
	}

	// The first camera that draws the layer.
	public static Camera FindCameraForLayer(int layer)
	{
		foreach (Camera c in Camera.allCameras)
			if ((c.cullingMask & (1 << layer)) != 0) return c;
		return null;
	}

	// "RRGGBB", as used in label colour codes like [RRGGBB].
	public static string EncodeColor(Color c)
	{
		return Mathf.RoundToInt(c.r * 255f).ToString("X2") + Mathf.RoundToInt(c.g * 255f).ToString("X2") + Mathf.RoundToInt(c.b * 255f).ToString("X2");
	}
}
