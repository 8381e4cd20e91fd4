/*
 * Arrow button click handler that swipes the linked snapping panel left or right according to its
 * direction.
 */
using UnityEngine;

public class UIDragPanelArrow : MonoBehaviour
{
	public enum Direction
	{
		Left,
		Right,
		Up,
		Down
	}

	public UIDraggablePanelSnap panel;
	public Direction           direction;

	void OnClick()
	{
		if (panel != null)
		{
			switch (direction)
			{
				case Direction.Left:
					panel.SwipeLeft();
					break;
				case Direction.Right:
					panel.SwipeRight();
					break;
			}
		}
	}
}
