/*
 * Drives a UIGrid list centred by UICenterOnChild. AddItem registers items and forwards their
 * clicks through onItemSelected. The scroll methods move itemIndex to the neighbouring row or
 * column and recentre on it. The drag panel's scale, read in Awake, decides whether x or y is the
 * scroll axis. delta is the end bound the scroll loops stop at and the index Reset returns to.
 */
using System.Collections.Generic;
using UnityEngine;

public class TableHelperUI : MonoBehaviour
{
	public delegate void itemEventHandler(GameObject go);
    public event itemEventHandler       onItemSelected;

	private int                         itemIndex;
	private UICenterOnChild             c;
	private UIGrid                      grid;
	private List<GameObject>            itemList = new List<GameObject>();
	/// <summary>
	/// SetDelta also moves itemIndex to this value.
	/// </summary>
	private int	                        delta = 1;
    private int                         numVisRowCols = 1;
    private int                         maxVisibleItems = 1;
	private Vector3                     dragDirection;


  	public void SetDelta(int d)
  	{
		delta = d;
		itemIndex = delta;
  	}

	public List<GameObject> GetItemList()
	{
		return itemList;
	} 

    public void SetMaxVisibleItems(int v)
    {
        numVisRowCols = v;
    }

	void Awake()
	{
		grid = EB.Util.FindComponent<UIGrid>(gameObject);
		c = EB.Util.FindComponent<UICenterOnChild>(gameObject);
		
		UIDraggablePanel panel = EB.Util.FindComponent<UIDraggablePanel>(gameObject);
		// A positive x scale makes scrolling horizontal; otherwise a positive y scale makes it
		// vertical.
		dragDirection = panel.scale;

		if (c == null)
		{
			EB.Debug.Log("Missing UICenterOnChild component.", this);
		}
	}

	public void CenterOnCurrentItem()
	{
		c.Recenter(null);
	}

	/// <summary>
	/// An out-of-range index or a destroyed item is ignored, with no recentring.
	/// </summary>
	public void CenterOnIndex()
	{
		if (itemIndex < 0 || itemIndex >= itemList.Count)
		{
			return;
		}
		if (c != null)
		{
			if (itemList[itemIndex] != null)
			{
				c.Recenter(itemList[itemIndex]);
			}
		}
		else
		{
			EB.Debug.Log("C is null!");
		}
	}

	public void Refresh()
	{
		grid.Reposition();
	}

	public void Reset()
	{
		Refresh();
		itemIndex = delta;
		CenterOnIndex();
	}

	/// <summary>
	/// Steps back across items sharing the centred item's x (or y) position, which skips the rest
	/// of its column or row. Example: items 4 and 5 share x and item 5 is centred. n goes 5 → 4 → 3
	/// and stops at 3, whose x differs, so the previous column is centred.
	/// </summary>
	public void OnScrollLeft()
	{
		itemIndex = GetCurrentIndex();
		int n = itemIndex;

		if(dragDirection.x > 0)
		{
			while(n > delta && Mathf.Approximately(itemList[n].transform.localPosition.x, itemList[itemIndex].transform.localPosition.x))
				n--;
		}
		else if(dragDirection.y > 0)
		{
			while(n > delta && Mathf.Approximately(itemList[n].transform.localPosition.y, itemList[itemIndex].transform.localPosition.y))
				n--;
		}

		if(n > 0)
		{
			itemIndex = n;
			CenterOnIndex();
		}
	}

	/// <summary>
	/// Returns 0 when nothing in the list is centred or c is missing.
	/// </summary>
	public int GetCurrentIndex()
	{
		for (int i = 0; i < itemList.Count; i++)
		{
			if (c != null && c.centeredObject == itemList[i])
			{
				return i;
			}
		}
		
		return 0;
	}

	public void CenterOnItem(GameObject item)
	{
		if (item != null)
		{
			for (int i = 0; i < itemList.Count; i++)
			{
				if (itemList[i] == item)
				{
					itemIndex = i;
					CenterOnIndex();
					break;
				}
			}
		}
	}

	public GameObject GetItem(int index)
	{
		if (index < 0 || index >= itemList.Count)
		{
			return null;
		}

		return itemList[index];
	}


	

	/// <summary>
	/// Mirror of OnScrollLeft, stepping forward with an upper bound of Count - delta - 1.
	/// </summary>
	public void OnScrollRight()
	{
		itemIndex = GetCurrentIndex();
		
		int n = itemIndex;
		
		if(dragDirection.x > 0)
		{
			while(n < itemList.Count - delta - 1 && Mathf.Approximately(itemList[n].transform.localPosition.x, itemList[itemIndex].transform.localPosition.x))
			n++;
		}
		else if(dragDirection.y > 0)
		{
			while(n < itemList.Count - delta - 1 && Mathf.Approximately(itemList[n].transform.localPosition.y, itemList[itemIndex].transform.localPosition.y))
			n++;
		}

		if(n < itemList.Count)
		{
			itemIndex = n;
			CenterOnIndex();
		}
	}

	/// <summary>
	/// Each item is detached before Destroy, which is deferred to the end of the frame, so the
	/// Refresh below no longer repositions it. The bool cast skips entries Unity has already
	/// destroyed.
	/// </summary>
	public void Clear()
	{
		for (int i = 0; i < itemList.Count; i++)
		{
			if ((bool)itemList[i])
			{
				itemList[i].transform.parent = null;
				Object.Destroy(itemList[i]);
			}
		}
		itemList.Clear();
		Refresh();
	}

	public void OnItemClicked(GameObject obj)
	{
		if(this.onItemSelected != null) this.onItemSelected(obj);
	}

    /// <summary>
    /// No duplicate check is made, so adding the same object twice registers its click handler
    /// twice.
    /// </summary>
    public void AddItem(GameObject obj)
	{
        itemList.Add(obj);
        UIEventListener.Get(obj).onClick += OnItemClicked;
	}
}
