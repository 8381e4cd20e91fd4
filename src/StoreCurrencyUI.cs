/*
 * Runs the currency store popup: it requests offers from the wallet manager, turns the returned
 * items into one row per offer on a scrolling grid, and runs the purchase, confirmation and result
 * popups. While a beginner sale is active, the layout is shifted to make room for a banner with a
 * live countdown. The catalog items of the offers are also collected so a rewards popup can list
 * them after a hard-currency purchase. The selected option is stored in chosenPurchaseOption when
 * an item is picked and cleared by whichever result handler runs, so results are only handled
 * while a purchase from this popup is pending.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class StoreCurrencyUI : PopupScript {
	
	private const string TitlePrefix = "ID_UI_CURRENCY_STORE_TITLE_";

	/// <summary>
	/// One row of the store, built from an offer; the grid item's StoreCurrencyInteractive holds
	/// it, and it is read back when the row's button is clicked.
	/// </summary>
	[System.Serializable] public class PurchaseOption {
		public int quantity;
		public string price;
		public CurrencyType currency;
		public string notes;
		public bool isBestOffer;
		public bool isPopular;
		public string name;
		public int iconIndex;
		public EB.IAP.Item offer;
	}

    public GameObject itemPrefab;
	private PurchaseOption chosenPurchaseOption;
	
	private TableHelperUI tableHelper;
	private bool dragging;
	private UIGrid grid;
	
	private UILabel beginnerSaleTimer;
	private UILabel beginnerSaleEndsIn;
	private UILabel beginnerSaleExpired;
	
	private bool bShowBeginnerSaleBanner = false;

	/// <summary>
	/// Setting this to true opens the blocking "loading" popup and setting it to false closes it if
	/// it is open; setting the value it already has does nothing, so repeated calls cannot stack
	/// popups.
	/// </summary>
	private bool _loading;
	private bool Loading {
		get { return _loading; }
		set {
			if (value == _loading) { return; }
			
			if (value) {
				ScreenManager.Instance.BlockingUI("ID_UI_TRANSACTION_TITLE", "ID_UI_LOADING");	
			} else if (ScreenManager.Instance.GetPopup("BlockingUI") != null) {
				ScreenManager.Instance.ClosePopup("BlockingUI");	
			}
			_loading = value;
		}
	}
	
	private CurrencyType _currencyType;
	/// <summary>
	/// Setting the type also sets the title label to the prefix plus the upper-cased enum name, for
	/// example Hard gives "ID_UI_CURRENCY_STORE_TITLE_HARD". The stored value also decides which
	/// offers OnOffersFetched keeps.
	/// </summary>
	public CurrencyType currencyType {
		set {
			_currencyType = value;			
			EB.UIUtils.SetLabelContents(gameObject, "LabelTitle", TitlePrefix + _currencyType.ToString().ToUpper());
		}
		get { return _currencyType; }
	}
	
	protected override void OnAwake() {
		tableHelper = gameObject.AddComponent<TableHelperUI>();
		// The visible count of 6 matches the threshold OnOffersFetched uses to show the scroll
		// arrows.
		tableHelper.SetMaxVisibleItems(6);
		tableHelper.SetDelta(2);
		grid = EB.Util.FindComponent<UIGrid>(gameObject);
		
		// Show beginner offer banner if applicable.
		GameObject beginnerSaleBanner = EB.Util.GetObjectExactMatch(gameObject, "BeginnerSaleBanner");
		if (Profile.Instance.HasBeginnerSaleStarted() &&
		    !Profile.Instance.HasBeginnerSaleExpired())
		{
			// Turn on banner.
			bShowBeginnerSaleBanner = true;
			beginnerSaleBanner.SetActive(true);
		
			GameObject noteLabel = EB.Util.GetObjectExactMatch(beginnerSaleBanner, "Note");
			beginnerSaleTimer = EB.Util.GetObjectExactMatch(noteLabel, "SaleTimer").GetComponent<UILabel>();
			beginnerSaleEndsIn = EB.Util.GetObjectExactMatch(noteLabel, "SaleEndsIn").GetComponent<UILabel>();
			beginnerSaleExpired = EB.Util.GetObjectExactMatch(noteLabel, "SaleExpired").GetComponent<UILabel>();
			beginnerSaleExpired.enabled = false;
			UITexture bannerChest = EB.Util.FindComponent<UITexture>(beginnerSaleBanner);
			// chestTexturePath is a field initializer, so it is already set when OnAwake runs even
			// though it is declared further down; the texture is released in
			// OnTransitionOutComplete.
			TexturePoolManager.Instance.LoadTexture(
				chestTexturePath,
				EB.SafeAction.Wrap<Texture2D>(this, (Texture2D t) =>
				{
					bannerChest.mainTexture = t;
					// The fixed 216 scale set below replaces the size that MakePixelPerfect gives
					// from the texture.
					bannerChest.MakePixelPerfect();
					Vector3 scale = bannerChest.transform.localScale;
					scale.x = 216;
					scale.y = 216;
					bannerChest.transform.localScale = scale;
				})
			);
		}
		else
		{
			beginnerSaleBanner.SetActive(false);
		}
	}

	private string chestTexturePath = "currency_ui/beginner_chest_2.png";

	protected override void OnStart() {
		base.OnStart();
		
		// These offsets are reversed exactly by RemoveBeginnerSaleBanner (popup down 20, bar,
		// background and close button up 110, background 110 taller), so the two must be changed
		// together.
		if (bShowBeginnerSaleBanner)
		{
			// Adjust currency and popup background positions.
			Vector3 pos = this.gameObject.transform.localPosition;
			pos.y -= 20;
			this.gameObject.transform.localPosition = pos;
			
			GameObject currencies = EB.Util.GetObjectExactMatch(this.gameObject, "CurrencyBar");
			pos = currencies.transform.localPosition;
			pos.y += 110;
			currencies.transform.localPosition = pos;
			
			GameObject background = EB.Util.GetObjectExactMatch(this.gameObject, "PopupBackground");
			pos = background.transform.localPosition;
			pos.y += 110;
			pos.z += 20;
			background.transform.localPosition = pos;
			
			pos = background.transform.localScale;
			pos.y += 110;
			background.transform.localScale = pos;
			
			// Adjust close button position.
			GameObject closeButton = EB.Util.GetObjectExactMatch(this.gameObject, "CloseButton");
			pos = closeButton.transform.localPosition;
			pos.y += 110;
			closeButton.transform.localPosition = pos;
		}

		// Request offers.
		Fetch();
	}

	/// <summary>
	/// Undoes the layout offsets that OnStart applied for the banner, then hides the banner.
	/// </summary>
	private void RemoveBeginnerSaleBanner()
	{
		// Restore currency and popup background positions.
		Vector3 pos = this.gameObject.transform.localPosition;
		pos.y += 20;
		this.gameObject.transform.localPosition = pos;
		
		GameObject currencies = EB.Util.GetObjectExactMatch(this.gameObject, "CurrencyBar");
		pos = currencies.transform.localPosition;
		pos.y -= 110;
		currencies.transform.localPosition = pos;
		
		GameObject background = EB.Util.GetObjectExactMatch(this.gameObject, "PopupBackground");
		pos = background.transform.localPosition;
		pos.y -= 110;
		pos.z -= 20;
		background.transform.localPosition = pos;
		
		pos = background.transform.localScale;
		pos.y -= 110;
		background.transform.localScale = pos;
		
		// Restore close button position.
		GameObject closeButton = EB.Util.GetObjectExactMatch(this.gameObject, "CloseButton");
		pos = closeButton.transform.localPosition;
		pos.y -= 110;
		closeButton.transform.localPosition = pos;	

		GameObject beginnerSaleBanner = EB.Util.GetObjectExactMatch(this.gameObject, "BeginnerSaleBanner");
		beginnerSaleBanner.SetActive(false);
	}
	
	protected override void OnUpdate()
	{
		// Once mouse button 0 is released after a drag, the table snaps to the item it is closest
		// to.
		if (dragging && !Input.GetMouseButton(0)) {
			tableHelper.CenterOnCurrentItem();
			dragging = false;
		}
		// Handles an offer result that arrived before the grid was found; see OnOffersFetched.
		if (reprocessResults) {
			reprocessResults = false;
			OnOffersFetched();
		}
		
		//check Beginner Sale time remaining
		if (bShowBeginnerSaleBanner)
		{
			int seconds = Profile.Instance.UpdateBeginnerSaleTimeRemaining();
			// When time runs out, the countdown labels are swapped for the expired label and the
			// flag is cleared so the timer stops updating. The layout offsets stay in place.
			if(seconds == 0 || Profile.Instance.HasBeginnerSaleExpired())
			{
				// Change text on banner.
				beginnerSaleEndsIn.enabled = false;
				beginnerSaleTimer.enabled = false;
				beginnerSaleExpired.enabled = true;
				bShowBeginnerSaleBanner = false;
			}
			else
			{
				beginnerSaleTimer.text = EB.Localizer.FormatTime(seconds, true);
			}
		}
	}
	
	/// <summary>
	/// forceFetch is passed on to the wallet manager; after a beginner-sale purchase it is true so
	/// the offer list is requested again.
	/// </summary>
	private void Fetch( bool forceFetch=false )
	{
		EB.Debug.Log(string.Format("[{0}] Requesting offers from server ...", Time.frameCount));
		Loading = true;
		EB.Sparx.Hub.Instance.WalletManager.FetchOffers(forceFetch);
	}

	/// <summary>
	/// Releases the chest texture loaded in OnAwake.
	/// </summary>
	protected override void OnTransitionOutComplete() {
		base.OnTransitionOutComplete();
		TexturePoolManager.Instance.ReleaseTexture(chestTexturePath);
	}

	private bool reprocessResults;
	
	/// <summary>
	/// Rebuilds the grid from the wallet manager's current Payouts. If no payouts are there, it
	/// returns before Loading is cleared, so the blocking popup stays up.
	/// </summary>
	private void OnOffersFetched() {
		
		// Layout has not executed yet.
		if (grid == null) {
			// The grid is not available yet, so processing is put off to the next OnUpdate.
			reprocessResults = true;
			return;
		}
		
		EB.Sparx.WalletManager wm = EB.Sparx.Hub.Instance.WalletManager;
		EB.IAP.Item[] payouts = wm.Payouts;
		
		EB.Debug.Log(string.Format("[{0}] Got callback with {1} offers.", Time.frameCount, payouts == null ? 0 : payouts.Length));
		
		if (payouts == null || payouts.Length<1) {
			EB.Debug.Log("Fetch failed ...");
			return;
		}
		
		Loading = false;
		
		List<PurchaseOption> newOptions = new List<PurchaseOption>();
		// The table is cleared before rows are added, so a refetch replaces rows instead of adding
		// to them.
		tableHelper.Clear();
		
        foreach (EB.IAP.Item offer in payouts) 
		{
			if (!offer.show)
			{
				continue;
			}
			
			// An offer is dropped if show is false. For Hard, it also needs info "visible" equal
			// to 1 and type IAP. For Soft, it needs type Payout. Any other currency type passes
			// with no type check.
			bool visible = EB.Dot.Integer("visible", offer.info, 0)==1;
			bool ignore = (_currencyType == CurrencyType.Hard && !visible); 

			if (ignore) {
				continue;
			}			
				
			switch (_currencyType) 
			{
			case CurrencyType.Hard: 
				if (offer.type != EB.IAP.ItemType.IAP) { continue; }
				break;
			case CurrencyType.Soft:
				if (offer.type != EB.IAP.ItemType.Payout) { continue; }
				break;
			}
	
			PurchaseOption option = new PurchaseOption();
			option.price = offer.localizedCost;
			option.currency = _currencyType;							
			option.quantity = offer.value;
			option.notes = EB.Dot.String("notes", offer.info, string.Empty);
			option.name = EB.Dot.String("longName", offer.info, string.Empty);
			option.offer = offer;
			// The "art" key picks the icon and is 1 when absent.
			option.iconIndex = EB.Dot.Integer("art", offer.info, 1);
			
            ArrayList itemsArray = EB.Dot.Array("catalogItems", offer.info, new ArrayList());
            if (Profile.Instance.HasBeginnerSaleStarted() &&
                !Profile.Instance.HasBeginnerSaleExpired())
            {
                // Each catalog item is matched to client metadata by server id first, then by
                // title. The Contains check keeps items from being added twice when offers are
                // fetched again, because this data is never cleared. ItemsMetadata and
                // beginnerSaleAmmoCount are always added together, so their indexes line up.
                for (int u = 0; u < itemsArray.Count; u++)
                {
                    Hashtable objectItem = itemsArray[u] as Hashtable;
                    int ItemServerid = 0;
                    int ItemServerCount = 0;
                    // If parsing fails, TryParse leaves the id or count at 0.
                    int.TryParse(objectItem["itemId"].ToString(),out ItemServerid);
                    int.TryParse(objectItem["numOfItems"].ToString(), out ItemServerCount);
                    string ITemServerTitle = objectItem["title"].ToString();
					Debug.LogError(ITemServerTitle);
                    InventoryDB.MetaData MClientItem = InventoryDB.GetMetaDataFromServerId(ItemServerid);
                    if (MClientItem != null)
                    {
						Debug.LogError(MClientItem.friendlyName);
                        if (!begginerSalePopupData.ItemsMetadata.Contains(MClientItem))
                        {
                            begginerSalePopupData.ItemsMetadata.Add(MClientItem);
                            begginerSalePopupData.beginnerSaleAmmoCount.Add(ItemServerCount);
                        }
                    }
                    else //coge el objeto a partir del nombre
                    {
                        string title = objectItem["title"].ToString();
                        if (title.Contains("@"))
                        {
                            // A title such as "rocket@5" splits into name "rocket" and count 5.
                            // The name becomes "Rocket", and any name containing "teleport"
                            // becomes "Teleport Grenade", before it is hashed for lookup.
                            // int.Parse throws if the text after '@' is not an integer.
                            string[] parts = title.Split(new char[] { '@' });
                            ItemServerCount = int.Parse(parts[1]);
                            string name = parts[0];
                            if (name.ToLower() == "rocket")
                            {
                                name = "Rocket";
                            }
                            else if (name.ToLower().Contains("teleport"))
                            {
                                name = "Teleport Grenade";
                            }
                            MClientItem = InventoryDB.GetMetaData(EB.Hash.StringHash(name));
                            if (MClientItem != null)
                            {
                                if (!begginerSalePopupData.ItemsMetadata.Contains(MClientItem))
                                {
                                    begginerSalePopupData.ItemsMetadata.Add(MClientItem);
                                    begginerSalePopupData.beginnerSaleAmmoCount.Add(ItemServerCount);
                                }
                            }
                        }
                    }
                }
            }

			bool isBestOffer = EB.Dot.Integer("value", offer.info, 0)==1;		
            option.isBestOffer = isBestOffer;

            bool isPopular = EB.Dot.Integer("popular", offer.info, 0)==1;
            option.isPopular = isPopular;
			newOptions.Add(option);

            GameObject storeCurrencyItem = NGUITools.AddChild(grid.gameObject, itemPrefab);
            // The row name holds its index, quantity and price, for example "[0] CurrencyOffer -
            // 100 for '$0.99'".
            storeCurrencyItem.name = string.Format("[{0}] {1} - {2} for '{3}'", newOptions.Count - 1, "CurrencyOffer", option.quantity, option.price);

            StoreCurrencyInteractive sc = EB.Util.FindComponent<StoreCurrencyInteractive>(storeCurrencyItem);
            sc.purchaseOption = option;

            tableHelper.AddItem(storeCurrencyItem);

			GameObject getMoreButton = EB.Util.GetObjectExactMatch(storeCurrencyItem, "GetMoreButton");
			ButtonScript buttonScript = getMoreButton.GetComponent<ButtonScript>();
			// The click handler receives the button, and OnItemSelected finds the offer through
			// the button's parent.
			buttonScript.onButtonClick += new ButtonScript.buttonEventHandler(OnItemSelected);
		}
       

		// The arrows appear only when there are more than the 6 rows the table helper shows at
		// once.
		EB.Util.GetObjectExactMatch(gameObject, "ArrowButtonLeft").SetActive(newOptions.Count > 6);
		EB.Util.GetObjectExactMatch(gameObject, "ArrowButtonRight").SetActive(newOptions.Count > 6);

		tableHelper.Reset();
		SpringPanel panel = grid.GetComponent<SpringPanel>();
		if(panel != null)
		{
			panel.target = new Vector3(0,0,0);
		}
		
		ScreenManager.Instance.FadeOut(null);
		// The background fade turned on here is turned off again in OnClosePopup.
		ScreenManager.Instance.EnableBgFade(true);

	}

    /// <summary>
    /// Filled in OnOffersFetched and given to the beginner-sale rewards popup after a hard-currency
    /// purchase.
    /// </summary>
    public BeginnerSaleRewardsUI.beginnerSaleData begginerSalePopupData = new BeginnerSaleRewardsUI.beginnerSaleData();





	/// <summary>
	/// Hard-currency offers go straight to the wallet purchase behind a blocking popup.
	/// Soft-currency offers first ask for confirmation, showing the amount received and the integer
	/// cost, and only the Left (yes) button goes on to buy.
	/// </summary>
	public void OnItemSelected(GameObject selectedItem) {		
		PurchaseOption option = EB.Util.FindComponent<StoreCurrencyInteractive>(selectedItem.transform.parent.gameObject).purchaseOption;
		EB.IAP.Item offer = option.offer;
		chosenPurchaseOption = option;
		if (option.currency == CurrencyType.Hard) {
			ScreenManager.Instance.BlockingUI("ID_UI_TRANSACTION_TITLE", "ID_UI_TRANSACTION_BODY");
			EB.Sparx.Hub.Instance.WalletManager.PurchaseOffer(offer);
		}
		else {
			string msg = EB.Localizer.Format("ID_UI_CURRENCY_PURCHASE_CONFIRM_DESC", offer.value, (int)offer.cost);
			
			// Instantiate other popup.
			ScreenManager.Instance.Confirmation(true, "ID_UI_CURRENCY_PURCHASE_CONFIRM_TILE", msg, "ID_UI_COMMON_YES", "ID_UI_COMMON_NO",
				EB.SafeAction.Wrap<ConfirmationDialogUI.ButtonIds> (this, (ConfirmationDialogUI.ButtonIds id) =>
					{
						if (id == ConfirmationDialogUI.ButtonIds.Left) {							
							PurchaseSoftWithHard(offer);	
						}
					}),
				true
				);
		}
	}

	private void PurchaseSoftWithHard(EB.IAP.Item offer) {
		ScreenManager.Instance.BlockingUI("ID_UI_TRANSACTION_TITLE", "ID_UI_TRANSACTION_BODY");
		
		WalletListener.Instance.PurchaseSoftWithHard(offer);
	}

	/// <summary>
	/// Does nothing unless a purchase from this popup is pending. For a hard-currency option
	/// costing more than the balance, it opens the insufficient-funds popup with the shortfall; a
	/// cost of 50 with a balance of 30 passes 20. Otherwise it shows the error, or the
	/// unknown-failure key when the error is null.
	/// </summary>
	private void OnOfferPurchaseFailed(string error) {
		if (chosenPurchaseOption == null) { return; }
		
		ScreenManager.Instance.ClosePopup("BlockingUI");
		int balance = EB.Sparx.Hub.Instance.WalletManager.Balance;
		
		EB.IAP.Item offer = chosenPurchaseOption.offer;
		
		if (chosenPurchaseOption.currency == CurrencyType.Hard && balance < chosenPurchaseOption.offer.cost) {
			GameObject popup = ScreenManager.Instance.OpenPopup("CurrencyInsufficientHardToBuySoftUI", true, true, false, true);			
			CurrencyInsufficientHardToBuySoftUI ui = EB.Util.FindComponent<CurrencyInsufficientHardToBuySoftUI>(popup);
			ui.SetParameters((int)offer.cost-balance, offer.value);
		}
		else {	
			string message = error ?? "ID_UI_TRANSACTION_FAILED_UNKOWN";
			string title = "ID_UI_TRANSACTION_FAILED_TITLE";
			
			ScreenManager.Instance.Confirmation(false, title, message, "ID_UI_COMMON_OK", string.Empty, null, true);					
		}
		
		chosenPurchaseOption = null;
	}
	
	/// <summary>
	/// During an active beginner sale, a hard-currency purchase opens the rewards popup with the
	/// collected sale items instead of the plain bought message.
	/// </summary>
	private void OnOfferPurchaseSucceeded() {
		if (chosenPurchaseOption == null) { return; }
		
		ScreenManager.Instance.ClosePopup("BlockingUI");
		EB.IAP.Item offer = chosenPurchaseOption.offer;
		bool isSoft = chosenPurchaseOption.currency == CurrencyType.Soft;
		
		if(!isSoft && Profile.Instance.HasBeginnerSaleStarted() &&
		    !Profile.Instance.HasBeginnerSaleExpired())
		{
            GameObject popup = ScreenManager.Instance.OpenPopup("BeginnerSaleRewardsUI", true, true, false, true);
            BeginnerSaleRewardsUI bs = popup.GetComponent<BeginnerSaleRewardsUI>();
            bs.SetParams(begginerSalePopupData, chosenPurchaseOption);
		}
		else
		{
            string msg = EB.Localizer.Format(isSoft ? "ID_UI_CURRENCY_BOUGHT_OFFER_SOFT" : "ID_UI_CURRENCY_BOUGHT_OFFER_HARD", offer.value);
			ScreenManager.Instance.Confirmation(false, "ID_UI_CURRENCY_BOUGHT_OFFER_TITLE", msg, "ID_UI_COMMON_OK", string.Empty, null, true);
		}
		
		// Mark Beginner Sale as expired and clean up UI if a hard-currency item was bought.
		if (!isSoft && bShowBeginnerSaleBanner)
		{
			// Expire sale and stop timer.
			Profile.Instance.ExpireBeginnerSale();
			
			RemoveBeginnerSaleBanner();
			bShowBeginnerSaleBanner = false;
			
			// Refresh offer list.
			Fetch( true );		
		}
		
		chosenPurchaseOption = null;
	}

    /// <summary>
    /// Opens the rewards popup for the first row of the grid without a purchase, then fetches
    /// offers again with force.
    /// </summary>
    public void OnDebugBeginnersSale()
    {
		GameObject popup = null;
		if(chosenPurchaseOption == null)
		{
			popup = EB.Util.GetObjectExactMatch(gameObject,"Grid").transform.GetChild(0).gameObject;
		}
        StoreCurrencyUI.PurchaseOption chosenItem = EB.Util.FindComponent<StoreCurrencyInteractive>(popup).purchaseOption;
        ScreenManager.Instance.ClosePopup("BlockingUI");

        GameObject popup2 = ScreenManager.Instance.OpenPopup("BeginnerSaleRewardsUI", true, true, false, true);
        BeginnerSaleRewardsUI bs = popup2.GetComponent<BeginnerSaleRewardsUI>();
        bs.SetParams(begginerSalePopupData, chosenItem);

        Fetch(true);

        chosenPurchaseOption = null;
	}
	
	private void OnOfferPurchaseCanceled() {
		if (chosenPurchaseOption == null) { return; }
		Debug.LogError("cierrra popup");
		ScreenManager.Instance.ClosePopup("BlockingUI");
		ScreenManager.Instance.Confirmation(false, "ID_UI_TRANSACTION_CANCELED_TITLE", "ID_UI_TRANSACTION_CANCELED_BODY", "ID_UI_COMMON_OK", string.Empty, null, true);
		
		chosenPurchaseOption = null;
	}
	
	private void OnClosePopup()
	{
        ScreenManager.Instance.EnableBgFade(false);
	}

	private void OnArrowLeft(GameObject caller) {
        tableHelper.OnScrollLeft();
	}

	private void OnArrowRight(GameObject caller) {
        tableHelper.OnScrollRight();
	}
	
}
