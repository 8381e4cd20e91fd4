// Stand-in for NGUI's UIWidget: a drawn element keeping its colour, alpha, depth, pivot and material.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
	/// <summary>
	/// Numbered as in NGUI's nine-value Pivot enum.
	/// </summary>
	public enum Pivot { Center = 4, Bottom = 7 }

	public Color color = Color.white;
	public int depth;
	public Pivot pivot = Pivot.Center;
	public Material material;

	public float alpha { get { return color.a; } set { color.a = value; } }

	// Nothing is drawn here, so there is no geometry to rebuild.
	public void MarkAsChanged() { }

	// Snaps position and size to whole pixels.
	public virtual void MakePixelPerfect()
	{
		Transform t = transform;
		Vector3 p = t.localPosition, s = t.localScale;
		t.localPosition = new Vector3(Mathf.Round(p.x), Mathf.Round(p.y), p.z);
		t.localScale = new Vector3(Mathf.Round(s.x), Mathf.Round(s.y), s.z);
	}
}
