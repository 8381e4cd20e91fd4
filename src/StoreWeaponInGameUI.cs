/*
 * Shows an in-game weapon picker: a grid of weapon tiles built from the inventory database's
 * weapon list and filtered by ownership, the debug unlock flag, lock state and the hidden flag.
 * Open turns on panels and colliders, refreshes the tiles and marks the player as selecting a
 * weapon; Close undoes this, and Awake calls it so the screen starts shut. Clicking a tile equips
 * a usable weapon and leaves the subscreen, or else opens a purchase popup. Input stays blocked
 * until the popup reports that it closed or that a purchase completed. UpdateItems compares the
 * displayed tiles, keyed by metadata hash, with the list instead of rebuilding, and the paging
 * buttons spring the grid panel by one clip width.
 */
using UnityEngine;
using System.Collections.Generic;

public class StoreWeaponInGameUI : MonoBehaviour
{
	/// <summary>
	/// Pairs a weapon's metadata with its spawned tile and caches the tile's WeaponUiItemInGame so
	/// later updates need no lookup; the constructor expects the prefab to carry that component.
	/// </summary>
	private class DisplayedItem
	{
		public InventoryDB.MetaData md;
		public GameObject go;
		public WeaponUiItemInGame weaponUiItemInGame;

		public DisplayedItem(InventoryDB.MetaData md, GameObject go)
		{
			this.md = md;
			this.go = go;
			weaponUiItemInGame = go.GetComponent<WeaponUiItemInGame>();
		}
	}

	/// <summary>
	/// Start-up refresh gate: the first Update runs UpdateItems once and then sets this, and
	/// OnItemSelected ignores clicks until it is set.
	/// </summary>
	private bool initializedUiElements = false;

	public InventoryUiItemFactory.LevelRange[] levelRanges;
	public GameObject itemPrefab;
	public GameObject emptyItemPrefab;
	public GameObject inBetweenItemPrefab;
	public AudioEvent _itemSelectAudio;

	private UIGrid grid;
	private UIScrollBar scrollBar;
	private bool dragging = false;

	/// <summary>
	/// Tiles now in the grid, keyed by metadata hash, so UpdateItems can add new ones, update the
	/// count and level of existing ones, or remove ones without rebuilding the rest.
	/// </summary>
	private Dictionary<int,DisplayedItem> displayedItems = new Dictionary<int, DisplayedItem>();
	
	private GameObject scrollbar;
	private GameObject buttonLeft;
	private GameObject buttonRight;

	/// <summary>
	/// True only in SP mode with championship off; in that case a locked weapon shows only if it is
	/// owned or debug-unlocked.
	/// </summary>
	private bool isSP = false;

	/// <summary>
	/// Click and paging gate: set by Open and when the purchase popup closes, and cleared by Close
	/// and after each handled click, so a second tap cannot fire while a popup or exit is pending.
	/// </summary>
	private bool receivingInput = false;

	/// <summary>
	/// Distance of one page scroll, set by SetPanelExtentsX to the grid's clip width; while it
	/// stays zero, paging moves nothing.
	/// </summary>
	private float pageScrollSize = 0f;
	
	private bool isOpen = false;
	
	private UIPanel gridPanel;
	private UIDraggablePanel dragPanel;
	private StaticPanelController staticPanelController;

	/// <summary>
	/// Lays the row out for half-width x, with the blocker width read from the left button's widget
	/// scale: blockers sit one blocker width inside each edge, buttons half a blocker width inside,
	/// and the grid clip spans the space between. Example: x = 400 and blocker width 60 give clip
	/// width (400-60)*2 = 680 and clip centre 340, with the grid at x -340, so one page scrolls 680
	/// units. Needs grid, so it must run after Start.
	/// </summary>
	public void SetPanelExtentsX(float x)
	{
		var blockerLeft = EB.Util.GetObjectExactMatch(gameObject, "BlockerHolderLeft");
		var blockerRight = EB.Util.GetObjectExactMatch(gameObject, "BlockerHolderRight");
		var buttonLeft = EB.Util.GetObjectExactMatch(gameObject, "ButtonLeft");
		var buttonRight = EB.Util.GetObjectExactMatch(gameObject, "ButtonRight");
		var targetGrid = grid.gameObject;
		UIWidget littleWidget = EB.Util.FindComponent<UIWidget>(buttonLeft);
		float blockerWidth = littleWidget.transform.localScale.x;
		float buttonOffset = Mathf.Round(blockerWidth / 2f);
		
		SetXPos(targetGrid.transform, blockerWidth - x);
		SetXPos(blockerLeft.transform, -x + blockerWidth);
		SetXPos(blockerRight.transform,  x - blockerWidth);
		SetXPos(buttonLeft.transform, -x + buttonOffset);
		SetXPos(buttonRight.transform, x - buttonOffset);
		
		UIPanel p = EB.Util.FindComponent<UIPanel>(targetGrid);
		Vector4 clip = p.clipRange;
		clip.z = (x - blockerWidth) * 2f;
		clip.x = clip.z / 2f;
		p.clipRange = clip;
		pageScrollSize = clip.z;
	}
	
	void SetXPos(Transform t, float x)
	{
		Vector3 pos = t.localPosition;
		pos.x = x;
		t.localPosition = pos;
	}
	
	void Awake()
	{
		// The screen starts closed, with panels and colliders off and the player not selecting;
		// Close null-checks the player because none may exist yet.
		Close();
	}

	// Use this for initialization
	void Start ()
	{			
		grid = EB.Util.GetObjectExactMatch(gameObject, "Grid").GetComponent<UIGrid>();
		
		gridPanel = EB.Util.GetObjectExactMatch(gameObject, "Grid").GetComponent<UIPanel>();
		dragPanel = EB.Util.GetObjectExactMatch(gameObject, "Grid").GetComponent<UIDraggablePanel>();
		scrollBar = EB.Util.GetObjectExactMatch(gameObject, "Scroll Bar").GetComponent<UIScrollBar>();

		staticPanelController = EB.Util.FindComponent<StaticPanelController>(gridPanel.gameObject);

		UIEventListener.Get(scrollBar.background.gameObject).onPress += OnScrollDrag;

		buttonLeft = EB.Util.GetObjectExactMatch(gameObject, "ButtonLeft");
		buttonRight = EB.Util.GetObjectExactMatch(gameObject, "ButtonRight");
		scrollbar = EB.Util.GetObjectExactMatch(gameObject, "Scroll Bar");
		
		// Both attributes are read once here, so isSP does not follow later mode changes.
		GameAttributes.ChampionshipType ct = GameAttributes.GetChampionshipMode(GameAttributes.GetValue(GameAttributes.AttributeType.Championship));
		GameAttributes.ModeType gt = GameAttributes.GetMode(GameAttributes.GetValue(GameAttributes.AttributeType.Mode));

		isSP = gt == GameAttributes.ModeType.SP && ct == GameAttributes.ChampionshipType.kOff;
	}

	void Exit()
	{
		GameHUD.Instance.ToggleSubscreen(HUDSubscreenManager.Subscreen.None);
	}

	public void EnableNavigation(bool enable)
	{
		NGUITools.SetActive(buttonLeft, enable);
		NGUITools.SetActive(buttonRight, enable);
		NGUITools.SetActive(scrollbar, enable);
	}

	public void OnScrollDrag(GameObject caller, bool pressed)
	{
		if (pressed)
		{
			dragging = true;
		}
	}

	void Update()
	{
		// Dragging only tracks whether the scrollbar is held, and it ends as soon as the left
		// mouse button is up.
		if (dragging && !Input.GetMouseButton(0))
		{
			dragging = false;
		}

		if (!initializedUiElements)
		{
			UpdateItems();
			initializedUiElements = true;
		}
	}

	public void Open()
	{
		receivingInput = true;
		
		isOpen = true;
		
		// Refreshed on every open, so ownership changes since the last open show up.
		UpdateItems();
		
		EB.Sequence.Component.Activate(gameObject, "StoreWeaponInGameUI", typeof(SequenceEvent_OnScreenOpened));

		UIPanel[] panels = GetComponentsInChildren<UIPanel>();
		foreach (UIPanel panel in panels)
		{
			panel.enabled = true;
		}
		
		// Each step of the HUD lookup is null-checked; the aim button, if found, gets a ResetAim
		// message.
		HUD hud = Setup.Instance.GetComponent<HUD>();
		if (hud != null)
		{
			GameObject hudObject = hud.HudObject;
			if (hudObject != null)
			{
				GameObject aim = EB.Util.GetObjectExactMatch(hudObject, "ButtonAim");
				if (aim != null)
				{
					aim.SendMessage("ResetAim");
				}
			}
		}
		
		Collider[] compsInChildren = GetComponentsInChildren<Collider>();
		foreach (Collider collider in compsInChildren)
		{
			collider.enabled = true;
		}
		
		// Unlike Close, Open does not null-check the player, so it needs LevelData to have one.
		Player player = LevelData.Instance.GetPlayer();
		player.SelectingWeapon = true;
	}
	
	public void Close()
	{
		isOpen = false;
		
		UIPanel[] panels = GetComponentsInChildren<UIPanel>();
		foreach (UIPanel panel in panels)
		{
			panel.enabled = false;
		}
		
		Collider[] compsInChildren = GetComponentsInChildren<Collider>();
		foreach (Collider collider in compsInChildren)
		{
			collider.enabled = false;
		}
		
		Player player = LevelData.Instance.GetPlayer();
		if (player != null)
		{
			player.SelectingWeapon = false;
		}

		receivingInput = false;

		EB.Sequence.Component.Activate(gameObject, "StoreWeaponInGameUI", typeof(SequenceEvent_OnScreenClosed));
	}

	/// <summary>
	/// Tile click handler. After the guards, it finds the tile's weapon by name in the arsenal's
	/// weapon list, because the player API takes the arsenal index. A usable weapon is equipped and
	/// the subscreen closes; otherwise the purchase popup opens. The select sound plays and input
	/// is blocked in every case that passes the guards, even when no name matched.
	/// </summary>
	void OnItemSelected(GameObject g)
	{
		if (!receivingInput)
			return;

		if (EBUI_TransitionManager.Instance.IsAnimating)
		{
			EB.Debug.LogWarning("Attempting to select a weapon while animating, early out!");
			return;
		}

		if (!initializedUiElements)
		{
			EB.Debug.LogWarning("Attempting to select a weapon before UI finished initializing");
			return;
		}

		Player player = LevelData.Instance.GetPlayer();
		
		WeaponUiItemInGame weaponUi = g.GetComponent<WeaponUiItemInGame>();
		if (weaponUi == null)
			return;
		
		string name = weaponUi.GetMetaData().name;
		int count = Arsenal.NumItems(InventoryItem.Category.Weapon);
		for (int i = 0; i < count; i++)
		{
			string weaponName = Arsenal.ItemName(InventoryItem.Category.Weapon, i);
			if (weaponName == name)
			{
				if (player.CanUseWeapon(i))
				{
					player.SelectWeapon(i);
					Exit();
				}
				else
				{
					BuyWeapon(weaponUi.GetMetaData());
				}
				
				break;
			}
		}
		
		AudioEmitter emitter = GetComponent<AudioEmitter>();
		if(emitter != null)
		{
			emitter.Play(_itemSelectAudio);
		}

		receivingInput = false;
	}

	/// <summary>
	/// Equips a weapon by name without the buy fallback; it does nothing if the player is missing
	/// or the weapon is still not usable.
	/// </summary>
	void SelectWeapon(InventoryDB.MetaData md)
	{		
		Player player = LevelData.Instance.GetPlayer();
		EB.Debug.Log("StoreWeaponInGameUI > SelectWeapon > " + md.name);
		if (player != null)
		{
			int count = Arsenal.NumItems(InventoryItem.Category.Weapon);
			for (int i = 0; i < count; i++)
			{
				string weaponName = Arsenal.ItemName(InventoryItem.Category.Weapon, i);
				if (weaponName == md.name && player.CanUseWeapon(i))
				{
					player.SelectWeapon(i);
					break;
				}
			}
		}
	}

	/// <summary>
	/// The popup is opened by name and must carry StorePurchaseWeaponUI; this screen is registered
	/// as its parent screen.
	/// </summary>
	void BuyWeapon(InventoryDB.MetaData metaData)
	{		
		// Open purchase ui prefab as a popup
		GameObject popup = ScreenManager.Instance.OpenPopup("StorePurchaseWeaponUI");
		StorePurchaseWeaponUI puchaseUI = popup.GetComponent<StorePurchaseWeaponUI>();
		puchaseUI.SetParameters(metaData.name, InventoryItem.Category.Weapon, true, ImpulseWeaponPurchaseUI.Mode.kNone, 0.0f );
		puchaseUI.SetParentScreen(this.gameObject);
	}
	
	/// <summary>
	/// Closes the popup, refreshes the tiles so the new ownership shows, then equips the bought
	/// weapon and leaves the subscreen.
	/// </summary>
	void OnPurchaseComplete(InventoryDB.MetaData metaData)
	{
		EB.Debug.Log("StoreWeaponInGameUI > OnPurchaseComplete > " + metaData.friendlyName);
		ScreenManager.Instance.ClosePopup("StorePurchaseWeaponUI");
		
		UpdateItems();
		SelectWeapon(metaData);
		
		Exit();
	}

	void OnClosePurchaseWeaponScreen()
	{
		EB.Debug.Log("StoreWeaponInGameUI > OnClosePurchaseWeaponScreen");
		// Reopens input after the popup closes without a purchase, undoing the block set by
		// OnItemSelected.
		receivingInput = true;
	}

	void OnInventoryUpdated()
	{
		EB.Debug.Log("INVENTORY UPDATE");
	}

	/// <summary>
	/// A weapon shows if it is owned, if unlock-all is on, or, outside SP, if it is unlocked;
	/// hidden items are then dropped unless they are owned and not named Empty. Example: an owned
	/// hidden weapon shows, but an unowned hidden one never does, even with unlock-all.
	/// </summary>
	bool ShouldShowItem(InventoryDB.MetaData md)
	{
		EB.Sparx.InventoryManager invManager = EB.Sparx.Hub.Instance.InventoryManager;
		
		bool shouldShow = false;

		bool owned = invManager.GetCount(md.name) > 0;

		shouldShow |= owned;
		
		shouldShow |= DebugSettings.UnlockAllWeapons;
		
		if (!isSP)
		{
			shouldShow |= !md.IsLocked;
		}

		shouldShow &= !md.IsHidden || (owned && md.name != "Empty");

		return shouldShow;
	}

	public void MakeFaster()
	{
		OptimizeGridPanel(true);
	}

	/// <summary>
	/// UpdateItems turns static widgets off before it changes any tiles.
	/// </summary>
	public void OptimizeGridPanel(bool enable)
	{
		EB.Debug.Log("MAKE FASTER "+enable);

		if(gridPanel)
		{
			gridPanel.widgetsAreStatic = enable;
			EB.Debug.Log("MAKE FASTER2 name "+gridPanel.name+enable);
		}
	}

	/// <summary>
	/// Items to remove are collected first because a dictionary cannot change while it is
	/// enumerated. The flag is also set when tiles are added; only then is the grid repositioned,
	/// the scroll reset and navigation shown for five or more weapons, so count-only updates keep
	/// the scroll position.
	/// </summary>
	void UpdateItems()
	{
		OptimizeGridPanel(false);

		// Remove items that should not be shown
		List<DisplayedItem> itemsToRemove = new List<DisplayedItem>();
		bool displayedItemRemoved = false;
		foreach (KeyValuePair<int, DisplayedItem> kvp in displayedItems)
		{
			if (!ShouldShowItem(kvp.Value.md))
			{
				itemsToRemove.Add(kvp.Value);
				displayedItemRemoved = true;
			}
		}
		foreach (DisplayedItem item in itemsToRemove)
		{
			// Unparenting takes the tile out of the grid at once, because Destroy only happens at
			// frame end; without it, Reposition below would still lay the tile out.
			item.go.transform.parent = null;
			Destroy(item.go);
			displayedItems.Remove(item.md.hash);
		}
		
		List<InventoryDB.MetaData> metaDataList = InventoryDB.GetCategoryList(InventoryItem.Category.Weapon);
		GameAttributes.GameModeType gameMode = GameAttributes.GetGameMode(GameAttributes.GetValue(GameAttributes.AttributeType.GameMode));
		bool tut = GameAttributes.IsAuxFlagSet(GameAttributes.AuxFlagsType.kTutorialOverride);

		// Add items that should show and are not displayed
		int i = 0;
		int numWeaponsShown = 0;
		foreach (InventoryDB.MetaData md in metaDataList)
		{			
			if (ShouldShowItem(md))
			{
				numWeaponsShown++;
				if (!displayedItems.ContainsKey(md.hash))
				{
					GameObject go = NGUITools.AddChild(grid.gameObject, itemPrefab);
					DisplayedItem dispItem = new DisplayedItem(md, go);
					dispItem.weaponUiItemInGame.staticPanelController = staticPanelController;
					displayedItems.Add(md.hash, dispItem);
					go.name = itemPrefab.name + string.Format(" ([{0}.0] {1})", i, metaDataList[i].friendlyName);
					dispItem.weaponUiItemInGame.SetMetaData(metaDataList[i], true, false);
					
					go.AddComponent<UIDragPanelContents>();
					UIEventListener.Get(go).onClick += OnItemSelected;
					// Tiles added while the screen is closed get their collider turned off, which
					// matches what Close did for existing tiles.
					if (!isOpen)
					{
						go.GetComponent<Collider>().enabled = false;
					}

					// Tutorial
					if(gameMode == GameAttributes.GameModeType.Tutorial || tut)
					{
						UITutorialArrow arrow = go.AddComponent<UITutorialArrow>();
						arrow.tutorialId = metaDataList[i].name;
						arrow.offset = new Vector3(grid.cellWidth/2, 120, -50);

						arrow = go.AddComponent<UITutorialArrow>();
						arrow.tutorialId = "GenericTutorialWeapon";
						arrow.offset = new Vector3(grid.cellWidth/2, 120, -50);

						TutorialHook item = go.AddComponent<TutorialHook>();
						item._tutorialId = metaDataList[i].name;
					}

					displayedItemRemoved = true;
				}
				else
				{
					// Existing tile: only its count and level are refreshed.
					int count = EB.Sparx.Hub.Instance.InventoryManager.GetCount(md.name);
					if (displayedItems[md.hash].weaponUiItemInGame.GetItemCount() != count)
					{
						displayedItems[md.hash].weaponUiItemInGame.SetItemCount(count);
					}
					displayedItems[md.hash].weaponUiItemInGame.SetItemLevel(md);
				}
			}
			i++;
		}

		if (displayedItemRemoved)
		{
			grid.Reposition();
			
			scrollBar.scrollValue = 0;
			scrollBar.ForceUpdate();

			EnableNavigation(numWeaponsShown >= 5);
		}
	}

	/// <summary>
	/// The parameterless overload refreshes the tiles and marks the weapons tutorial sequence as
	/// done.
	/// </summary>
	public void OnPurchaseComplete()
	{
		UpdateItems();

		Profile.Instance.MarkTutorialDone("sequence_tutorial_weapons");
	}

	public void OnUnlockComplete()
	{
		UpdateItems();
	}

	public void OnScrollRight()
	{
		if (!receivingInput)
			return;

		Fuckwank(pageScrollSize);
	}
	
	public void OnScrollLeft()
	{
		if (!receivingInput)
			return;

		Fuckwank(-pageScrollSize);
	}
	
	/// <summary>
	/// Pages the grid by deltaX with a spring. Momentum is cleared, the move is zeroed on axes the
	/// panel does not scroll, and the target is clamped so the clip window of half-width hw stays
	/// inside the content bounds. Example: clip width 680 (hw 340), bounds x 0..1500 and panel at x
	/// -1000; paging right targets -1680, so tx is 1680, and since 2020 &gt; 1500, tx becomes 1160
	/// and the target -1160.
	/// </summary>
	public void Fuckwank(float deltaX)
	{		
		UIDraggablePanel draggablePanel = grid.GetComponent<UIDraggablePanel>();
		
		Vector4 clip = draggablePanel.panel.clipRange;
		Transform t = draggablePanel.panel.cachedTransform;
		Vector3 pos = t.localPosition;
		pos.x += clip.x;
		pos.y += clip.y;
		pos = t.parent.TransformPoint(pos);
		
		draggablePanel.currentMomentum = Vector3.zero;
		Vector3 vector = Vector3.right * deltaX;

		if (draggablePanel.scale.x == 0f) vector.x = 0f;
		if (draggablePanel.scale.y == 0f) vector.y = 0f;
		if (draggablePanel.scale.z == 0f) vector.z = 0f;
		
		Bounds b = draggablePanel.bounds;
		float hw = clip.z * 0.5f;
		Vector3 target = t.localPosition - vector;
		float tx = -target.x;

		if (tx - hw < b.min.x)
		{
			tx = b.min.x + hw;
			target.x = -tx;
		}
		else if (tx + hw > b.max.x)
		{
			tx = b.max.x - hw;
			target.x = -tx;
		}
		
		SpringPanel.Begin(draggablePanel.gameObject, target, 8f);
	}
}
