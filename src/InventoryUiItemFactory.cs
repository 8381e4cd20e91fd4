/*
 * Builds the grid cells for one inventory category. Item metadata for that category is filtered by
 * required level and, when the inventory manager reports an override, by whether the player owns
 * the item. The filtered list is cached so the count and each created cell read the same list. The
 * grid base class asks GetNumItems for the size, then calls CreateItem per index: a real item gets
 * its name, labels, texture path and counter, while an index past the list gets a blank
 * placeholder. Either way the cell's box collider is then sized from the texture's scale or from a
 * named child's scale.
 */
using UnityEngine;
using System.Collections.Generic;
using EB.Sparx;

public class InventoryUiItemFactory : GridItemFactory
{
	public InventoryItem.Category itemCategory;
	/// <summary>
	/// Filtered list shared by GetNumItems and CreateItem; null means it has not been built yet,
	/// and assigning displayRange rebuilds it at once.
	/// </summary>
	List<InventoryDB.MetaData> _cachedMetadataList = null;
	
    [System.Serializable]
	public class LevelRange
	{
		public int min = 0;
		public int max = 999;
		
		/// <summary>
		/// Inclusive at both ends: with the defaults 0 and 999, levels 0 and 999 pass and 1000 does
		/// not.
		/// </summary>
		public bool Contains(int i)
		{
			return (i >= min && i <= max);
		}
	}
	
	public bool resetTextureScale = true;
	public string interactiveChildName = string.Empty;		// leave blank for root elements

	LevelRange _displayRange = new LevelRange();
	public LevelRange displayRange
	{
		get { return _displayRange; }
		set { 
			_displayRange = value;
			// Rebuilt on assignment so the new range is reflected in the next count and in every
			// item created afterwards.
			_cachedMetadataList = GetMetadata(_displayRange);
		}
	}
	
	List<InventoryDB.MetaData> cachedMetadataList
	{
		get{
			// Built lazily on first use from the current range.
			if(null == _cachedMetadataList) {
				_cachedMetadataList = GetMetadata(_displayRange);
			}
			return _cachedMetadataList;	
		}
	}
	
	public override int GetNumItems()
	{
		return cachedMetadataList.Count;
	}

	public override int GetDefaultIndex()
	{		
		return 0;
	}
	
	List<InventoryDB.MetaData> GetMetadata(LevelRange range)
	{
		List<InventoryDB.MetaData> fullList = InventoryDB.GetCategoryList( itemCategory );
		List<InventoryDB.MetaData> distilled = new List<InventoryDB.MetaData>();
		EB.Sparx.InventoryManager inv = EB.Sparx.Hub.Instance.InventoryManager;
		
		foreach(InventoryDB.MetaData md in fullList) {
			if(range.Contains(md.levelRequired)) {
				
				// With an override active, items with a count of zero are dropped so only owned
				// ones remain; otherwise every item in range is kept.
				if(inv.IsOverriden && inv.GetCount(md.name) == 0) {
					continue;
				}
				distilled.Add(md);
			}
		}
		return distilled;
	}
	
	public override GameObject CreateItem(int index) 
	{
		GameObject go = NGUITools.AddChild(targetGrid, itemPrefab);
		GridItem gi = EB.Util.FindComponent<GridItem>(go);
		Cleanup(go);
		// An index at or past the list's count gets an empty placeholder cell instead of throwing,
		// so the grid may ask for more cells than there are items.
		if(index < cachedMetadataList.Count)
		{
			InventoryDB.MetaData md = cachedMetadataList[index];
			// For a prefab named Cell, index 2 and item axe, the object is named Cell([2] axe).
			go.name = string.Format("{0}([{1}] {2})", itemPrefab.name, index, md.name);
			
			//================== SET TEXTURES
			GameObject itemResource = EB.Assets.Load(md.assetPrefabPath) as GameObject;
			// The UI texture path comes from the InventoryItem component on the item's loaded
			// asset prefab, not from the metadata.
			InventoryItem inventoryItem = EB.Util.FindComponent<InventoryItem>(itemResource);
			gi.texturePath = inventoryItem.uiTexturePath;
			
			//================== SET LABELS
			EB.UIUtils.SetLabelContents(go, "ItemName", string.IsNullOrEmpty(md.friendlyName) ? md.name : md.friendlyName );
			EB.UIUtils.SetLabelContents(go, "ItemDescription", md.description );
			//================== UPDATE COUNTER
			InventoryUiItem inventoryUiItem = go.GetComponent<InventoryUiItem>();
			inventoryUiItem.metaData =  md;
			inventoryUiItem.UpdateCount();
			// === GAME ATTRIBUTES, TUTORIAL FTUX HACKS ===
			if(GameAttributes.IsTutorialGameMode()) {
				// In tutorial mode each real item cell gets a tutorial arrow keyed by the item's
				// name.
				UITutorialArrow htutorial = go.AddComponent<UITutorialArrow>();
				htutorial.tutorialId = md.name;
			}
		}
		else
		{
			// SET PREFAB NAME
			go.name = string.Format("{0}([{1}] {2})", itemPrefab.name, index, "empty");
			// SET LABELES
			EB.UIUtils.SetLabelContents(go, "ItemName", string.Empty);
			EB.UIUtils.SetLabelContents(go, "Count", string.Empty);
			EB.UIUtils.SetLabelContents(go, "ItemDescription", string.Empty);
			// SET TEXTURES
			gi.texturePath = "weapon_ui/UI_weapon_coming_soon";
		}
		
		// TEXTURE REFERENCES COLLIDER SCALE
		UITexture uiTexture = go.GetComponentInChildren<UITexture>();
		// The collider defaults to the texture's local scale.
		Vector3 ts = uiTexture.transform.localScale;
		
		// OVERRIDE COLLIDER SIZE
		if(interactiveChildName != string.Empty)
		{
			// If the named child exists, its scale replaces the texture's and z is zeroed; if it
			// is missing, the texture scale stays.
			GameObject child = EB.Util.GetObjectExactMatch(go, interactiveChildName);
			if(child != null)
			{
				ts = child.transform.localScale;
				ts.z = 0f;
			}
		}
		
        // SET COLLIDER SIZE 
		BoxCollider collider = go.collider as BoxCollider;
		collider.size = ts;
		return go;
	}
	
	public override void OnInit()
	{
		// DontRequireReceiver means no error is raised if no ancestor handles the message.
		gameObject.SendMessageUpwards("OnItemCreationComplete", gameObject, SendMessageOptions.DontRequireReceiver);
	}
}
