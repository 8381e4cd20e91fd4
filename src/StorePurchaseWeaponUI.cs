/*
 * Drives the popup that lets the player buy or unlock one store item, paying with soft or hard
 * currency. SetParameters must run first: it stores the item metadata, sale mode, discount and
 * whether buying is allowed, then UpdateContents and SetupLock build labels, buttons and the
 * padlock from those fields. A button press clears any game pause, shows a blocking popup and goes
 * one of two ways. Unlocks debit currency and then run the UnlockTransaction coroutine. Purchases
 * go to InventoryListener, which reports back through OnTransactionComplete. Both paths record the
 * currency used in purchaseType, so the later steps know which was spent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB;
using Sequence = EB.Sequence;

public class StorePurchaseWeaponUI : PopupScript
{
	/// <summary>
	/// Set only by SetParameters; every cost, label and transaction method reads it, so none of
	/// them can run before SetParameters.
	/// </summary>
	private InventoryDB.MetaData itemMetaData;
	/// <summary>
	/// Recorded when a transaction starts, because the result arrives later in UnlockTransaction or
	/// OnTransactionComplete and they must know which currency was spent.
	/// </summary>
	private CurrencyType purchaseType;
	/// <summary>
	/// Fraction taken off the base cost; 0 leaves the price unchanged.
	/// </summary>
	private float discountPercentage;
	
	/// <summary>
	/// kRevenge swaps in the revenge costs and quantity, and makes the item count as unlocked.
	/// </summary>
	private ImpulseWeaponPurchaseUI.Mode saleMode = ImpulseWeaponPurchaseUI.Mode.kNone;
	
	private bool allowPurchase = true;
	
	/// <summary>
	/// When false, both purchase buttons and Close do nothing.
	/// </summary>
	private bool _enableInput = true;
	
	private SmoothMoves.BoneAnimation boneAnim;
	private ParticleSystem unlockFx;
	
	private GameObject bgHolder;
	/// <summary>
	/// Keyed by tile object name so the tiles can later be rescaled from their original size.
	/// </summary>
	private Dictionary<string, Vector3> bgOriginalScales = new Dictionary<string, Vector3>();
	
	/// <summary>
	/// Starts at -1 so the first Update writes the label, unless the balance itself is -1.
	/// </summary>
	private int _rivetsValue = -1;
	private int _gearsValue = -1;
	
	
	protected override void OnAwake()
	{
		// Opening the popup clears any game pause, with the same check as CheckAndUnpause.
		if((LevelData.Instance != null) && (LevelData.Instance.PauseGame == true))
		{
			LevelData.Instance.PauseGame = false;
		}
		
		base.OnAwake();
	
		GameObject obj = EB.Util.GetObjectExactMatch(gameObject, "ButtonHardCurrency");
		ButtonScript junk = EB.Util.FindComponent<ButtonScript>(obj);
		junk.onButtonClick += OnPurchaseWithHard;
		
		obj = EB.Util.GetObjectExactMatch(gameObject, "ButtonSoftCurrency");
		junk = EB.Util.FindComponent<ButtonScript>(obj);
		junk.onButtonClick += OnPurchaseWithSoft;
		
		GameObject padlock_obj = EB.Util.GetObjectExactMatch(gameObject, "padlock_item");
		boneAnim = padlock_obj.GetComponentInChildren<SmoothMoves.BoneAnimation>();
		
		GameObject fx_obj = EB.Util.GetObjectExactMatch(gameObject, "fx_padlock");
		unlockFx = fx_obj.GetComponent<ParticleSystem>();
		
		obj = EB.Util.GetObjectExactMatch(gameObject, "ButtonFree");
		
		UILabel label = EB.Util.FindComponent<UILabel>(obj);
		
		// The free button gets its localization key here and stays hidden until RunTutorial shows
		// it.
		label.text = "ID_UI_PART_UPGRADE_FREE";
		
		NGUITools.SetActive(obj, false);
		
		// Store original tile scales
		bgHolder = EB.Util.GetObjectExactMatch(gameObject, "BackgroundTileHolder");
		UISprite[] tiles = bgHolder.GetComponentsInChildren<UISprite>();
		foreach(UISprite lol in tiles)
		{
			// Dictionary.Add throws if two tiles under the holder share a name.
			bgOriginalScales.Add(lol.gameObject.name, lol.transform.localScale);
		}
	}
	
	protected override void OnStart()
	{
		//Send intro event
		base.OnStart();
		Sequence.Component.Activate(gameObject, "StorePurchaseWeaponUI", typeof(SequenceEvent_OnScreenStarted));
	}
	
	public void Destroy()
	{
		// Only turns off the background fade; nothing else is torn down here.
		ScreenManager.Instance.EnableBgFade(false);
	}
	
	/// <summary>
	/// The order matters: the fields are stored first, because UpdateContents and SetupLock read
	/// them.
	/// </summary>
	public void SetParameters(
		InventoryDB.MetaData metadata,
		Texture2D itemTexture,
		bool allowSale,
		ImpulseWeaponPurchaseUI.Mode mode = ImpulseWeaponPurchaseUI.Mode.kNone,
		float discountPercentage = 0.0f)
	{
		// Init vars from metadata
		itemMetaData = metadata;
		this.discountPercentage = discountPercentage;
		this.saleMode = mode;
		allowPurchase = allowSale;
		
		//Loading weapon texture
		GameObject obj = EB.Util.GetObjectExactMatch(gameObject, "ItemTexture");
		if (obj != null) 
		{
			UITexture tex = obj.GetComponentInChildren<UITexture>();
			tex.mainTexture = itemTexture;
		}
		
		// Update display
		UpdateContents();
		
		//Setup Lock
		SetupLock();
	}
	
	public void SetParameters(
		string itemName,
		InventoryItem.Category cat,
		bool allowSale,
		ImpulseWeaponPurchaseUI.Mode mode = ImpulseWeaponPurchaseUI.Mode.kNone,
		float discountPercentage = 0.0f)
	{
		// The display fills in only once the texture pool delivers the texture; if no metadata
		// matches the hashed name, nothing is set up.
		InventoryItem meta = Arsenal.InventoryItemWithName(cat, itemName);
		InventoryDB.MetaData data = InventoryDB.GetMetaData(Hash.StringHash(itemName));
		
		if(data != null)
			TexturePoolManager.Instance.LoadTexture(meta.uiTexturePath, EB.SafeAction.Wrap<Texture2D>(this, delegate(Texture2D texture) {
				SetParameters(data, texture, allowSale, mode, discountPercentage);
			}));
	}
	
	protected override void OnTransitionInComplete()
	{
		base.OnTransitionInComplete();
		Sequence.Component.Activate(gameObject, "StorePurchaseWeaponUI", typeof(SequenceEvent_OnScreenOpened));
	}

	protected override void OnTransitionOutComplete()
	{
		ScreenManager.Instance.EnableBgFade(false);
		base.OnTransitionOutComplete();
		Sequence.Component.Activate(gameObject, "StorePurchaseWeaponUI", typeof(SequenceEvent_OnScreenClosed));
	}
	
	private int BaseSoftCost()
	{
		// Precedence is revenge price, then unlock price for a locked item, then the normal price;
		// BaseHardCost follows the same order.
		if(saleMode == ImpulseWeaponPurchaseUI.Mode.kRevenge)
		{
			return itemMetaData.revengeSaleSoftCost;
		}
		else if(IsItemLocked)
		{
			return itemMetaData.unlockSoftCost;
		}
		else
		{
			return itemMetaData.softCost;
		}
	}
	
	private int BaseHardCost()
	{
		if(saleMode == ImpulseWeaponPurchaseUI.Mode.kRevenge)
		{
			return itemMetaData.revengeSaleHardCost;
		}
		else if(IsItemLocked)
		{
			return itemMetaData.unlockHardCost;
		}
		else
		{
			return itemMetaData.hardCost;
		}
	}
	
	private int DiscountedHardCost()
	{
		// Rounds up: a base of 99 with a discount of 0.25 gives 74.25, which becomes 75.
		return Mathf.CeilToInt(BaseHardCost() * (1 - discountPercentage));
	}
	
	private int DiscountedSoftCost()
	{
		return Mathf.CeilToInt(BaseSoftCost() * (1 - discountPercentage));
	}
	
	private bool IsItemLocked
	{
		// A revenge sale never counts as locked, even when the metadata says it is.
		get { return itemMetaData.IsLocked && (saleMode != ImpulseWeaponPurchaseUI.Mode.kRevenge); }
	}
	
	private void UpdateContents()
	{
		//Set name, desciption and equipped count
		UIUtils.SetLabelContents(gameObject, "ItemName", itemMetaData.friendlyName);
		UIUtils.SetLabelContents(gameObject, "ItemDescription", itemMetaData.description);
		UIUtils.SetLabelContents(gameObject, "Count", EB.Sparx.Hub.Instance.InventoryManager.GetCount(itemMetaData.name).ToString());
		
		bool hasEnoughSoft = true;
		
		// When purchasing is not allowed, the else branch hides the price panels, the currency bar
		// and the divider line, and shrinks the background.
		if (allowPurchase)
		{
			//Update button text
			if (IsItemLocked)
			{
				// Championship rewards show a star requirement instead of prices, and
				// hasEnoughSoft stays true.
				if(itemMetaData.isChampionshipTierReward)
				{
					//Show championship prereq
					EB.Util.GetObjectExactMatch(gameObject, "ChampionshipPanel").SetActive(true);
					EB.Util.GetObjectExactMatch(gameObject, "RegularPanel").SetActive(false);
					int numStars = ChampionshipData.RewardTiers.GetTierWithWeapon(itemMetaData.name).NumStars;
					UIUtils.SetLabelContents(gameObject, "ChampionshipPanel", EB.Localizer.Format("ID_UI_PURCHASE_PREREQ_CHAMPIONSHIP_DESC", numStars));
				}
				else
				{
					//No prereq
					EB.Util.GetObjectExactMatch(gameObject, "ChampionshipPanel").SetActive(false);
					EB.Util.GetObjectExactMatch(gameObject, "RegularPanel").SetActive(true);
					UIUtils.SetLabelContents(gameObject, "Action", (itemMetaData.ItemCategory == InventoryItem.Category.Boost) ? "ID_UI_PURCHASE_UNLOCK_FREE_BUNDLE" : "ID_UI_PURCHASE_UNLOCK_FREE_BOOST");
					
					UIUtils.SetLabelContents(gameObject, "ButtonSoftCurrency", DiscountedSoftCost());
					UIUtils.SetLabelContents(gameObject, "ButtonHardCurrency", DiscountedHardCost());
					
					// Only the button's look depends on this; OnPurchaseWithSoft checks the
					// balance again.
					if (DiscountedSoftCost() > Profile.Instance.SoftCurrency)
					{
						hasEnoughSoft = false;
					}
					
					UIUtils.SetLabelContents(gameObject, "LabelPrereq", string.Empty);
				}
			}
			else
			{
				//Not locked item
				EB.Util.GetObjectExactMatch(gameObject, "ChampionshipPanel").SetActive(false);
				EB.Util.GetObjectExactMatch(gameObject, "RegularPanel").SetActive(true);

				UIUtils.SetLabelContents(gameObject, "Action", EB.Localizer.Format("ID_UI_PURCHASE_BUY_N", itemMetaData.quantity));
				UIUtils.SetLabelContents(gameObject, "ButtonSoftCurrency", DiscountedSoftCost());
				UIUtils.SetLabelContents(gameObject, "ButtonHardCurrency", DiscountedHardCost());
				UIUtils.SetLabelContents(gameObject, "LabelPrereq", string.Empty);
				
				if (DiscountedSoftCost() > Profile.Instance.SoftCurrency)
				{
					hasEnoughSoft = false;
				}
			}
			
			// Center hard currency label in its button
			GameObject rivet_btn = EB.Util.GetObjectExactMatch(gameObject, "ButtonHardCurrency");
			UIUtils.CenterSpriteAndLabel(rivet_btn, "SpriteIcon", "LabelAmount");
	
			// Hide the soft currency button if the cost is zero or higher than threshold.
			GameObject gear_btn = EB.Util.GetObjectExactMatch(gameObject, "ButtonSoftCurrency");
			// A zero or very high soft price hides the gear button and moves the rivet button to x
			// = 0, so it sits alone in the center.
			if ( DiscountedSoftCost() == 0 || DiscountedSoftCost() >= Tuning.Instance.HiddenSoftCostThreshold)
			{
				//Hide it
				gear_btn.SetActive(false);
				
				// Shift the hard currency button to the center
				Vector3 pos = rivet_btn.transform.localPosition;
				pos.x = 0;
				rivet_btn.transform.localPosition = pos;
				
				//Hide divider
				NGUITools.SetActive(EB.Util.GetObjectExactMatch(gameObject, "ItemSeparator"), false);
	
			}
			else
			{
				// Center soft currency label in its button
				UIUtils.CenterSpriteAndLabel(gear_btn, "SpriteIcon", "LabelAmount");
				
				//Update soft currency button alpha
				float alpha = 1.0f;
				// Too little soft currency dims the button background to 0.3 alpha; the button can
				// still be pressed.
				if (!hasEnoughSoft)
				{
					alpha = 0.3f;
				}
				
				GameObject gearBG = EB.Util.GetObjectExactMatch(gear_btn, "Background");
				UISprite bgComp = gearBG.GetComponent<UISprite>();
				bgComp.alpha = alpha;				
			}
		}
		else
		{
			//Show nothing
			EB.Util.GetObjectExactMatch(gameObject, "RegularPanel").SetActive(false);
			EB.Util.GetObjectExactMatch(gameObject, "ChampionshipPanel").SetActive(false);
			EB.Util.GetObjectExactMatch(gameObject, "SpriteLine").SetActive(false);
			EB.Util.GetObjectExactMatch(gameObject, "CurrencyBar").SetActive(false);
			// Inherited flag, cleared along with hiding the CurrencyBar object.
			showCurrencyBar = false;
			
			// Move the background down so it looks OK
			UISprite[] tiles = bgHolder.GetComponentsInChildren<UISprite>();
			foreach(UISprite sprite in tiles)
			{
				// Each tile's y scale drops by 147 from its stored original, so repeated calls do
				// not shrink it further.
				sprite.transform.localScale = bgOriginalScales[sprite.gameObject.name] - new Vector3(0, 147, 0);
			}
		}
	}
	
	private void SetupLock()
	{
		GameObject lockObj = EB.Util.GetObjectExactMatch(gameObject, "Lock");
		// The lock and padlock are shown only while IsItemLocked holds; RemoveUnlockFader hides
		// them after an unlock.
		NGUITools.SetActive(lockObj, IsItemLocked);
		GameObject padlock_obj = EB.Util.GetObjectExactMatch(gameObject, "padlock_item");
		NGUITools.SetActive(padlock_obj, IsItemLocked);
	}
	
	//
	// Callbacks
	//
	private void OnPurchaseWithHard(GameObject caller)
	{
		if(_enableInput)
		{
			CheckAndUnpause();
			
			if(IsItemLocked)
			{
				// The hard path has no local balance check; the debit or purchase callback reports
				// failure.
				UnlockItem(CurrencyType.Hard, DiscountedHardCost());
			}
			else
			{
				PurchaseItem(CurrencyType.Hard, DiscountedHardCost());
			}
		}
	}
	
	protected override void Close(GameObject caller)
	{
		if(_enableInput)
		{
			CheckAndUnpause();
			
			base.Close(caller);
			// DontRequireReceiver lets a parent screen without that handler ignore the message.
			parentScreen.SendMessage("OnClosePurchaseWeaponScreen", SendMessageOptions.DontRequireReceiver);
		}
	}
	
	private void CheckAndUnpause()
	{
		if((LevelData.Instance != null) && (LevelData.Instance.PauseGame == true))
		{
			LevelData.Instance.PauseGame = false;
		}
	}
	
	private void OnPurchaseWithSoft(GameObject caller)
	{
		if(_enableInput)
		{
			CheckAndUnpause();
			
			int softCost = DiscountedSoftCost();
		
			// If the balance is too low, nothing happens here: no popup and no transaction.
			if (softCost <= Profile.Instance.SoftCurrency)
			{
				if(IsItemLocked)
				{
					UnlockItem(CurrencyType.Soft, softCost);
				}
				else
				{
					PurchaseItem(CurrencyType.Soft, softCost);
				}
			}
		}
	}
	
	private void UnlockItem(CurrencyType currencyType, int cost)
	{
		EB.Debug.Log("Unlock " + itemMetaData.name + " for " + cost + " " + currencyType.ToString() + " currency ...");
		
		// This blocking popup stays open until UnlockTransaction, InsufficientCurrency or
		// OnTransactionComplete closes it.
		BlockingUI popup = ScreenManager.Instance.OpenPopup("BlockingUI", true, true).GetComponent<BlockingUI>();
		popup.SetText("ID_UI_TRANSACTION_TITLE", "ID_UI_TRANSACTION_BODY");

		string itemType = itemMetaData.ItemCategory == InventoryItem.Category.Boost ? "boost" : "weapon";
		
		purchaseType = currencyType;
		
		if (currencyType == CurrencyType.Hard)
		{
			// Debit answers asynchronously; on success the unlock coroutine is started by name,
			// and otherwise the insufficient-currency popup opens.
			WalletListener.Instance.Debit(cost, "unlock: "+itemMetaData.name, EB.SafeAction.Wrap<bool>(this, (success) => {
				if (success) {
					Telemetry.Event("spend_hard", cost);
					Telemetry.Event("spend_hard_src/unlock_" + itemType, cost);
					StartCoroutine("UnlockTransaction");
				} else {
					InsufficientCurrency(currencyType, cost);
				}
			}));
		} 
		else
		{
			// Soft currency is removed locally and synchronously before the unlock coroutine
			// starts.
			if(Profile.Instance.RemoveSoftCurrency(cost))
			{
				Telemetry.Event("spend_soft", cost);
				Telemetry.Event("spend_soft_src/unlock_" + itemType, cost);
				StartCoroutine("UnlockTransaction");
			}
			else
			{
				InsufficientCurrency(currencyType, cost);
			}
		}
	}
	
	private IEnumerator UnlockTransaction()
	{
		// Waits for the unlock to finish before sending telemetry and changing visuals.
		yield return UnlocksManager.Instance.Unlock(itemMetaData.name);

		string src = itemMetaData.ItemCategory == InventoryItem.Category.Boost ? "boost" : "weapon";
		
		Telemetry.Event("unlock/"+itemMetaData.name, itemMetaData.quantity);
		Telemetry.Event("unlock_"+src, 1);

		if (purchaseType == CurrencyType.Hard) {
			Telemetry.Event("unlock_hard/"+itemMetaData.name, itemMetaData.quantity);
		} else {
			Telemetry.Event("unlock_soft/"+itemMetaData.name, itemMetaData.quantity);
		}
		
		Telemetry.Flush(); // always flush after transaction complete

		// Unlock padlock visuals
		if (boneAnim != null) 
		{
			// The clamp animation plays, and RemoveUnlockFader later hides the lock objects.
			boneAnim.Play("padlock_open_clamp");
			StartCoroutine("RemoveUnlockFader");
		}
		
		if (unlockFx != null)
		{
			unlockFx.Play();
		}
		
		ScreenManager.Instance.ClosePopup("BlockingUI");
		
		// After the unlock, the item's quantity is added to the inventory, then the contents are
		// refreshed.
		EB.Sparx.Hub.Instance.InventoryManager.AddItem(itemMetaData.name, itemMetaData.quantity);
		
		Profile.Instance.SetNextMaxUnlockLevel(itemMetaData.ItemCategory,
										Profile.Instance.GetMaxItemUnlockLevel(itemMetaData.ItemCategory));
		
		UpdateContents();
		
		if (parentScreen != null)
		{
			parentScreen.SendMessage("OnUnlockComplete");
		}
	}
	
	private void PurchaseItem(CurrencyType currencyType, int cost)
	{
		EB.Debug.Log("Purchase " + itemMetaData.name + " for " + cost + " " + currencyType.ToString() + " currency ...");
		
		// Giant blocking popup during transaction...
		BlockingUI popup = ScreenManager.Instance.OpenPopup("BlockingUI", true, true).GetComponent<BlockingUI>();
		popup.SetText("ID_UI_TRANSACTION_TITLE", "ID_UI_TRANSACTION_BODY");

		string itemType = itemMetaData.ItemCategory == InventoryItem.Category.Boost ? "boosts" : "weapons";
		
		purchaseType = currencyType;
		
		// A revenge sale grants revengeSaleQuantity in place of the normal quantity.
		int quantity = (saleMode == ImpulseWeaponPurchaseUI.Mode.kRevenge) ? itemMetaData.revengeSaleQuantity : itemMetaData.quantity;
		
		if (currencyType == CurrencyType.Hard)
		{
			Hashtable itemSet =  new Hashtable();
			itemSet.Add(itemMetaData.name, quantity);
			// Both currencies send a one-entry item table of name to quantity; the result arrives
			// in OnTransactionComplete.
			InventoryListener.PurchaseHard(itemSet, itemType, cost, OnTransactionComplete);
		
		} 
		else
		{
			Hashtable itemSet =  new Hashtable();
			itemSet.Add(itemMetaData.name, quantity);
			InventoryListener.PurchaseSoft(itemSet, itemType, cost, OnTransactionComplete);
		}
	}
	

	void Update()
	{
		// Polls both balances every frame but rewrites a label only when its value changed.
		int inputValue = Profile.Instance.SoftCurrency;
		
		// Don't modify every frame...we only need to update the display when the value changes
		if(inputValue != _rivetsValue)
		{
			UIUtils.SetLabelContents(gameObject, "SoftCurrencyCount", Profile.Instance.SoftCurrency);
			_rivetsValue = inputValue;
		}
		
		inputValue = Profile.Instance.HardCurrency;
		
		// Don't modify every frame...we only need to update the display when the value changes
		if(inputValue != _gearsValue)
		{
			UIUtils.SetLabelContents(gameObject, "HardCurrencyCount", Profile.Instance.HardCurrency);
			_gearsValue = inputValue;
		}
	}
	
	private IEnumerator RemoveUnlockFader()
	{
		// Hides the lock after the tuned delay, then the padlock 1.5 seconds later.
		yield return new WaitForSeconds(Tuning.Instance.StoreUnlock_RemovePadlockFaderDelay);
		
		GameObject lockObj = EB.Util.GetObjectExactMatch(gameObject, "Lock");
		NGUITools.SetActive(lockObj, false);
		
		yield return new WaitForSeconds(1.5f);
		
		lockObj = EB.Util.GetObjectExactMatch(gameObject, "padlock_item");
		lockObj.SetActive(false);
	}
	
	void OnTransactionComplete(InventoryListener.PurchaseResult result)
	{
		// Called without a name here, while the unlock path closes "BlockingUI" by name.
		ScreenManager.Instance.ClosePopup();
		
		if(result == InventoryListener.PurchaseResult.Success)
		{
			if(EB.Sparx.Hub.Instance.GameManager.Game != null)
			{
				ScreenManager.Instance.EnableBgFade(false);
			}
			//Invoke purchase complete callback on other objects
			if (parentScreen != null)
			{
				parentScreen.SendMessage("OnPurchaseComplete", itemMetaData);
			}

			string itemType = itemMetaData.ItemCategory == InventoryItem.Category.Boost ? "boost" : "weapon";

			Telemetry.Event("buy_"+itemType, 1);
		}
		else if (result == InventoryListener.PurchaseResult.Failed)
		{
			// The cost shown to the player is recomputed from the current mode and discount.
			int cost = (purchaseType == CurrencyType.Hard) ? DiscountedHardCost() : DiscountedSoftCost();
			InsufficientCurrency(purchaseType, cost);
		}
		// The refresh and the sequence event happen for every result, including ones that are
		// neither Success nor Failed.
		UpdateContents();
		Sequence.Component.Activate(gameObject, "StorePurchaseWeaponUI", typeof(SequenceEvent_OnPurchaseComplete));
		EB.Debug.Log("ON TRANSACTION COMPLETE WEAPON PURCHASE!");
	}
	
	// Called when player has insufficient supply of selected currency
	//
	void InsufficientCurrency(CurrencyType currencyType, int cost)
	{
		// Closes the blocking popup before opening the currency prompt with the currency and cost
		// that fell short.
		ScreenManager.Instance.ClosePopup("BlockingUI");
		
		GameObject temp = ScreenManager.Instance.OpenPopup("CurrencyInsufficientUI", true, true);
		CurrencyInsufficientUI ui = EB.Util.FindComponent<CurrencyInsufficientUI>(temp);
		ui.SetInfo(currencyType, cost);
	}
	
	// Toggles touch input for this UI - useful when player did not explicitly
	// choose to interact with UI, i.e. conditions changed around them
	//
	private void EnableInput(bool enable)
	{
		// Only the flag changes; the buttons stay visible.
		_enableInput = enable;
	}
	
	private void RunTutorial(bool run)
	{
		// Running the tutorial shows only the free button and hides both price buttons and the
		// separator; false reverses this.
		GameObject obj = EB.Util.GetObjectExactMatch(gameObject, "ButtonFree");
		NGUITools.SetActive(obj, run);
		
		GameObject obj1 = EB.Util.GetObjectExactMatch(gameObject, "ButtonSoftCurrency");
		NGUITools.SetActive(obj1, !run);
		
		GameObject obj2 = EB.Util.GetObjectExactMatch(gameObject, "ButtonHardCurrency");
		NGUITools.SetActive(obj2, !run);
		
		GameObject obj3 = EB.Util.GetObjectExactMatch(gameObject, "ItemSeparator");
		NGUITools.SetActive(obj3, !run);
	}
	
	private void OnFETutorialBuy()
	{
		// Buys with soft currency at cost 0, skipping the balance check and the _enableInput gate.
		PurchaseItem(CurrencyType.Soft, 0);
	}
}
