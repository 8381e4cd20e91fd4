// Stand-in for NGUI's UICamera: the event camera; keeps the current camera, touch, selected and fall-through objects.
using UnityEngine;

public class UICamera : MonoBehaviour
{
	public class MouseOrTouch
	{
		public Vector2 pos;
		public Vector2 totalDelta;
	}

	public static Camera currentCamera;
	public static MouseOrTouch currentTouch;
	public static int currentTouchID = -1;
	public static GameObject fallThrough;
	public static GameObject selectedObject;

	public bool allowMultiTouch = true;

	void Awake()
	{
		if (currentCamera == null) currentCamera = GetComponent<Camera>();
	}

	// Casts a ray from the screen point through each event camera and reports the first collider hit.
	public static bool Raycast(Vector3 inPos, out RaycastHit hit)
	{
		foreach (UICamera uc in Object.FindObjectsOfType(typeof(UICamera)))
		{
			Camera cam = uc.GetComponent<Camera>();
			if (Physics.Raycast(cam.ScreenPointToRay(inPos), out hit, cam.farClipPlane - cam.nearClipPlane, cam.cullingMask)) return true;
		}
		hit = new RaycastHit();
		return false;
	}

	public static void Notify(GameObject go, string funcName, object obj)
	{
		if (go != null) go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
	}
}
