// Stand-in for NGUI's UIScrollBar: keeps its value (0 to 1) and tells its draggable panel when the value changes.
using System;
using UnityEngine;

public class UIScrollBar : MonoBehaviour
{
	public UISprite background;
	internal Action<UIScrollBar> onChange;
	[SerializeField] float mValue;

	public float scrollValue
	{
		get { return mValue; }
		set
		{
			value = Mathf.Clamp01(value);
			if (mValue == value) return;
			mValue = value;
			if (onChange != null) onChange(this);
		}
	}

	// The bar draws nothing here, so there is nothing to bring up to date.
	public void ForceUpdate() { }
}
