/*
 * Forwards a click upward as OnItemSelected with this object, and records in isDrag whether a drag
 * has happened since the last press.
 */
using UnityEngine;

public class GridInteractive : MonoBehaviour
{
	protected bool isDrag;
	
	protected void OnDrag(Vector2 delta)
	{
		isDrag = true;
	}
	
	protected void OnPress(bool down)
	{
		isDrag = false;
	}   
	
	protected void OnClick()
	{
		SendMessageUpwards("OnItemSelected", this.gameObject);
	}
}
