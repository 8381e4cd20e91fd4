/*
 * Drives the front-end weapon store. Five category tabs rebuild a grid of weapon tiles from owned
 * items or from a level range, and tapping a tile opens the purchase popup for it. Start wires up
 * the buttons, tabs and tint sprites; the first Update then checks the starting tab, resets the
 * table helper and plays the intro. currentMetaDataList keeps the same order as the table helper's
 * items, so a tile's index picks its metadata. _enableInput gates the tabs, back and clicks, and
 * tutorial callbacks load sequence prefabs or focus a given weapon.
 */
using UnityEngine;
using System.Collections.Generic;

public class StoreWeaponUI : MonoBehaviour {
	private bool initializedUiElements = false;

	private Dictionary<string, int> levelRangeNameToIndex = new Dictionary<string, int>();

	public InventoryUiItemFactory.LevelRange[] levelRanges;
	public GameObject itemPrefab;
	public AudioEvent _itemSelectAudio;

	public UILabel TitleLabel;

	private TableHelperUI tableHelper;
	private UIGrid grid;
	private UIScrollBar scrollBar;
	private bool dragging = false;
	/// <summary>
	/// Index of the last level range built; written by UpdateItemsFromLevel.
	/// </summary>
	private int currentLevel = 0;
	private GameObject scrollbar;
	private GameObject buttonLeft;
	private GameObject buttonRight;

	public bool startInStore;

	/// <summary>
	/// Metadata for each tile, in the order the tiles were added to tableHelper, so entry i matches
	/// item i of tableHelper.GetItemList().
	/// </summary>
	List<InventoryDB.MetaData> currentMetaDataList = new List<InventoryDB.MetaData>();

	// Background colour tints
	private List<UISprite> backgroundsToTint;
	/// <summary>
	/// True while the owned list is shown; it picks the background tint, and its negation is passed
	/// to the purchase popup.
	/// </summary>
	private bool _showingOwned = false;

	private bool _enableInput = true;

	// Use this for initialization
	void Start () {
		grid = EB.Util.GetObjectExactMatch(gameObject, "Grid").GetComponent<UIGrid>();

		// TableHelperUI is added at runtime, so the scene needs no setup for it.
		tableHelper = gameObject.AddComponent<TableHelperUI>();
		tableHelper.SetMaxVisibleItems(12);
		tableHelper.SetDelta(3);

		scrollBar = EB.Util.GetObjectExactMatch(gameObject, "Scroll Bar").GetComponent<UIScrollBar>();
		UIEventListener.Get(scrollBar.background.gameObject).onPress += OnScrollDrag;

		EB.Util.GetObjectExactMatch(gameObject, "BackButton").GetComponent<ButtonScript>().onButtonClick += OnBack;
		
		// Tab 0 shows owned items, tabs 1 to 3 show level ranges 1 to 3, and tab 4 shows level
		// range 0.
		EB.Util.GetObjectExactMatch(gameObject, "CheckboxCategoryTab0").GetComponentInChildren<TabButtonScript>().onTabSelected += OnTabSelect_0;
		EB.Util.GetObjectExactMatch(gameObject, "CheckboxCategoryTab1").GetComponentInChildren<TabButtonScript>().onTabSelected += OnTabSelect_1;
		EB.Util.GetObjectExactMatch(gameObject, "CheckboxCategoryTab2").GetComponentInChildren<TabButtonScript>().onTabSelected += OnTabSelect_2;
		EB.Util.GetObjectExactMatch(gameObject, "CheckboxCategoryTab3").GetComponentInChildren<TabButtonScript>().onTabSelected += OnTabSelect_3;
		EB.Util.GetObjectExactMatch(gameObject, "CheckboxCategoryTab4").GetComponentInChildren<TabButtonScript>().onTabSelected += OnTabSelect_4;

		buttonLeft = EB.Util.GetObjectExactMatch(gameObject, "ButtonLeft");
		buttonRight = EB.Util.GetObjectExactMatch(gameObject, "ButtonRight");
		scrollbar = EB.Util.GetObjectExactMatch(gameObject, "Scroll Bar");

		TitleLabel.text = EB.Localizer.GetString("ID_UI_STORE_WEAPONS");

		// Background colour tint setup
		backgroundsToTint = new List<UISprite>();
		GameObject go = EB.Util.GetObjectExactMatch(gameObject, "BackgroundTinted");
		InitBackgroundTint(go);
		// Each tab object found contributes its unselected background to the tint list.
		GameObject[] gos = EB.Util.GetObjects(gameObject, "CheckboxCategoryTab");
		foreach (GameObject t in gos)
		{
			GameObject unselectedTabObj = EB.Util.GetObjectExactMatch(t, "Unselected");
			go = EB.Util.GetObjectExactMatch(unselectedTabObj, "Background");
			InitBackgroundTint(go);
		}

		// Activate Sequences
		EB.Sequence.Component.Activate(gameObject, "StoreWeaponUI", typeof(SequenceEvent_OnScreenOpened));
	}

	void InitBackgroundTint(GameObject bgObj)
	{
		if (bgObj != null)
		{
			UISprite uiSprite = bgObj.GetComponent<UISprite>();
			if (uiSprite != null)
				backgroundsToTint.Add(uiSprite);
		}
	}

	public void EnableNavigiation(bool enable)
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
		// When the scrollbar is released, the table snaps to its current item.
		if (dragging && !Input.GetMouseButton(0))
		{
			tableHelper.CenterOnCurrentItem();
			dragging = false;
		}

		if (!initializedUiElements)
		{
			initializedUiElements = true;

			// The starting tab is chosen here: the owned tab unless startInStore is set, in which
			// case it is the first level tab.
			EB.Util.GetObjectExactMatch(gameObject, "CheckboxCategoryTab0").GetComponentInChildren<UICheckbox>().isChecked = !startInStore;
			EB.Util.GetObjectExactMatch(gameObject, "CheckboxCategoryTab1").GetComponentInChildren<UICheckbox>().isChecked = startInStore;

			tableHelper.Reset();

			EBUI_TransitionManager.Instance.RunIntroTransitions(gameObject, null);
		}
	}

	/// <summary>
	/// Spawns the buy tutorial sequence only until the profile marks it done.
	/// </summary>
	void DoBuyWeaponsTutorial()
	{
		if(Profile.Instance.IsTutorialDone("sequence_tutorial_weapons") == false)
		{
			Object item = EB.Assets.Load("Prefab_Sequences/sequence_tutorial_weapons");
			GameObject.Instantiate(item);
		}
	}

	void DoGoToAllTabTutorial()
	{
		// Runs only when the screen did not start in the store and neither weapons tutorial step
		// is done.
		if(startInStore == false && Profile.Instance.IsTutorialDone("sequence_tutorial_weapons") == false && Profile.Instance.IsTutorialDone("sequence_tutorial_weapons_mystuffintro") == false)
		{
			Object item = EB.Assets.Load("Prefab_Sequences/sequence_tutorial_weapons_mystuffintro");
			GameObject.Instantiate(item);
		}
	}
	
	public void OnExitToPrevious()
	{
		// View should be responsible for animating the Screen out, and when done notify the Controller that it is safe to close the screen
		ScreenManager.Instance.ClosePopup();
	}

	/// <summary>
	/// The exit waits for the outro animation; OnExitToPrevious closes the popup once the outro
	/// ends.
	/// </summary>
	void OnBack(GameObject caller)
	{
		// Play transition out, then call the actual exit after that animating
		if (_enableInput)
			EBUI_TransitionManager.Instance.RunOutroTransitions(gameObject,
				new EB.Action(this.OnExitToPrevious));
	}

	/// <summary>
	/// Finds the clicked tile's index in the helper's list and uses it to pick metadata from
	/// currentMetaDataList, which is filled in the same order. The tile's texture goes to the
	/// popup, and the sound plays even if the tile is not found.
	/// </summary>
	void OnItemSelected(GameObject g)
	{
		if (_enableInput)
		{
			List<GameObject> items = tableHelper.GetItemList();
			
			for (int i=0; i<items.Count; i++)
			{
				if (items[i] == g)
				{
					GameObject popup = ScreenManager.Instance.OpenPopup("StorePurchaseWeaponUI");
					popup.GetComponent<StorePurchaseWeaponUI>().SetParameters(currentMetaDataList[i], items[i].GetComponent<WeaponUiItemInGame>().image.mainTexture as Texture2D, !_showingOwned, ImpulseWeaponPurchaseUI.Mode.kNone, 0.0f);
					popup.GetComponent<StorePurchaseWeaponUI>().SetParentScreen(this.gameObject);
					break; // No need to keep iterating
				}
			}

			AudioEmitter emitter = GetComponent<AudioEmitter>();
			if(emitter != null)
			{
				Debug.Log("Playing select item audio ");
				emitter.Play(_itemSelectAudio);
			}
		}
	}

	public void OnTabSelect_0(GameObject g)
	{
		if (_enableInput)
		{
			DoGoToAllTabTutorial();
			
			UpdateItemsOwned();
		}
	}

	public void OnTabSelect_1(GameObject g)
	{
		if (_enableInput)
		{
			DoBuyWeaponsTutorial();
			
			UpdateItemsFromLevel(1);
		}
	}

	public void OnTabSelect_2(GameObject g)
	{
		if (_enableInput)
		{
			UpdateItemsFromLevel(2);
		}
	}

	public void OnTabSelect_3(GameObject g)
	{
		if (_enableInput)
		{
			UpdateItemsFromLevel(3);
		}
	}
	
	public void OnTabSelect_4(GameObject g)
	{
		if (_enableInput)
		{
			UpdateItemsFromLevel(0);
		}
	}

	/// <summary>
	/// Rebuilds the grid from weapons whose required level is within levelRanges[level] inclusive,
	/// that are paid or a championship reward, and that are not hidden, so levelRanges needs at
	/// least four entries. Example: with a range of 5..10, a paid weapon at level 10 is kept and a
	/// free non-reward one at level 7 is dropped. Navigation appears at seven or more tiles.
	/// </summary>
	void UpdateItemsFromLevel(int level)
	{
		_showingOwned = false;

		currentLevel = level;

		tableHelper.Clear();

		currentMetaDataList.Clear();

		List<InventoryDB.MetaData> metaDataList = InventoryDB.GetCategoryList(InventoryItem.Category.Weapon);

		int i = 0;
		
		GameObject itemToCenter = null;
		
		for (int j=0; j<metaDataList.Count; j++)
		{
			if (metaDataList[j].levelRequired >= levelRanges[level].min &&
			    metaDataList[j].levelRequired <= levelRanges[level].max)
			{
				if (!metaDataList[j].IsFree || metaDataList[j].isChampionshipTierReward)
				{
					if (metaDataList[j].IsHidden)
						continue;

					GameObject gItem = NGUITools.AddChild(grid.gameObject, itemPrefab);
					gItem.transform.localScale = Vector3.one;
					gItem.name = string.Format("{0}[{1}] {2}", itemPrefab, i, metaDataList[j].friendlyName);
					WeaponUiItemInGame item = gItem.GetComponent<WeaponUiItemInGame>();
					item.SetMetaData(metaDataList[j], false, false);
					
					gItem.AddComponent<UIDragPanelContents>();
					UIEventListener.Get(gItem).onClick += OnItemSelected;
					
					tableHelper.AddItem(gItem);

					currentMetaDataList.Add(metaDataList[j]);
					
					// i counts only the tiles added and is used in their names.
					i++;

					// Tutorial
					UITutorialArrow arrow = gItem.AddComponent<UITutorialArrow>();
					arrow.tutorialId = metaDataList[j].name;
					arrow.offset = (Vector3.up * 100.0f) + (Vector3.back * 50.0f);

					// Grab the item to center on
					if (metaDataList[j].IsLocked && 
						metaDataList[j].levelRequired == Profile.Instance.GetMaxItemUnlockLevel(InventoryItem.Category.Weapon)) 
					{							
						itemToCenter = gItem;
					}
				}
			}
		}

		tableHelper.Reset();

		if (itemToCenter != null && Profile.Instance.IsTutorialDone("sequence_tutorial_weapons"))
			EB.Coroutines.NextFrame( EB.SafeAction.Wrap(this, delegate{ tableHelper.CenterOnItem(itemToCenter); }) );

		scrollBar.scrollValue = 0;
		scrollBar.ForceUpdate();

		if (currentMetaDataList.Count < 7)
		{
			EnableNavigiation(false);
		}
		else
		{
			EnableNavigiation(true);
		}
		
		UpdateBackgroundTint(false);
	}

	// Background colour tints
	private void UpdateBackgroundTint(bool showOwned)
	{
		foreach (UISprite sprite in backgroundsToTint)
			sprite.color = showOwned ? Tuning.Instance.ColorTint_Owned : Tuning.Instance.ColorTint_Store;
	}

	/// <summary>
	/// Rebuilds the grid from weapons whose inventory count is above zero. Among the locked ones,
	/// it keeps the tile whose required level is nearest the profile level, and the first wins a
	/// tie. Example: at profile level 8, locked weapons at levels 5 and 11 are each 3 away, so the
	/// one at level 5, found first, is centred.
	/// </summary>
	void UpdateItemsOwned()
	{
		// Background tint
		_showingOwned = true;
		
		tableHelper.Clear();

		currentMetaDataList.Clear();

		List<InventoryDB.MetaData> metaDataList = InventoryDB.GetCategoryList(InventoryItem.Category.Weapon);

		int nearLevelWeapon = -1;
		int nearLevelDist = int.MaxValue;
		int i = 0;
		for (int j=0; j<metaDataList.Count; j++)
		{
			if (EB.Sparx.Hub.Instance.InventoryManager.GetCount(metaDataList[j].name) > 0)
			{
				GameObject gItem = NGUITools.AddChild(grid.gameObject, itemPrefab);
				gItem.name = string.Format("{0}[{1}] {2}", itemPrefab, i, metaDataList[j].friendlyName);
				WeaponUiItemInGame item = gItem.GetComponent<WeaponUiItemInGame>();
				item.SetMetaData(metaDataList[j], true, true);

				gItem.AddComponent<UIDragPanelContents>();
				UIEventListener.Get(gItem).onClick += OnItemSelected;

				tableHelper.AddItem(gItem);

				currentMetaDataList.Add(metaDataList[j]);

				i++;

				// Tutorial
				UITutorialArrow arrow = gItem.AddComponent<UITutorialArrow>();
				arrow.tutorialId = metaDataList[j].name;
				arrow.offset = (Vector3.up * 120.0f) + (Vector3.back * 50.0f);

				// Find out what the closest level weapon is
				if (metaDataList[j].IsLocked)
				{
					int wlvl = metaDataList[j].levelRequired;
					int dist = Mathf.Abs(wlvl - Profile.Instance.Level);
					if (dist < nearLevelDist)
					{
						nearLevelDist = dist;
						// i was already incremented, so the tile just added is at i - 1.
						nearLevelWeapon = i - 1;
					}
				}
			}
		}

		tableHelper.Reset();
		
		if (nearLevelWeapon != -1)
		{
			List<GameObject> items = tableHelper.GetItemList();
			if (items != null && items.Count > nearLevelWeapon)
			{
				tableHelper.CenterOnItem(items[nearLevelWeapon]);
			}
		}

		scrollBar.scrollValue = 0;
		scrollBar.ForceUpdate();

		if (currentMetaDataList.Count < 7)
		{
			EnableNavigiation(false);
		}
		else
		{
			EnableNavigiation(true);
		}

		UpdateBackgroundTint(true);
	}

	public void OnPurchaseComplete()
	{
	}
	
	/// <summary>
	/// Each tile refreshes itself; the tile list is not rebuilt here, so the set of tiles shown
	/// stays the same.
	/// </summary>
	void OnInventoryUpdated()
	{
		List<GameObject> items = tableHelper.GetItemList();
		for (int i=0; i<items.Count; i++)
		{
			items[i].GetComponent<WeaponUiItemInGame>().Refresh();
		}
	}

	public void OnUnlockComplete()
	{
		OnInventoryUpdated();
	}

	/// <summary>
	/// Also turns off the draggable panel, so the grid cannot scroll while input is off.
	/// </summary>
	void EnableInput(bool enable)
	{
		_enableInput = enable;
		EnableNavigiation(enable);
		EB.Util.FindComponent<UIDraggablePanel>(gameObject).enabled = enable;
	}

	// Callbacks

	void OnFETutorialTabSelect_1()
	{
		// Tutorial version of tab 1: it ignores _enableInput and builds level range 0, not range
		// 1.
		DoBuyWeaponsTutorial();
		
		UpdateItemsFromLevel(0);
	}

	/// <summary>
	/// Centres on the first tile with the tutorial weapon's name; nothing happens if that weapon is
	/// not in the current list.
	/// </summary>
	void OnFETutorialCentreOnWeapon()
	{
		List<GameObject> items = tableHelper.GetItemList();
		for (int i = 0; i < items.Count; ++i)
		{
			if (items[i].GetComponent<WeaponUiItemInGame>().GetMetaData().name == "Mo' Betta Rocket")
			{
				tableHelper.CenterOnItem(items[i]);
				break;
			}
		}
	}

	/// <summary>
	/// Opens the purchase popup for the tutorial weapon in buy mode on any tab, using the tile's
	/// index into currentMetaDataList.
	/// </summary>
	void OnFETutorialSelectWeapon()
	{
		List<GameObject> items = tableHelper.GetItemList();
		for (int i=0; i<items.Count; i++)
		{
			WeaponUiItemInGame ui = items[i].GetComponent<WeaponUiItemInGame>();
			if (ui.GetMetaData().name == "Mo' Betta Rocket")
			{
				GameObject popup = ScreenManager.Instance.OpenPopup("StorePurchaseWeaponUI");
				popup.GetComponent<StorePurchaseWeaponUI>().SetParameters(currentMetaDataList[i], ui.image.mainTexture as Texture2D, true, ImpulseWeaponPurchaseUI.Mode.kNone, 0.0f);
				popup.GetComponent<StorePurchaseWeaponUI>().SetParentScreen(this.gameObject);
				break; // No need to keep iterating
			}
		}
	}
}
