/*
 * Supplies grid cells for the items InventoryDB returns for the profile level. Init reloads that
 * list before the base init runs, so the count and the cells match the current level. Each cell
 * within range gets a localized unlocked-item label and the metadata texture path. Indices past
 * the end get an empty texture path, and OnInit notifies ancestors.
 */
using UnityEngine;
using System.Collections.Generic;

// maintains a reference to the player's inventory. as the player grows, this can be used
// to display what new items the player has access to
public class LevelUpUnlockUiItemFactory : GridItemFactory
{
    private List<InventoryDB.MetaData> inventoryMdList = new List<InventoryDB.MetaData>();

    public override int GetNumItems() {
        return inventoryMdList.Count;
    }
		
	public override GameObject CreateItem(int index) 
	{
        GameObject go = NGUITools.AddChild(targetGrid, itemPrefab);
		LevelUpUnlockUiItem itemScript = EB.Util.FindComponent<LevelUpUnlockUiItem>(go);
		
		GridItem gi = EB.Util.FindComponent<GridItem>(go);
		Cleanup(go);
		// An index beyond the list gets an empty texture path and keeps its prefab labels.
		if(index < GetNumItems())
        {
			InventoryDB.MetaData md = inventoryMdList[index];
			go.name = string.Format("{0}([{1}] {2})", itemPrefab.name, index, md.name);
			
			string txt = EB.Localizer.Format("ID_UI_LEVELUP_UNLOCKED", inventoryMdList[index].friendlyName);
			itemScript.SetItemName(txt);
			gi.texturePath = md.uiTexturePath;
		}
		else
		{
			gi.texturePath = string.Empty;
		}
		return go;
	}

	public override int GetDefaultIndex()
	{
		return 0;
	}

	public override void OnInit()
	{
		gameObject.SendMessageUpwards("OnLevelUpUnlockItemCreationComplete", gameObject, SendMessageOptions.DontRequireReceiver);
	}

    protected override void Init() 
    {
		// The list is refreshed before base.Init so the grid sees the current level's items.
		inventoryMdList = InventoryDB.GetUnlockedItems( Profile.Instance.Level );
		base.Init();
    }	
	
}
