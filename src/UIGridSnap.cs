using UnityEngine;

// A grid that wraps round as a snapping panel swipes it: the cell that leaves one end moves to the other.
public class UIGridSnap : UIGrid
{
	public void RepositionUpdate(bool right)
	{
		Transform first = null;
		Transform last = null;
		foreach (Transform t in transform)
		{
			if (first == null || t.localPosition.x < first.localPosition.x)
			{
				first = t;
			}
			if (last == null || t.localPosition.x > last.localPosition.x)
			{
				last = t;
			}
		}
		if (first == last)
		{
			return;
		}
		if (right)
		{
			last.localPosition = first.localPosition - new Vector3(cellWidth, 0f, 0f);
		}
		else
		{
			first.localPosition = last.localPosition + new Vector3(cellWidth, 0f, 0f);
		}
	}
}
