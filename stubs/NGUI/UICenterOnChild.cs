// Stand-in for NGUI's UICenterOnChild: springs the draggable panel above so that a child sits at the centre of the window.
using UnityEngine;

public class UICenterOnChild : MonoBehaviour
{
	GameObject mCentered;
	public GameObject centeredObject { get { return mCentered; } }

	// Centres the target, or when it is null the active child nearest the centre.
	public void Recenter(GameObject target)
	{
		// With no draggable panel above, this throws; NGUI warns and disables itself instead.
		UIDraggablePanel d = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
		Transform pt = d.panel.cachedTransform;
		Vector4 c = d.panel.clipRange;
		Vector3 centre = new Vector3(c.x, c.y, 0f);
		Transform pick = target != null ? target.transform : null;
		float best = float.MaxValue;
		if (pick == null)
			foreach (Transform t in transform)
			{
				float dist = (pt.InverseTransformPoint(t.position) - centre).sqrMagnitude;
				if (t.gameObject.activeSelf && dist < best)
				{
					best = dist;
					pick = t;
				}
			}
		if (pick == null) return;
		mCentered = pick.gameObject;
		Vector3 off = Vector3.Scale(pt.InverseTransformPoint(pick.position) - centre, d.scale);
		SpringPanel.Begin(d.gameObject, pt.localPosition - off, 8f);
	}
}
