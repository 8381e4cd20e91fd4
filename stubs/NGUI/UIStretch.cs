// Stand-in for NGUI's UIStretch: keeps the camera it would stretch to (no stretch style is used).
using UnityEngine;

public class UIStretch : MonoBehaviour
{
	public Camera uiCamera;
}
