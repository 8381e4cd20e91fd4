using UnityEngine;
using EB;

public class WeaponInventoryGameplayUI : MonoBehaviour
{
	public GameObject uiPrefab;

	private GameObject uiInstance;
	private bool needsRecenter = false;
	private UIGrid grid;

	#region InspectorCallbacks
	public void OnCloseInventory(GameObject caller) 
	{
		EBUI_TransitionManager.Instance.RunOutroTransitions(gameObject, ()=>{
			ScreenManager.Instance.ClosePopup();
		});
	}

	#endregion InspectorCallbacks

	#region private voids...
	private void Awake()
	{
		// Setting parent keeps the world transform, so local scale, position and rotation are
		// reset to sit the instance at this popup's origin.
		uiInstance = Instantiate(uiPrefab) as GameObject;
		uiInstance.transform.parent = transform;
		uiInstance.transform.localScale = Vector3.one;
		uiInstance.transform.localPosition = Vector3.zero;
		uiInstance.transform.localRotation = Quaternion.identity;
		// Searches the hierarchy that now includes the instance.
		grid = gameObject.GetComponentInChildren<UIGrid>();
	}

	private void OnOpenPopup()
	{
		gameObject.transform.parent.gameObject.BroadcastMessage("OnHudElementOpened", gameObject);
		EBUI_TransitionManager.Instance.RunIntroTransitions(gameObject, SafeAction.Wrap(this, OnReady));
	}

	public void OnReady()
	{
	}

	public void OnClosePopup()
	{
		StoreLastView();
		CleanUpTextures();
	}
	
	/// <summary>
	/// This is sort of goofy.  When this popup is closed all textures in the game are unloaded.
	/// this code makes sure that all textures used in the page are cleaned up.
	/// Also unloads the prefabs.
	/// 
	/// Really this doesn't feel like it belongs in the UI, because the UI shouldn't
	/// be responsible for unloading the objects it uses.  It should really be the
	/// non-UI class that loads them.  But this is how we currently do it :|
	/// </summary>
	private void CleanUpTextures()
	{
		GridItem[] gridItems = Util.FindAllComponents<GridItem>(gameObject);
		foreach (GridItem item in gridItems)
		{
			// Only items currently showing a texture are unloaded.
			if (item.uiTextureContainer.GetComponent<UITexture>().mainTexture != null)
			{
				item.uiTextureContainer.GetComponent<UITexture>().mainTexture = null;
				item.Unload();
			}
		}
	}

	/// <summary>
	/// This method is a callback for when the items have loaded, to set up for the sake of callbacks.
	/// </summary>
	/// <param name="caller">GameObject that has called the method.</param>
	private void OnItemCreationComplete(GameObject caller)
	{
		// Points every callback in the instance at this popup, so item events such as
		// OnItemSelected reach it.
		UICallback[] callbacks = uiInstance.GetComponentsInChildren<UICallback>();
		foreach (UICallback callback in callbacks)
		{
			callback.Target = this;
		}

		grid.Reposition();
		// Recentering waits for Update, once the grid finishes repositioning.
		needsRecenter = true;
	}

	/// <summary>
	/// We need to wait for the grid to actually reposition before we can add the items to it,
	/// otherwise the repositioning system overwrites our settings, and it ends up it the wrong location
	/// </summary>
	private void Update()
	{
		if(needsRecenter && !grid.repositionNow ) {
			needsRecenter = false;

			CenterOnView(GameHUD.Instance.lastInventoryWeaponView);
		}
	}

	/// <summary>
	/// Restores the list to the last viewed scroll position.
	/// </summary>
	/// <param name="lastPosition">Last scroll position.</param>
	private void CenterOnView (float lastPosition ) {
		// Zero means no position was stored, so the panel is left as it is.
		if(lastPosition != 0)
		{
			UIDraggablePanel dragger = Util.FindComponent<UIDraggablePanel>(gameObject);
			dragger.SetDragAmount(lastPosition, 0, false);	
		}
	}

	/// <summary>
	/// Called when an item is selected.  Selects the weapon if the player can use it,
	/// otherwise opens the buy popup.
	/// </summary>
	/// <param name="metaData">Meta data of the selected weapon.</param>
	private void OnItemSelected(InventoryDB.MetaData metaData)			
	{
		Player player = LevelData.Instance.GetPlayer();

		// The arsenal slot index i is what CanUseWeapon and SelectWeapon take. If no name matches,
		// nothing happens.
		for (int i = 0, count = Arsenal.NumItems(InventoryItem.Category.Weapon); i < count; ++i)
		{
			if (Arsenal.ItemName(InventoryItem.Category.Weapon, i) == metaData.name)
			{
				if (player.CanUseWeapon(i))
				{
					player.SelectWeapon(i);
					OnCloseInventory(null);
				}
				else
				{
					BuyWeapon(metaData);
				}		
				break;
			}
		}
	}

	private void OnUnlockComplete()
	{
	}
	
	
	/// <summary>
	/// Shows the buy popup.
	/// </summary>
	/// <param name="metaData">Meta data of the weapon to buy.</param>
	private void BuyWeapon(InventoryDB.MetaData metaData)
	{
		GameObject purchasePopup = ScreenManager.Instance.OpenPopup("StorePurchaseWeaponUI", true, true, false, true);
		StorePurchaseWeaponUI StoreWeaponPurchaseUI = purchasePopup.GetComponent<StorePurchaseWeaponUI>();

		InventoryUiItem[] itemList = Util.FindAllComponents<InventoryUiItem>(gameObject);
		Texture2D curTexture = null;
		
		// The last matching item wins; with no match the purchase popup gets a null texture.
		foreach (InventoryUiItem item in itemList)
		{
			if (item.metaData != null && item.metaData.name == metaData.name)
			{
				GridItem gridRef = Util.FindComponent<GridItem>(item.gameObject);
				UITexture classTexture = Util.FindComponent<UITexture>(gridRef.uiTextureContainer);
				curTexture = classTexture.mainTexture as Texture2D;
			}
		}

		StoreWeaponPurchaseUI.SetParameters( metaData , curTexture, true, ImpulseWeaponPurchaseUI.Mode.kNone, 0);
		StoreWeaponPurchaseUI.SetParentScreen(gameObject);
	}

	//when the buy weapon popup is successful this method is called directly
	private void OnPurchaseComplete(InventoryDB.MetaData metaData)
	{
		ScreenManager.Instance.ClosePopup("StorePurchaseWeaponUI");
		// Re-selecting after purchase equips the weapon now that it is usable, and closes the
		// inventory.
		OnItemSelected(metaData);
	}
	
	private void StoreLastView()
	{
		UIDraggablePanel dragger = Util.FindComponent<UIDraggablePanel>(gameObject);

		if(GameHUD.Instance != null && dragger != null)
		{
			// Saved here and restored through CenterOnView on the next open.
			GameHUD.Instance.lastInventoryWeaponView = dragger.horizontalScrollBar.scrollValue;;	
		}
	}
	#endregion private voids...
}
