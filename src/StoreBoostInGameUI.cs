/// <summary>
/// An in-game tablet subscreen that lists the player's boosts in a scrollable NGUI grid and lets
/// the player activate an owned boost or open a purchase popup for one. Start finds the grid,
/// scroll bar and arrow buttons and reads the game mode. The first Update or a call to Open fills
/// the grid through UpdateItems, which filters the boost catalogue with ShouldShowItem. Clicks go
/// through OnItemSelected to ActivateBoost or BuyBoost, and the receivingInput flag blocks input
/// while a popup or dialog is up. SetPanelExtentsX lays the panel out for a given half-width and
/// sets the page size that the arrow buttons scroll by.
/// </summary>
public class StoreBoostInGameUI : UnityEngine.MonoBehaviour
{
	private bool initializedUiElements;

	public UnityEngine.GameObject itemPrefab;

	/// <summary>
	/// Not read or written by any method of this class.
	/// </summary>
	private System.Collections.Generic.Dictionary<string, int> levelRangeNameToIndex = new System.Collections.Generic.Dictionary<string, int>();

	private TableHelperUI tableHelper;

	/// <summary>
	/// Kept index-aligned with tableHelper's item list: UpdateItems appends to both in the same
	/// step, so OnItemSelected can map a clicked row's index straight to its metadata.
	/// </summary>
	private System.Collections.Generic.List<InventoryDB.MetaData> currentMetaDataList = new System.Collections.Generic.List<InventoryDB.MetaData>();

	private UIGrid grid;

	private UIScrollBar scrollBar;

	private bool dragging;

	private int currentLevel;

	private bool isSP;

	private bool isChampionship;

	/// <summary>
	/// Cleared by Close and by a failed activation, and set again by Open and the confirmation and
	/// purchase callbacks; the click and arrow handlers do nothing while it is false.
	/// </summary>
	private bool receivingInput;

	/// <summary>
	/// Width in local units of one arrow-button scroll. SetPanelExtentsX sets it to the grid's clip
	/// width, so one press moves a full visible page.
	/// </summary>
	private float pageScrollSize;

	private UnityEngine.GameObject scrollbar;

	private UnityEngine.GameObject buttonLeft;

	private UnityEngine.GameObject buttonRight;

	/// <summary>
	/// Found in Open; OnItemSelected reads its _animating flag to ignore clicks during subscreen
	/// transitions.
	/// </summary>
	private HUDSubscreenManager manager;

	private UIPanel gridPanel;

	public StoreBoostInGameUI()
	{
	}

	public void Open()
	{
		// Set before UpdateItems so that the rebuilt rows can take clicks at once.
		this.receivingInput = true;
		this.UpdateItems();
		// Looks up the tablet HUD by the name of its instantiated clone in the scene.
		UnityEngine.GameObject gameObject = UnityEngine.GameObject.Find("GameHUDTablet(Clone)");
		this.manager = gameObject.GetComponent<HUDSubscreenManager>();
		EB.Sequence.Component.Activate(base.gameObject, "StoreWeaponInGameUI", typeof(SequenceEvent_OnScreenOpened));
		// Close disables every child panel, so they must be turned back on here to make the screen
		// visible.
		UIPanel[] componentsInChildren = base.GetComponentsInChildren<UIPanel>();
		foreach (UIPanel uIPanel in componentsInChildren)
		{
			((UnityEngine.Behaviour)uIPanel).enabled = true;
		}
		HUD component = ((UnityEngine.Component)Setup.Instance).GetComponent<HUD>();
		if (component != null)
		{
			UnityEngine.GameObject hudObject = component.HudObject;
			if (hudObject != null)
			{
				// Asks the HUD's aim button, if present, to reset its aim state while this screen
				// is open.
				UnityEngine.GameObject objectExactMatch = EB.Util.GetObjectExactMatch(hudObject, "ButtonAim");
				if (objectExactMatch != null)
				{
					objectExactMatch.SendMessage("ResetAim");
				}
			}
		}
	}

	public void Close()
	{
		UIPanel[] componentsInChildren = base.GetComponentsInChildren<UIPanel>();
		foreach (UIPanel uIPanel in componentsInChildren)
		{
			((UnityEngine.Behaviour)uIPanel).enabled = false;
		}
		this.receivingInput = false;
	}

	/// <summary>
	/// Lays out the grid, side blockers and arrow buttons for a panel of half-width x, using the
	/// left button's width w from its scale. For x = 400 and w = 60: grid and left blocker go to
	/// -340, right blocker to 340, buttons to -370 and 370 (w/2 rounded is 30), and the clip is 680
	/// wide with its center at 340, so pageScrollSize becomes 680.
	/// </summary>
	public void SetPanelExtentsX(float x)
	{
		UnityEngine.GameObject objectExactMatch = EB.Util.GetObjectExactMatch(base.gameObject, "BlockerHolderLeft");
		UnityEngine.GameObject objectExactMatch2 = EB.Util.GetObjectExactMatch(base.gameObject, "BlockerHolderRight");
		UnityEngine.GameObject objectExactMatch3 = EB.Util.GetObjectExactMatch(base.gameObject, "ButtonLeft");
		UnityEngine.GameObject objectExactMatch4 = EB.Util.GetObjectExactMatch(base.gameObject, "ButtonRight");
		UnityEngine.GameObject gameObject = ((UnityEngine.Component)this.grid).gameObject;
		UIWidget uIWidget = EB.Util.FindComponent<UIWidget>(objectExactMatch3);
		float x2 = ((UnityEngine.Component)uIWidget).transform.localScale.x;
		float num = UnityEngine.Mathf.Round(x2 / 2f);
		this.SetXPos(gameObject.transform, x2 - x);
		this.SetXPos(objectExactMatch.transform, -x + x2);
		this.SetXPos(objectExactMatch2.transform, x - x2);
		this.SetXPos(objectExactMatch3.transform, -x + num);
		this.SetXPos(objectExactMatch4.transform, x - num);
		UIPanel uIPanel = EB.Util.FindComponent<UIPanel>(gameObject);
		UnityEngine.Vector4 clipRange = uIPanel.clipRange;
		// Clip width is twice the space between the center and the inner edge of a button.
		clipRange.z = (x - x2) * 2f;
		clipRange.x = clipRange.z / 2f;
		uIPanel.clipRange = clipRange;
		this.pageScrollSize = clipRange.z;
	}

	private void SetXPos(UnityEngine.Transform t, float x)
	{
		UnityEngine.Vector3 localPosition = t.localPosition;
		localPosition.x = x;
		t.localPosition = localPosition;
	}

	private void Awake()
	{
		// Starts hidden with input off, until Open is called.
		this.Close();
	}

	private void Start()
	{
		this.grid = EB.Util.GetObjectExactMatch(base.gameObject, "Grid").GetComponent<UIGrid>();
		this.gridPanel = EB.Util.GetObjectExactMatch(base.gameObject, "Grid").GetComponent<UIPanel>();
		this.tableHelper = base.gameObject.AddComponent<TableHelperUI>();
		// Five rows visible at once, snapping in steps of two; these values are passed to
		// TableHelperUI, which does the centering.
		this.tableHelper.SetMaxVisibleItems(5);
		this.tableHelper.SetDelta(2);
		this.scrollBar = EB.Util.GetObjectExactMatch(base.gameObject, "Scroll Bar").GetComponent<UIScrollBar>();
		UIEventListener uIEventListener = UIEventListener.Get(((UnityEngine.Component)this.scrollBar.background).gameObject);
		// Pressing the scroll bar background starts a drag; Update snaps the list once the mouse
		// button is released.
		uIEventListener.onPress = (UIEventListener.BoolDelegate)System.Delegate.Combine(uIEventListener.onPress, new UIEventListener.BoolDelegate(this.OnScrollDrag));
		this.buttonLeft = EB.Util.GetObjectExactMatch(base.gameObject, "ButtonLeft");
		UIEventListener uIEventListener2 = UIEventListener.Get(this.buttonLeft);
		uIEventListener2.onClick = (UIEventListener.VoidDelegate)System.Delegate.Combine(uIEventListener2.onClick, new UIEventListener.VoidDelegate(this.OnScrollLeft));
		this.buttonRight = EB.Util.GetObjectExactMatch(base.gameObject, "ButtonRight");
		UIEventListener uIEventListener3 = UIEventListener.Get(this.buttonRight);
		uIEventListener3.onClick = (UIEventListener.VoidDelegate)System.Delegate.Combine(uIEventListener3.onClick, new UIEventListener.VoidDelegate(this.OnScrollRight));
		this.scrollbar = EB.Util.GetObjectExactMatch(base.gameObject, "Scroll Bar");
		// The mode and championship flags decide in ShouldShowItem whether level and unlock checks
		// apply.
		GameAttributes.ModeType mode = GameAttributes.GetMode(GameAttributes.GetValue(GameAttributes.AttributeType.Mode));
		this.isSP = (mode == GameAttributes.ModeType.SP);
		this.isChampionship = (GameAttributes.GetChampionshipMode(GameAttributes.GetValue(GameAttributes.AttributeType.Championship)) == GameAttributes.ChampionshipType.kOn);
	}

	public void MakeFaster()
	{
		this.OptimizeGridPanel(true);
	}

	/// <summary>
	/// Marking the grid widgets static lets NGUI skip updating them each frame; UpdateItems turns
	/// this off before it changes the rows, and MakeFaster turns it back on.
	/// </summary>
	public void OptimizeGridPanel(bool enable)
	{
		if (this.gridPanel)
		{
			this.gridPanel.widgetsAreStatic = enable;
		}
	}

	public void EnableNavigiation(bool enable)
	{
		NGUITools.SetActive(this.buttonLeft, enable);
		NGUITools.SetActive(this.buttonRight, enable);
		NGUITools.SetActive(this.scrollbar, enable);
	}

	public void OnScrollDrag(UnityEngine.GameObject caller, bool pressed)
	{
		if (pressed)
		{
			this.dragging = true;
		}
	}

	private void Update()
	{
		// The drag ends when mouse button 0 is no longer held, and the list then centers on the
		// nearest item.
		if (this.dragging && !UnityEngine.Input.GetMouseButton(0))
		{
			this.tableHelper.CenterOnCurrentItem();
			this.dragging = false;
		}
		// Runs once on the first frame, after Start has created tableHelper, to fill the grid even
		// if Open was never called.
		if (!this.initializedUiElements)
		{
			this.initializedUiElements = true;
			this.UpdateItems();
			this.tableHelper.Reset();
		}
	}

	private void OnItemSelected(UnityEngine.GameObject g)
	{
		if (!this.receivingInput || this.manager._animating)
		{
			return;
		}
		// Finds the clicked row by reference; a click on anything not in the list leaves num at -1
		// and does nothing.
		System.Collections.Generic.List<UnityEngine.GameObject> itemList = this.tableHelper.GetItemList();
		int num = -1;
		for (int i = 0; i < itemList.Count; i++)
		{
			if (itemList[i] == g)
			{
				num = i;
				break;
			}
		}
		if (num > -1)
		{
			// Boosts the player still holds are used at once; at zero the store popup opens so one
			// can be bought.
			int count = EB.Sparx.Hub.Instance.InventoryManager.GetCount(this.currentMetaDataList[num].name);
			if (count <= 0)
			{
				this.BuyBoost(this.currentMetaDataList[num]);
			}
			else
			{
				this.ActivateBoost(this.currentMetaDataList[num]);
			}
		}
	}

	private void ActivateBoost(InventoryDB.MetaData metaData)
	{
		if (!this.receivingInput)
		{
			return;
		}
		Player player = LevelData.Instance.GetPlayer();
		string text = string.Empty;
		// CanUseBoost returns false and writes the reason into text, which is then shown in the
		// failure dialog.
		if (player.CanUseBoost(metaData.name, ref text))
		{
			int freeBoostSlot = player.GetFreeBoostSlot();
			// A negative slot means every boost slot is taken, and the click is ignored without a
			// message.
			if (freeBoostSlot >= 0)
			{
				player.SetBoost(freeBoostSlot, metaData.name);
				EB.Debug.Log("> Attempting to use item: '" + metaData.name + "'", new object[0]);
				// Uses up one unit in the inventory, then tells every screen to refresh its boost
				// display and rebuilds this list so counts and the NoAmmo marks match.
				InventoryListener.Instance.UseInGame(metaData.name, 1);
				((UnityEngine.Component)ScreenManager.Instance).BroadcastMessage("UpdateBoosts");
				this.UpdateItems();
			}
		}
		else
		{
			// Input stays off while the dialog is open, until an OnConfirmationDialogUIClosed
			// overload turns it back on.
			this.receivingInput = false;
			UnityEngine.GameObject gameObject = ScreenManager.Instance.OpenPopup("ConfirmationDialogUI", true, true, false, true);
			ConfirmationDialogUI confirmationDialogUI = EB.Util.FindComponent<ConfirmationDialogUI>(gameObject);
			confirmationDialogUI.SetParameters(true, text, EB.Localizer.GetString("ID_UI_BOOSTS_FAIL_TITLE"), "ID_UI_COMMON_OK", string.Empty);
			confirmationDialogUI.SetParentScreen(base.gameObject);
		}
	}

	public void OnConfirmationDialogUIClosed(ConfirmationDialogUI.ButtonIds b)
	{
		this.receivingInput = true;
		EB.Debug.Log("ON CONFIRMATION DIALOG!", new object[0]);
		ScreenManager.Instance.EnableBgFade(false);
	}

	private void BuyBoost(InventoryDB.MetaData metadata)
	{
		UnityEngine.GameObject gameObject = ScreenManager.Instance.OpenPopup("StorePurchaseWeaponUI", true, true, false, true);
		StorePurchaseWeaponUI component = gameObject.GetComponent<StorePurchaseWeaponUI>();
		// Opens the shared weapon purchase popup in boost mode for this item; this screen is set
		// as its parent.
		component.SetParameters(metadata.name, InventoryItem.Category.Boost, false, ImpulseWeaponPurchaseUI.Mode.kNone, 0f);
		component.SetParentScreen(base.gameObject);
	}

	private void OnPurchaseComplete(InventoryDB.MetaData metaData)
	{
		EB.Debug.Log("PURCHASE COMPLETE", new object[0]);
		ScreenManager.Instance.ClosePopup("StorePurchaseWeaponUI");
		// ActivateBoost returns at once while receivingInput is false, so the bought boost is only
		// applied here if input was already on.
		this.ActivateBoost(metaData);
		Profile.Instance.MarkTutorialDone("sequence_tutorial_boosts");
		this.receivingInput = true;
	}

	/// <summary>
	/// Rebuilds the grid from scratch: it drops all rows, then adds one for each boost in the
	/// catalogue that ShouldShowItem accepts and whose loaded prefab has a BoostItem. Catalogue
	/// entries without a BoostItem are skipped.
	/// </summary>
	public void UpdateItems()
	{
		this.OptimizeGridPanel(false);
		EB.Debug.Log("UPDATING ITEMS", new object[0]);
		this.tableHelper.Clear();
		this.currentMetaDataList.Clear();
		System.Collections.Generic.List<InventoryDB.MetaData> categoryList = InventoryDB.GetCategoryList(InventoryItem.Category.Boost);
		for (int i = 0; i < categoryList.Count; i++)
		{
			if (this.ShouldShowItem(categoryList[i]))
			{
				UnityEngine.GameObject gameObject = EB.Assets.Load(categoryList[i].assetPrefabPath) as UnityEngine.GameObject;
				BoostItem boostItem = EB.Util.FindComponent<BoostItem>(gameObject);
				if (!(boostItem == null))
				{
					UnityEngine.GameObject gameObject2 = NGUITools.AddChild(((UnityEngine.Component)this.grid).gameObject, this.itemPrefab);
					gameObject2.GetComponent<BoostUiItem>().SetMetaData(categoryList[i]);
					gameObject2.AddComponent<UIDragPanelContents>();
					UIEventListener uIEventListener = UIEventListener.Get(gameObject2);
					uIEventListener.onClick = (UIEventListener.VoidDelegate)System.Delegate.Combine(uIEventListener.onClick, new UIEventListener.VoidDelegate(this.OnItemSelected));
					this.tableHelper.AddItem(gameObject2);
					this.currentMetaDataList.Add(categoryList[i]);
					bool flag = false;
					// NoAmmo is shown when the player's list of inactive boost types includes this
					// item's type.
					foreach (BoostItem.Type type in LevelData.Instance.GetPlayer().inactiveBoostTypes())
					{
						if (type == boostItem._type)
						{
							flag = true;
							break;
						}
					}
					EB.Util.GetObjectExactMatch(gameObject2, "NoAmmo").SetActive(flag);
				}
			}
		}
		this.tableHelper.Reset();
		// Scrolls back to the start, because the row count may have changed.
		this.scrollBar.scrollValue = 0f;
		this.scrollBar.ForceUpdate();
		// With six items or fewer all fit, so the arrows and scroll bar are hidden; seven or more
		// show them.
		if (this.currentMetaDataList.Count < 7)
		{
			this.EnableNavigiation(false);
		}
		else
		{
			this.EnableNavigiation(true);
		}
	}

	/// <summary>
	/// In single player outside championship only the debug unlock can make an item visible; in
	/// other modes it also shows when the profile level meets levelRequired or the item is
	/// unlocked. Hidden items are always dropped, and the item must have a count above zero.
	/// </summary>
	private bool ShouldShowItem(InventoryDB.MetaData md)
	{
		EB.Sparx.InventoryManager inventoryManager = EB.Sparx.Hub.Instance.InventoryManager;
		bool flag = false;
		flag |= DebugSettings.UnlockAllWeapons;
		if (!this.isSP || this.isChampionship)
		{
			flag |= (md.levelRequired <= Profile.Instance.Level);
			flag |= UnlocksManager.Instance.IsUnlocked(md.name);
		}
		flag &= !md.IsHidden;
		// Comparison binds tighter than &, so this is flag AND (count > 0).
		return flag & inventoryManager.GetCount(md.name) > 0;
	}

	private void OnScrollLeft(UnityEngine.GameObject caller)
	{
		if (!this.receivingInput)
		{
			return;
		}
		this.Fuckwank(-this.pageScrollSize);
	}

	private void OnScrollRight(UnityEngine.GameObject caller)
	{
		if (!this.receivingInput)
		{
			return;
		}
		this.Fuckwank(this.pageScrollSize);
	}

	public void OnPurchaseComplete()
	{
		this.receivingInput = true;
	}

	public void OnUnlockComplete()
	{
		this.receivingInput = true;
		// Refreshes each row in place without rebuilding the grid.
		this.OnInventoryUpdated();
	}

	public void OnConfirmationDialogUIClosed()
	{
		this.receivingInput = true;
	}

	private void OnInventoryUpdated()
	{
		System.Collections.Generic.List<UnityEngine.GameObject> itemList = this.tableHelper.GetItemList();
		for (int i = 0; i < itemList.Count; i++)
		{
			itemList[i].GetComponent<BoostUiItem>().Refresh();
		}
	}

	/// <summary>
	/// Springs the grid panel sideways by deltaX, clamped to the content bounds. The new offset is
	/// -(x - deltaX) and the visible half-width is half the clip width. With clip width 680 (half
	/// 340), bounds -100..1500, x = -680 and deltaX = -680, the offset is 0; 0 - 340 is below -100,
	/// so it clamps to 240 and x becomes -240.
	/// </summary>
	public void Fuckwank(float deltaX)
	{
		UIDraggablePanel component = ((UnityEngine.Component)this.grid).GetComponent<UIDraggablePanel>();
		UnityEngine.Vector4 clipRange = component.panel.clipRange;
		UnityEngine.Transform cachedTransform = component.panel.cachedTransform;
		UnityEngine.Vector3 vector = cachedTransform.localPosition;
		vector.x += clipRange.x;
		vector.y += clipRange.y;
		vector = cachedTransform.parent.TransformPoint(vector);
		// Existing drag momentum is cleared so it does not add to the spring move.
		component.currentMomentum = UnityEngine.Vector3.zero;
		UnityEngine.Vector3 vector2 = UnityEngine.Vector3.right * deltaX;
		// Axes the draggable panel does not allow to move get no delta.
		if (component.scale.x == 0f)
		{
			vector2.x = 0f;
		}
		if (component.scale.y == 0f)
		{
			vector2.y = 0f;
		}
		if (component.scale.z == 0f)
		{
			vector2.z = 0f;
		}
		UnityEngine.Bounds bounds = component.bounds;
		float num = clipRange.z * 0.5f;
		UnityEngine.Vector3 localPosition = cachedTransform.localPosition - vector2;
		float num2 = -localPosition.x;
		if (num2 - num < bounds.min.x)
		{
			num2 = bounds.min.x + num;
			localPosition.x = -num2;
		}
		else if (num2 + num > bounds.max.x)
		{
			num2 = bounds.max.x - num;
			localPosition.x = -num2;
		}
		// Animates to the target with spring strength 8 instead of jumping there.
		SpringPanel.Begin(((UnityEngine.Component)component).gameObject, localPosition, 8f);
	}
}
