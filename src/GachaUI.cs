/*
 * Drives a screen where the player picks one of several boxes and spins it for a prize, paying
 * with free tokens, soft currency or hard currency. Start fades out and then polls each frame
 * until GachaManager is ready; it then builds one table row per box and runs intro transitions,
 * which unlock input when they finish. Two flags, isUiLocked and tutorialInputLock, are combined
 * in UpdateInteractiveElements, and SetSelectedTable, EnableInput and LockUi all end by calling it
 * to recompute the rows, the back button and the spin button. A spin first checks the restock
 * timestamp, then takes payment in DoPurchase and asks the server for the pick in
 * RequestServerPick; the screen unlocks again in OnSpinAnimationComplete or on a failure path.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EB.Sparx;

public class GachaUI : MonoBehaviour
{
	public GameObject 				gachaTableItemPrefab;
	/// <summary>
	/// Vertical spacing in local units between rows. Row i sits at the prefab's local y plus offset
	/// * i, so with the default of 122 the third row (i = 2) is raised by 244.
	/// </summary>
	public float					gachaTableItemOffset = 122f;

	private MenuButtonScript		spinBtn;
	private ButtonScript			backBtn;

	private List<GachaTableItem>	tableItems;

	private StatusBarUI				statusBarUi;

	private GachaSpinner			gachaSpinner;

	private UITutorialArrow			spinTutorialArrow;

	private GachaAttract			gachaAttract;

	/// <summary>
	/// XP granted by the last server pick. It is held here until the spin animation ends, then
	/// shown and reset to 0.
	/// </summary>
	private EB.SafeInt				xpRewardPending;

	private Collider				spinBtnCollider;
	/// <summary>
	/// Set through LockUi while a transition or a request is running. Either this flag or
	/// tutorialInputLock is enough to disable the rows, the back button and the spin button.
	/// </summary>
	private bool					isUiLocked;
	private bool					tutorialInputLock;
	
	/// <summary>
	/// Only clears the other rows; the Selected value of newSelection itself is left unchanged.
	/// Passing null clears every row and closes the spinner.
	/// </summary>
	public void SetSelectedTable(GachaTableItem newSelection)
	{
		EB.Debug.Log("GachaUI > SetSelectedTable > newSelection: " + (newSelection != null ? newSelection.name + " - " + newSelection.Box.Name : "<null>"));

		foreach(GachaTableItem item in tableItems)
		{
			if( item != newSelection )
			{
				item.Selected = GachaTableItem.Selection.Unselected;
			}
		}

		if( newSelection == null )
		{
			gachaSpinner.Close();
		}
		else
		{
			gachaSpinner.Open();
		}

		UpdateInteractiveElements();
	}

	public void EnableInput(bool enable)
	{
		tutorialInputLock = !enable;
		UpdateInteractiveElements();
	}

	/// <summary>
	/// Matches tutorialId against the GameObject names of the rows, the spin button and the back
	/// button, so a row is targeted by a name such as the prefab name plus " 0". The element is
	/// enabled directly rather than through the lock flags, so a later UpdateInteractiveElements
	/// call can override it.
	/// </summary>
	public void EnableButton(TutorialHook.Parameters parameters)
	{
		// Based off the tutorialId in the parameters, determine what element is being referenced.
		Debug.Log("> Tutorial has requested activation of button: " + parameters.tutorialId);

		foreach(GachaTableItem tableItem in tableItems)
		{
			if(tableItem.name == parameters.tutorialId)
				tableItem.SetInteractive(true);
		}
		
		if(spinBtn.name == parameters.tutorialId)
		{
			SetSpinButtonActive(true);
		}

		if(backBtn.name == parameters.tutorialId)
		{
			backBtn.SetEnabled(true);
		}
	}

	/// <summary>
	/// Mirror of EnableButton: it disables whichever rows or buttons have a name equal to
	/// tutorialId.
	/// </summary>
	public void DisableButton(TutorialHook.Parameters parameters)
	{
		// Based off the tutorialId in the parameters, determine what element is being referenced.
		Debug.Log("> Tutorial has requested deactivation of button: " + parameters.tutorialId);
		
		foreach(GachaTableItem tableItem in tableItems)
		{
			if(tableItem.name == parameters.tutorialId)
				tableItem.SetInteractive(false);
		}
		
		if(spinBtn.name == parameters.tutorialId)
		{
			SetSpinButtonActive(false);
		}
		
		if(backBtn.name == parameters.tutorialId)
		{
			backBtn.SetEnabled(false);
		}
	}
	
	public GachaTableItem GetSelectedTable()
	{
		// Returns the first row in any selected state, or null when none is selected. The method
		// needs tableItems to be built.
		GachaTableItem matchingItem = tableItems.Find(item => (item.Selected != GachaTableItem.Selection.Unselected));
		
		EB.Debug.Log("GachaUI > GetSelectedTable > selected: " + (matchingItem != null ? matchingItem.name + " - " + matchingItem.Box.Name : "<null>"));

		return matchingItem;
	}
	
	void Awake()
	{
		// Children are looked up by exact name, so the ButtonSpin, BackButton, Spinner and
		// GachaAttract objects must exist under this screen.
		GameObject spinBtnObj = EB.Util.GetObjectExactMatch(this.gameObject, "ButtonSpin");
		spinBtn = EB.Util.FindComponent<MenuButtonScript>(spinBtnObj);
		spinBtnCollider = EB.Util.FindComponent<Collider>(spinBtnObj);
		spinTutorialArrow = EB.Util.FindComponent<UITutorialArrow>(spinBtnObj);
		
		GameObject backBtnObj = EB.Util.GetObjectExactMatch(this.gameObject, "BackButton");
		backBtn = EB.Util.FindComponent<ButtonScript>(backBtnObj);
		
		GameObject spinnerObj = EB.Util.GetObjectExactMatch(this.gameObject, "Spinner");
		gachaSpinner = EB.Util.FindComponent<GachaSpinner>(spinnerObj);
		
		GameObject gachaAttractObj = EB.Util.GetObjectExactMatch(this.gameObject, "GachaAttract");
		gachaAttract = EB.Util.FindComponent<GachaAttract>(gachaAttractObj);

		statusBarUi = ScreenManager.Instance.GetPersistentScreen("StatusBar").GetComponent<StatusBarUI>();

		spinBtn.onButtonClick += OnSpinClick;
		backBtn.onButtonClick += OnBack;
		
		// Locking before any rows exist is fine: while locked, UpdateInteractiveElements
		// short-circuits before it calls GetSelectedTable, which needs tableItems.
		LockUi(true);
		
		SetSpinButtonActive(false);

		GameObject backgroundUiGo = ScreenManager.Instance.GetPersistentScreen("BackgroundUI");
		BackgroundUI backgroundUi = EB.Util.FindComponent<BackgroundUI>(backgroundUiGo);
		// Hides the cliff on the shared background screen while this screen is open.
		backgroundUi.ShowCliff(false);
	}
	
	// Use this for initialization
	void Start () 
	{
		// Data checks and table building wait until the fade-out has finished.
		ScreenManager.Instance.FadeOut(() => {DataReadyCheck();});
	}

	/// <summary>
	/// Restores the status bar flags that DoPurchase and RequestServerPick switch off, in case the
	/// screen is destroyed during a spin.
	/// </summary>
	void OnDestroy ()
	{
		if(statusBarUi != null)
		{
			statusBarUi.checkSoftCurrency = true;
			statusBarUi.blockCurrencyStoreForUi = false;
		}
	}

	private void OnTransitionInComplete()
	{
		LockUi(false);

		// Unlocking happens only after the intro transitions finish, and the sequence event fires
		// afterwards.
		EB.Sequence.Component.Activate(gameObject, "GachaUI", typeof(SequenceEvent_OnScreenOpened));
	}

	private void OnTransitionOutComplete()
	{
		// After the outro, the screen fades back in, marks the vault tutorial as done once, and
		// closes this popup inside the fade callback.
		ScreenManager.Instance.FadeIn(() => {

			// Mark the vault tutorial as done.
			if (!Profile.Instance.IsTutorialDone("vault")) {
				Profile.Instance.MarkTutorialDone("vault");
			}

			ScreenManager.Instance.ClosePopup();
		});

	}

	
	private void OnSpinClick(GameObject go)
	{
		EB.Debug.Log("GachaUI > OnSpinClick");

		// Locks at once so a second tap cannot start another spin while the timestamp check is
		// pending.
		LockUi(true);
		
		// check if we need to restock first
		GachaManager.Instance.CheckGachaTimestamp(EB.SafeAction.Wrap(this, delegate(bool timestampsMatch) {
			
			// Until the "mp" tutorial is done, a timestamp mismatch is ignored and the purchase
			// goes ahead without a restock.
			if (timestampsMatch || !Profile.Instance.IsTutorialDone("mp")) 
			{
				DoPurchase();
			}
			else 
			{
				// we need to restock!
				Restocking();
			}
		}));
	}	

	/// <summary>
	/// Shows a blocking popup, restocks, reinitializes the manager, and rebuilds all rows, which
	/// drops the current selection. It then refreshes the attract items, closes the blocking popup
	/// and unlocks.
	/// </summary>
	public void Restocking()
	{
		ScreenManager.Instance.BlockingUI("ID_UI_GACHA_RESTOCKING", "ID_UI_LOGIN_BLOCKING_DESC");
		
		GachaManager.Instance.Restock(delegate(bool success) {
			
			GachaManager.Instance.Initialize();
			
			BuildTables();
			
			gachaAttract.SetData(GachaManager.Instance.GetAttractItems(GachaManager.GachaConfig.DefaultGroupName));
			
			CloseBlockingUi();		
			
			LockUi(false);
			
		});
	}
	
	private void OnBack(GameObject go)
	{
		// Taps are ignored while locked, and the screen locks again straight away so the outro
		// cannot start twice.
		if (isUiLocked) {
			return;
		}
		LockUi(true);
		
		EB.Debug.Log("GachaUI > OnBack");
		EBUI_TransitionManager.Instance.RunOutroTransitions(this.gameObject, EB.SafeAction.Wrap(this, OnTransitionOutComplete));
	}
	
	/// <summary>
	/// Polls once per frame until GachaManager reports ready. It then builds the rows before the
	/// intro runs and sets the attract items.
	/// </summary>
	private void DataReadyCheck()
	{
		if (GachaManager.Instance.IsReady())
		{
			BuildTables();
			EBUI_TransitionManager.Instance.RunIntroTransitions(this.gameObject, EB.SafeAction.Wrap(this, OnTransitionInComplete));
			gachaAttract.SetData(GachaManager.Instance.GetAttractItems(GachaManager.GachaConfig.DefaultGroupName));
		}
		else 
		{
			EB.Coroutines.NextFrame(EB.SafeAction.Wrap(this, DataReadyCheck));
		}
	}
	
	/// <summary>
	/// Destroys every row object and nulls the list, so BuildTables starts from empty.
	/// </summary>
	private void RemoveTables()
	{
		GameObject containerObj = EB.Util.GetObjectExactMatch(this.gameObject, "GachaTableHolder");
		
		if (tableItems != null)
		{
			foreach (GachaTableItem item in tableItems)
			{
				Destroy(item.gameObject);
			}
			
			tableItems = null;
		}
	}
	
	/// <summary>
	/// Rebuilds one row per box in the default group, stacked by gachaTableItemOffset. Each row is
	/// named "&lt;prefab name&gt; &lt;i&gt;", and these are the names that tutorial ids match
	/// against.
	/// </summary>
	private void BuildTables()
	{
		RemoveTables();
		
		EB.Debug.Log("GachaUI > BuildTables");
		
		GameObject containerObj = EB.Util.GetObjectExactMatch(this.gameObject, "GachaTableHolder");
		
		tableItems = new List<GachaTableItem>();
		
		string groupName = GachaManager.GachaConfig.DefaultGroupName;
		int numberOfBoxes = GachaManager.Instance.GetNumBoxes(groupName);

		for (int i=0; i<numberOfBoxes; ++i)
		{
			GachaBox box = GachaManager.Instance.GetBox(GachaManager.GachaConfig.DefaultGroupName, i);
			
			GameObject item = NGUITools.AddChild(containerObj, gachaTableItemPrefab);
			
			Vector3 pos = item.transform.localPosition;
			
			pos.y += gachaTableItemOffset * i;
			
			item.transform.localPosition = pos;

			item.name = this.gachaTableItemPrefab.name + " " + i;
			
			GachaTableItem tableItem = EB.Util.FindComponent<GachaTableItem>(item);
			
			tableItem.gachaUI = this;

			int numberFreeSpins = 0;
			// A null box gets 0 free spins, but it is still passed to SetData and added as a row.
			if (box != null) 
			{
				numberFreeSpins = GachaManager.Instance.GetFreeSpins(groupName, box.Index);
			}

			tableItem.SetData(box, numberFreeSpins);
			
			tableItems.Add(tableItem);
		}
		
		UpdateInteractiveElements();
	}
	
	/// <summary>
	/// Closes the top popup only when it is the blocking popup, so a different popup on top is not
	/// closed by mistake.
	/// </summary>
	private void CloseBlockingUi()
	{
		EB.Collections.Stack<ScreenManager.PopupInfo> popupStack = ScreenManager.Instance.GetPopupStack();
		
		if (popupStack.Peek().name == "BlockingUI")
		{
			ScreenManager.Instance.ClosePopup();
		}
	}
	
	/// <summary>
	/// Until the vault tutorial is done, the tutorial group name is sent as both the group and the
	/// box name. A token payment sets cid to "token". On success, a token-paid row is refreshed
	/// with the server's paymentBalance as its free spin count, the XP is stored, and the spinner
	/// animates and then calls OnSpinAnimationComplete. On a null result, the screen unlocks, the
	/// spinner exits, an error popup clears the selection when dismissed, and the boxes are
	/// restocked.
	/// </summary>
	private void RequestServerPick(int boxId, int softPaid, int hardPaid, int tokensPaid)
	{
		// The soft-currency check is paused for the duration of the spin and turned back on in
		// OnSpinAnimationComplete or OnDestroy.
		statusBarUi.checkSoftCurrency = false;

		GachaTableItem tableItem = tableItems.Find(item => item.Box.Index == boxId);
		GachaBox box = GachaManager.Instance.GetBox(GachaManager.GachaConfig.DefaultGroupName, boxId);

		string groupName = Profile.Instance.IsTutorialDone("vault") ? GachaManager.GachaConfig.DefaultGroupName : GachaManager.GachaConfig.DefaultTutorialGroupName;
		string boxName = Profile.Instance.IsTutorialDone("vault") ? box.Name : GachaManager.GachaConfig.DefaultTutorialGroupName;
		string cid = (tokensPaid > 0) ? "token" : string.Empty;

		// server pick
		GachaManager.Instance.DoGachaPick(groupName, boxName, hardPaid, softPaid, cid, delegate(GachaManager.GachaResult result, int xpAwarded, List<GachaPossiblePrize> prespin) {
			
			CloseBlockingUi();
			// The wallet is re-fetched after every server response, whether or not it succeeded.
			Hub.Instance.WalletManager.Fetch();
			if (result != null)
			{
				if (tokensPaid > 0)
				{
					int newBalance = result.paymentBalance;
					tableItem.SetData(box, newBalance);
				}

				this.xpRewardPending = (EB.SafeInt)xpAwarded;
				gachaSpinner.SetSpinResult(result, prespin, tableItem, EB.SafeAction.Wrap(this, OnSpinAnimationComplete));
			}
			else
			{
				OnSpinAnimationComplete();
				gachaSpinner.Exit();

				ScreenManager.Instance.ShowError("ID_SPARX_ERROR_UNKNOWN", () =>
				{
					SetSelectedTable(null);
				});

				Restocking();
			}
		});
	}

	/// <summary>
	/// Runs after a spin, and also on the error paths. It restores the status bar flags, lets the
	/// selected row reset, unlocks, shows any pending XP at viewport point (0.75, 0.15), and then
	/// fires the completion sequence event.
	/// </summary>
	private void OnSpinAnimationComplete()
	{
		statusBarUi.checkSoftCurrency = true;
		statusBarUi.blockCurrencyStoreForUi = false;

		GachaTableItem tableItem = this.GetSelectedTable();
		
		if (tableItem != null)
		{
			tableItem.HandlePostSpin();
		}

		LockUi(false);

		if ((int)this.xpRewardPending > 0)
		{
			SeXP.CreateAtVP(new Vector3(0.75f, 0.15f, 0f), (int)this.xpRewardPending);
			this.xpRewardPending = (EB.SafeInt)0;
		}

		EB.Sequence.Component.Activate(this.gameObject, "GachaUI", typeof(SequenceEvent_OnLootinatorComplete));
	}
	
	private void LockUi(bool locked)
	{
		isUiLocked = locked;

		UpdateInteractiveElements();
	}

	/// <summary>
	/// With no rows, the back button is left as it is, because it is only set inside the loop.
	/// </summary>
	private void UpdateInteractiveElements()
	{
		if (tableItems != null) {
			foreach(GachaTableItem item in tableItems)
			{
				item.SetInteractive(!isUiLocked && !tutorialInputLock);
				backBtn.SetEnabled(!isUiLocked && !tutorialInputLock);
			}
		}
		
		// The spin button needs the UI unlocked, no tutorial lock and a selected row. That row
		// must then be free, payable in hard currency, or payable in soft currency with enough
		// balance. For example, with a soft cost of 500 and a balance of 300, on a row that is
		// neither free nor hard-payable, the button stays off.
		bool enableSpinBtn = !isUiLocked && GetSelectedTable() != null && !tutorialInputLock;
		
		if(enableSpinBtn)
		{
			GachaTableItem tableItem = GetSelectedTable();
			
			if (tableItem != null) {
				enableSpinBtn = tableItem.IsFree || tableItem.CanPayHard || (tableItem.CanPaySoft && (Profile.Instance.SoftCurrency >= tableItem.Box.SoftCurrency.Cost));
			}
		}
		
		SetSpinButtonActive(enableSpinBtn);
		
		// The attract items cycle only while the UI is unlocked.
		gachaAttract.EnableCycling(!isUiLocked);
	}
	
	/// <summary>
	/// Branches on the payment mode of the selected row: free tokens, soft or hard. Each branch
	/// either opens a blocking popup and calls RequestServerPick, or goes to
	/// HandleInsufficientCurrency.
	/// </summary>
	private void DoPurchase()
	{		
		GachaTableItem selected = this.GetSelectedTable();
		if (selected == null)
		{
			return;
		}
		
		statusBarUi.blockCurrencyStoreForUi = true;
		selected.PrepareForSpin();
		
		string groupName = Profile.Instance.IsTutorialDone("vault") ? GachaManager.GachaConfig.DefaultGroupName : GachaManager.GachaConfig.DefaultTutorialGroupName;
		
		// handle purchasing, either free, soft or hard
		if (selected.Selected == GachaTableItem.Selection.SelectedFree)
		{
			int freeSpins = GachaManager.Instance.GetFreeSpins(groupName, selected.Box.Index);
			// A free spin needs at least Tokens.Cost free spins. For example, with a cost of 1 and
			// 0 spins left, the hard-currency store opens instead.
			if (freeSpins >= selected.Box.Tokens.Cost)
			{
				GachaManager.Instance.UseFreeSpin(groupName, selected.Box.Index, delegate(string error, int newSpinCount) {
					if (string.IsNullOrEmpty(error))
					{
						// Once the remaining spins drop below the token cost, the row switches to
						// hard mode if it can pay hard, and to soft mode otherwise, before the
						// pick is requested.
						if (newSpinCount >= selected.Box.Tokens.Cost)
						{
							selected.Selected = GachaTableItem.Selection.SelectedFree;
						}
						else
						{
							selected.Selected = selected.CanPayHard ? GachaTableItem.Selection.SelectedHard : GachaTableItem.Selection.SelectedSoft;
						}
						
						EB.Debug.Log("GachaUI > DoPurchase > UseFreeSpin completed with newSpinCount: " + newSpinCount);

						selected.PrepareForSpin();
						ScreenManager.Instance.BlockingUI("ID_UI_TRANSACTION_TITLE", "ID_UI_TRANSACTION_BODY");

						RequestServerPick(selected.Box.Index, 0, 0, selected.Box.Tokens.Cost);
					}
					else
					{
						EB.Debug.LogError("GachaUI > DoPurchase > UseFreeSpin return error: " + error);
						
						OnSpinAnimationComplete();
						gachaSpinner.Exit();
						
						ScreenManager.Instance.ShowError("ID_SPARX_ERROR_UNKNOWN", () =>
						{
							SetSelectedTable(null);
						});
					}
				});
			}
			else
			{
				HandleInsufficientCurrency(CurrencyType.Hard);
			}
		}
		else if (selected.Selected == GachaTableItem.Selection.SelectedSoft)
		{
			int cost = selected.Box.SoftCurrency.Cost;
			// RemoveSoftCurrency runs before the cost > 0 test, so it is called even when the cost
			// is 0. That case then takes the insufficient-currency path.
			if (Profile.Instance.RemoveSoftCurrency(cost) && cost > 0)
			{
				ScreenManager.Instance.BlockingUI("ID_UI_TRANSACTION_TITLE", "ID_UI_TRANSACTION_BODY");
				// The server request is deferred by one frame after the blocking popup opens.
				EB.Coroutines.NextFrame(EB.SafeAction.Wrap(this, () => {
					RequestServerPick(selected.Box.Index, cost, 0, 0);
				}));
			}
			else
			{
				HandleInsufficientCurrency(CurrencyType.Soft);
			}		
		}
		else if (selected.Selected == GachaTableItem.Selection.SelectedHard)
		{
			int cost = selected.Box.HardCurrency.Cost;
			// Hard currency is only checked against the balance here and is not deducted in this
			// method; the amount goes to the server as hardPaid.
			if (Profile.Instance.HardCurrency >= cost && cost > 0)
			{
				ScreenManager.Instance.BlockingUI("ID_UI_TRANSACTION_TITLE", "ID_UI_TRANSACTION_BODY");
				RequestServerPick(selected.Box.Index, 0, cost, 0);
			}
			else
			{
				HandleInsufficientCurrency(CurrencyType.Hard);
			}		
		}
	}

	/// <summary>
	/// Clears the store block, lets the selected row reset, opens the store popup for the given
	/// currency and unlocks the screen.
	/// </summary>
	private void HandleInsufficientCurrency(CurrencyType currencyType)
	{
		statusBarUi.blockCurrencyStoreForUi = false;

		GachaTableItem tableItem = this.GetSelectedTable();
		
		if (tableItem != null)
		{
			tableItem.HandlePostSpin();
		}

		GameObject buyBarkGo = ScreenManager.Instance.OpenPopup("StoreCurrencyUI", false, true, false, true);
		StoreCurrencyUI buyBark = EB.Util.FindComponent<StoreCurrencyUI>(buyBarkGo);
		
		buyBark.currencyType = currencyType;
		
		LockUi(false);
	}
	
	/// <summary>
	/// The enabled state, the glare and the collider are switched together; with the collider off,
	/// taps on the spin button do not register. The tutorial arrow is optional.
	/// </summary>
	private void SetSpinButtonActive(bool active)
	{
		spinBtn.SetEnabled(active);
		spinBtn.SetGlareActive(active);
		spinBtnCollider.enabled = active;

		if (spinTutorialArrow != null) {
			if (active) {
				spinTutorialArrow.ShowArrow();
			} else {
				spinTutorialArrow.HideArrow();
			}
		}
	}
}
