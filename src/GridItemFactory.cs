/*
 * Abstract builder for a grid of items; subclasses supply the item count, item creation, a default
 * index and a post-build hook. Init creates items starting at the default index and wraps around.
 * For example, 5 items with a default index of 3 are built in the order 3, 4, 0, 1, 2. Each item
 * is loaded and recorded in createdItems. Reset destroys every item and runs Init again.
 */
using UnityEngine;
using System.Collections.Generic;


/// <summary>
/// Base factory class for making a grid of items based on screen width/height.
/// </summary>
public abstract class GridItemFactory : MonoBehaviour
{
	public int 					gridItemsHorizontal = 1;
	public int 					gridItemsVertical = 1;
	
	public GameObject 			itemPrefab;
	public GameObject			targetGrid;

	protected List<GameObject> createdItems = new List<GameObject>();
	private UIPanel panel;

	public virtual void Reset()
	{
		foreach (GameObject item in createdItems)
		{
			// Detaching first takes the item out of the grid at once, because Destroy only takes
			// effect at the end of the frame.
			item.transform.parent = null;
			Destroy(item);
		}
		
		createdItems = null;
		this.Init();
	}

	protected virtual void Start()
	{
		this.Init();
	}

	public abstract int GetNumItems();
    public abstract GameObject CreateItem(int index);
	public abstract int GetDefaultIndex();
	public abstract void OnInit();

    protected virtual void Init()
    {
        createdItems = new List<GameObject>();
		panel = GetComponent<UIPanel>();
        int numItems = this.GetNumItems();

		// With zero items, OnInit is never called.
		if (numItems == 0) 
		{
			return;
		}

		int defaultIndex = this.GetDefaultIndex();
		
		for (int i = defaultIndex; i < numItems; ++i)
		{
			AddItemWithIndex(i);
		}

		for (int i = 0; i < defaultIndex; ++i)
		{
			AddItemWithIndex(i);
		}

		this.OnInit();
    }
	
	/// <summary>
	/// Removes an item's own UIPanel, if it has one.
	/// </summary>
	protected void Cleanup(GameObject item)
	{
		UIPanel panel = item.GetComponent<UIPanel>();
		if (panel != null)
		{
			Destroy(panel);
		}
	}

    private void AddItemWithIndex(int i)
    {
        GameObject item = CreateItem(i);

        // Position and scale are reset after CreateItem, overriding whatever the subclass set.
        item.transform.localPosition = Vector3.zero;
        item.transform.localScale = Vector3.one;

        if (item == null)
            EB.Debug.Log("ERROR ITEM");

        // Every created item is expected to carry a GridItem so it can be loaded here.
        GridItem gridItem = item.GetComponent<GridItem>();

        if (gridItem == null)
            EB.Debug.Log("ERROR G");
		gridItem.Load();
        createdItems.Add(item);
	}
}
