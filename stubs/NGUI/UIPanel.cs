// Stand-in for NGUI's UIPanel: keeps its clipping rectangle (centre x, y, size z, w) and static flag.
using UnityEngine;

public class UIPanel : MonoBehaviour
{
	public Vector4 clipRange;
	public bool widgetsAreStatic;
	public Transform cachedTransform { get { return transform; } }
}
