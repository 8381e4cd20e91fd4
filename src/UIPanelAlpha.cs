using UnityEngine;

// Fades every widget under it by one alpha, and turns its colliders off while fully faded.
// mLevel: 0 leaves the widgets alone, 1 applies alpha changes, 2 first gathers the widgets again.
public class UIPanelAlpha : MonoBehaviour
{
	public float alpha = 1f;
	public int mLevel = 2;

	private UIWidget[] _widgets;
	private float[] _alphas;
	private Collider[] _colliders;
	private float _applied = -1f;

	void LateUpdate()
	{
		if (mLevel == 2 || _widgets == null)
		{
			_widgets = GetComponentsInChildren<UIWidget>();
			_alphas = new float[_widgets.Length];
			for (int i = 0; i < _widgets.Length; i++)
			{
				_alphas[i] = _widgets[i].alpha;
			}
			_colliders = GetComponentsInChildren<Collider>();
			_applied = -1f;
			if (mLevel == 2)
			{
				mLevel = 1;
			}
		}
		if (mLevel > 0 && alpha != _applied)
		{
			_applied = alpha;
			for (int i = 0; i < _widgets.Length; i++)
			{
				_widgets[i].alpha = _alphas[i] * alpha;
			}
			foreach (Collider c in _colliders)
			{
				c.enabled = alpha > 0.001f;
			}
		}
	}
}
