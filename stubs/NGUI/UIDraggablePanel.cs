// Stand-in for NGUI's UIDraggablePanel: moves its panel's contents behind the clipping window (drag, spring back within bounds, drag amount, scroll bar).
using UnityEngine;

public class UIDraggablePanel : MonoBehaviour
{
	public Vector3 scale = new Vector3(1f, 0f, 0f);
	public Vector3 currentMomentum;
	public UIScrollBar horizontalScrollBar;
	bool mIgnore;

	public UIPanel panel { get { return GetComponent<UIPanel>(); } }

	protected virtual void Awake() { }

	void Start()
	{
		if (horizontalScrollBar != null) horizontalScrollBar.onChange += OnBar;
	}

	void OnBar(UIScrollBar bar)
	{
		if (!mIgnore) SetDragAmount(bar.scrollValue, 0f, false);
	}

	// The widgets below, in the panel's space.
	public Bounds bounds
	{
		get
		{
			Transform root = transform;
			bool any = false;
			Vector3 min = Vector3.zero, max = Vector3.zero;
			foreach (UIWidget w in GetComponentsInChildren<UIWidget>())
			{
				int p = (int)w.pivot;
				Vector3 a = root.InverseTransformPoint(w.transform.TransformPoint(new Vector3(-(p % 3) * 0.5f, (p / 3) * 0.5f - 1f, 0f)));
				Vector3 b = root.InverseTransformPoint(w.transform.TransformPoint(new Vector3(1f - (p % 3) * 0.5f, (p / 3) * 0.5f, 0f)));
				if (!any) min = max = a;
				any = true;
				min = Vector3.Min(min, Vector3.Min(a, b));
				max = Vector3.Max(max, Vector3.Max(a, b));
			}
			return new Bounds((min + max) * 0.5f, max - min);
		}
	}

	public virtual void Press(bool pressed)
	{
		if (pressed)
		{
			StopSpring();
			return;
		}
		Bounds b = bounds;
		Vector4 c = panel.clipRange;
		Vector3 off = Vector3.zero;
		if (scale.x != 0f) off.x = Fit(c.x, c.z * 0.5f, b.min.x, b.max.x);
		if (scale.y != 0f) off.y = -Fit(-c.y, c.w * 0.5f, -b.max.y, -b.min.y);
		if (off.sqrMagnitude > 0f) SpringPanel.Begin(gameObject, transform.localPosition - off, 13f);
	}

	// How far a window centred at c (half size h) must move to lie within [min, max]; content smaller than the window aligns to min.
	static float Fit(float c, float h, float min, float max)
	{
		if (c - h < min || max - min < h * 2f) return min + h - c;
		if (c + h > max) return max - h - c;
		return 0f;
	}

	public void Drag(Vector2 delta)
	{
		StopSpring();
		Move(Vector3.Scale(new Vector3(delta.x, delta.y, 0f), scale));
		UpdateScrollbars();
	}

	// 0 shows the left (top) end of the contents, 1 the right (bottom) end.
	public void SetDragAmount(float x, float y, bool updateScrollbars)
	{
		StopSpring();
		Bounds b = bounds;
		Vector4 c = panel.clipRange;
		float hx = c.z * 0.5f, hy = c.w * 0.5f;
		Vector3 off = Vector3.zero;
		if (scale.x != 0f) off.x = Mathf.Lerp(b.min.x + hx, b.max.x - hx, x) - c.x;
		if (scale.y != 0f) off.y = Mathf.Lerp(b.max.y - hy, b.min.y + hy, y) - c.y;
		Move(-off);
		if (updateScrollbars) UpdateScrollbars();
	}

	// Moves the contents; the clipping window stays where it is on screen.
	void Move(Vector3 off)
	{
		transform.localPosition += off;
		UIPanel p = panel;
		Vector4 c = p.clipRange;
		c.x -= off.x;
		c.y -= off.y;
		p.clipRange = c;
	}

	void StopSpring()
	{
		SpringPanel sp = GetComponent<SpringPanel>();
		if (sp != null) sp.enabled = false;
	}

	internal void UpdateScrollbars()
	{
		if (horizontalScrollBar == null) return;
		Bounds b = bounds;
		Vector4 c = panel.clipRange;
		float span = b.size.x - c.z;
		mIgnore = true;
		horizontalScrollBar.scrollValue = span > 0f ? (c.x - c.z * 0.5f - b.min.x) / span : 0f;
		mIgnore = false;
	}
}
