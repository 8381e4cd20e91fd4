// Stand-in for NGUI's UIDragPanelContents: passes presses and drags on its object to the draggable panel above it.
using UnityEngine;

public class UIDragPanelContents : MonoBehaviour
{
	void OnPress(bool pressed)
	{
		UIDraggablePanel d = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
		if (d != null) d.Press(pressed);
	}

	void OnDrag(Vector2 delta)
	{
		UIDraggablePanel d = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
		if (d != null) d.Drag(delta);
	}
}
