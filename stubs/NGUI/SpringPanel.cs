// Stand-in for NGUI's SpringPanel: springs a panel's position to a target in unscaled time while its clipping window stays in place.
using UnityEngine;

public class SpringPanel : MonoBehaviour
{
	public Vector3 target;
	public float strength = 10f;

	void Update()
	{
		Transform t = transform;
		Vector3 before = t.localPosition;
		Vector3 after = Vector3.Lerp(before, target, 1f - Mathf.Exp(-strength * Time.Step));
		if ((after - target).magnitude < 0.001f)
		{
			after = target;
			enabled = false;
		}
		t.localPosition = after;
		UIPanel p = GetComponent<UIPanel>();
		if (p != null)
		{
			Vector4 c = p.clipRange;
			c.x -= after.x - before.x;
			c.y -= after.y - before.y;
			p.clipRange = c;
		}
		UIDraggablePanel d = GetComponent<UIDraggablePanel>();
		if (d != null) d.UpdateScrollbars();
	}

	public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
	{
		SpringPanel sp = go.GetComponent<SpringPanel>();
		if (sp == null) sp = go.AddComponent<SpringPanel>();
		sp.target = pos;
		sp.strength = strength;
		sp.enabled = true;
		return sp;
	}
}
