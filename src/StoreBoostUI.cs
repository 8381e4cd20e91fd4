/// <summary>
/// The out-of-game store screen listing the boosts the player owns, in a scrollable NGUI grid with
/// back and gacha buttons. Awake finds the grid, scroll bar and buttons, adds a TableHelperUI and
/// wires the handlers. Start and OnOpenPopup fill the grid through UpdateItemsFromOwned, which also
/// tints the background. The first Update resets the table and plays the intro transitions, and
/// _enableInput gates the drag, back and gacha handlers.
/// </summary>
public class StoreBoostUI : UnityEngine.MonoBehaviour
{
	/// <summary>
	/// Matches the value passed to SetMaxVisibleItems and the page-size check in
	/// UpdateItemsFromOwned, which use the literal 6.
	/// </summary>
	private const int itemsPerPage = 6;

	private bool initializedUiElements;

	public UnityEngine.GameObject itemPrefab;

	private TableHelperUI tableHelper;

	private UIGrid grid;

	private UIScrollBar scrollBar;

	private System.Collections.Generic.Dictionary<string, int> levelRangeNameToIndex = new System.Collections.Generic.Dictionary<string, int>();

	private bool dragging;

	private UnityEngine.GameObject scrollbar;

	private UnityEngine.GameObject buttonLeft;

	private UnityEngine.GameObject buttonRight;

	/// <summary>
	/// Sprites recoloured by UpdateBackgroundTint; Awake adds the BackgroundTinted sprite if that
	/// object exists.
	/// </summary>
	private System.Collections.Generic.List<UISprite> backgroundsToTint;

	/// <summary>
	/// Set only through EnableInput, which also toggles navigation and dragging.
	/// </summary>
	private bool _enableInput = true;

	private System.Collections.Generic.List<InventoryDB.MetaData> currentMetaDataList = new System.Collections.Generic.List<InventoryDB.MetaData>();

	public StoreBoostUI()
	{
	}

	private void Awake()
	{
		this.grid = EB.Util.GetObjectExactMatch(base.gameObject, "Grid").GetComponent<UIGrid>();
		this.tableHelper = base.gameObject.AddComponent<TableHelperUI>();
		this.tableHelper.SetMaxVisibleItems(6);
		this.tableHelper.SetDelta(2);
		this.scrollBar = EB.Util.GetObjectExactMatch(base.gameObject, "Scroll Bar").GetComponent<UIScrollBar>();
		UIEventListener uIEventListener = UIEventListener.Get(((UnityEngine.Component)this.scrollBar.background).gameObject);
		// Any drag over the scroll bar background marks a drag in progress; Update snaps to an
		// item once mouse button 0 is released.
		uIEventListener.onDrag = (UIEventListener.VectorDelegate)System.Delegate.Combine(uIEventListener.onDrag, new UIEventListener.VectorDelegate(this.DropTest));
		EB.Util.GetObjectExactMatch(base.gameObject, "BackButton").GetComponent<ButtonScript>().onButtonClick += new ButtonScript.buttonEventHandler(this.OnBack);
		EB.Util.GetObjectExactMatch(base.gameObject, "ButtonLootinator").GetComponent<ButtonScript>().onButtonClick += new ButtonScript.buttonEventHandler(this.OnLootinator);
		this.buttonLeft = EB.Util.GetObjectExactMatch(base.gameObject, "ButtonLeft");
		this.buttonRight = EB.Util.GetObjectExactMatch(base.gameObject, "ButtonRight");
		this.scrollbar = EB.Util.GetObjectExactMatch(base.gameObject, "Scroll Bar");
		this.backgroundsToTint = new System.Collections.Generic.List<UISprite>();
		UnityEngine.GameObject bgObj = EB.Util.GetObjectExactMatch(base.gameObject, "BackgroundTinted");
		this.InitBackgroundTint(bgObj);
	}

	private void Start()
	{
		this.UpdateItemsFromOwned();
	}

	private void InitBackgroundTint(UnityEngine.GameObject bgObj)
	{
		if (bgObj != null)
		{
			UISprite component = bgObj.GetComponent<UISprite>();
			if (component != null)
			{
				this.backgroundsToTint.Add(component);
			}
		}
	}

	public void EnableNavigation(bool enable)
	{
		NGUITools.SetActive(this.buttonLeft, enable);
		NGUITools.SetActive(this.buttonRight, enable);
		NGUITools.SetActive(this.scrollbar, enable);
	}

	public void DropTest(UnityEngine.GameObject v1, UnityEngine.Vector2 g1)
	{
		if (this._enableInput)
		{
			this.dragging = true;
		}
	}

	private void Update()
	{
		if (this.dragging && !UnityEngine.Input.GetMouseButton(0))
		{
			this.tableHelper.CenterOnCurrentItem();
			this.dragging = false;
		}
		// Runs once on the first frame, after Start has filled the grid, so the helper lays out
		// the rows before the intro transition plays.
		if (!this.initializedUiElements)
		{
			this.initializedUiElements = true;
			this.tableHelper.Reset();
			EBUI_TransitionManager.Instance.RunIntroTransitions(base.gameObject, null);
		}
	}

	public void OnExitToPrevious()
	{
		ScreenManager.Instance.ClosePopup();
	}

	private void OnBack(UnityEngine.GameObject caller)
	{
		if (this._enableInput)
		{
			// The popup is closed only after the outro transition completes, through its callback.
			EBUI_TransitionManager.Instance.RunOutroTransitions(base.gameObject, new EB.Action(this.OnExitToPrevious));
		}
	}

	private void OnLootinator(UnityEngine.GameObject caller)
	{
		if (this._enableInput)
		{
			EBUI_TransitionManager.Instance.RunOutroTransitions(base.gameObject, new EB.Action(this.OnExitToLootinator));
		}
	}

	private void OnExitToLootinator()
	{
		// Opens the gacha screen once the outro has finished.
		ScreenManager.Instance.OpenPopup("GachaUI", false, false, false, true);
	}

	private void OnOpenPopup()
	{
		this.UpdateItemsFromOwned();
		// The list is rebuilt first, so the intro runs over the new rows after the fade.
		ScreenManager.Instance.FadeOut(delegate
		{
			EBUI_TransitionManager.Instance.RunIntroTransitions(base.gameObject, null);
		});
	}

	/// <summary>
	/// Rebuilds the grid with one row for each catalogue boost whose prefab has a BoostItem and
	/// whose inventory count is above zero, adding a tutorial arrow keyed by the item name to each
	/// row.
	/// </summary>
	private void UpdateItemsFromOwned()
	{
		this.tableHelper.Clear();
		this.currentMetaDataList.Clear();
		System.Collections.Generic.List<InventoryDB.MetaData> categoryList = InventoryDB.GetCategoryList(InventoryItem.Category.Boost);
		foreach (InventoryDB.MetaData metaData in categoryList)
		{
			UnityEngine.GameObject gameObject = EB.Assets.Load(metaData.assetPrefabPath) as UnityEngine.GameObject;
			BoostItem boostItem = EB.Util.FindComponent<BoostItem>(gameObject);
			if (!(boostItem == null))
			{
				if (EB.Sparx.Hub.Instance.InventoryManager.GetCount(metaData.name) > 0)
				{
					UnityEngine.GameObject gameObject2 = NGUITools.AddChild(((UnityEngine.Component)this.grid).gameObject, this.itemPrefab);
					gameObject2.GetComponent<BoostUiItem>().SetMetaData(metaData);
					gameObject2.AddComponent<UIDragPanelContents>();
					this.tableHelper.AddItem(gameObject2);
					this.currentMetaDataList.Add(metaData);
					UITutorialArrow uitutorialArrow = gameObject2.AddComponent<UITutorialArrow>();
					uitutorialArrow.tutorialId = metaData.name;
					// The arrow sits 120 units above the row and 50 units toward the camera.
					uitutorialArrow.offset = UnityEngine.Vector3.up * 120f + UnityEngine.Vector3.back * 50f;
				}
			}
		}
		this.tableHelper.Reset();
		this.scrollBar.scrollValue = 0f;
		this.scrollBar.ForceUpdate();
		// With up to six owned boosts one page holds them all, so navigation is hidden; seven or
		// more show it.
		if (this.currentMetaDataList.Count <= 6)
		{
			this.EnableNavigation(false);
		}
		else
		{
			this.EnableNavigation(true);
		}
		this.UpdateBackgroundTint(true);
	}

	private void UpdateBackgroundTint(bool showOwned)
	{
		foreach (UISprite uiSprite in this.backgroundsToTint)
		{
			// true picks the owned tint, false the store tint.
			uiSprite.color = ((!showOwned) ? Tuning.Instance.ColorTint_Store : Tuning.Instance.ColorTint_Owned);
		}
	}

	private void OnInventoryUpdated()
	{
		System.Collections.Generic.List<UnityEngine.GameObject> itemList = this.tableHelper.GetItemList();
		for (int i = 0; i < itemList.Count; i++)
		{
			itemList[i].GetComponent<BoostUiItem>().Refresh();
		}
	}

	private void EnableInput(bool enable)
	{
		this._enableInput = enable;
		this.EnableNavigation(enable);
		((UnityEngine.Behaviour)EB.Util.FindComponent<UIDraggablePanel>(base.gameObject)).enabled = enable;
	}
}
