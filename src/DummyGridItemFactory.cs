/*
 * Base class for grids whose cells are light DummyGridItem copies of one template, built in Start
 * with a placeholder texture the size of a grid cell. CreateItem clones the template and routes
 * its load and unload callbacks to the virtual LoadObject and UnloadObject. Each frame, Update
 * loads the cells in the columns near the grid's scroll position and unloads the rest.
 */
using UnityEngine;

public abstract class DummyGridItemFactory : GridItemFactory
{
	GameObject _dummy;
	
	protected override void Start()
	{
		// The template is never parented to the grid; CreateItem copies it for each cell.
		_dummy = new GameObject("dummy", typeof(DummyGridItem));
		
		GameObject tex = new GameObject("tex", typeof(UITexture));
		tex.transform.parent = _dummy.transform;
		
		var grid = targetGrid.GetComponent<UIGrid>();
		tex.transform.localScale = new Vector3(grid.cellWidth, grid.cellHeight, 1.0f);
		
		_dummy.SetActive(true);
		
		base.Start();
	}
	
	public override GameObject CreateItem(int index)
	{
	    GameObject goItem = NGUITools.AddChild(targetGrid, _dummy);
		var item = goItem.GetComponent<DummyGridItem>();
		item.index = index;
		item.LoadCb = LoadObject;
		item.UnloadCb = UnloadObject;
		item.name = index.ToString();
		
		return goItem;
	}
	
	protected virtual void LoadObject(GameObject parent, int index)	
	{
	}
	protected virtual void UnloadObject(GameObject parent, int index)	
	{
	}
	
	// load the columns around the visible range, unload the rest
	void Update()
	{
		GameObject grid = targetGrid;
		if (!grid) return;
		
		var comp = targetGrid.GetComponent<UIGrid>();
		if (!comp) return;
																							
        float xPos = grid.transform.localPosition.x;
		// The first visible column is taken from the grid's offset divided by the cell width. With
		// a cell width of 100, x = -350 and gridItemsHorizontal = 4, indx is 3 and columns 2..7
		// are loaded.
		int indx = (int)Mathf.Abs(xPos / comp.cellWidth);
		int lIndx = Mathf.Max(0, indx - 1);
		int rIndx = indx + gridItemsHorizontal;																					
																																																					
		for (int i = 0; i < createdItems.Count; ++i)
		{
			// Items are counted as filling each column of gridItemsVertical cells before moving to
			// the next column.
			int column = i / gridItemsVertical;
			
			var item = createdItems[i].GetComponent<DummyGridItem>();
			if (!item) continue;
			
			if (column >= lIndx && column <= rIndx)
			{
				item.Load();
			}
			else
			{
				item.Unload();
			}
		}																																																																																																																																															
	}
}
