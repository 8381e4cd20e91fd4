/*
 * Popup that lets the player refill energy, raise the energy cap, or jump to multiplayer. Start
 * shows a character preview and exactly one of three panels: the upgraded-cap panel, the
 * first-free-refill panel, or the default panel, which also sells a higher cap. Both purchases
 * debit through WalletListener, restore energy, register a follow-up popup on onClosed, and close
 * the popup. The sendClose flag keeps the close telemetry event from firing after a purchase.
 */
using UnityEngine;
using System.Collections.Generic;
using EB.Sparx;

public class GetMoreEnergyUI : PopupScript
{
	public CharacterPrefab _mickE;
	public CacDisplay _display;
	public UILabel _numOfTickets;
	private int _energyToAdd;
	private SmoothMoves.BoneAnimation _smAnim;
	/// <summary>
	/// Cleared on a successful purchase so that OnClose skips the plain close telemetry event.
	/// </summary>
	private bool sendClose = true;
	
	void Start()
	{
		_display.Recipe = _mickE.ToRecipe();
		// _smAnim is only set once spawning finishes, which is why Update checks it for null.
		_display.SpawnPlayer(delegate() {
			
			_smAnim = _display.gameObject.GetComponentInChildren<SmoothMoves.BoneAnimation>();
			
		});
		
		_numOfTickets.text = Profile.Instance.Energy.ToString();

		GameObject containerObj = null;
		GameObject buyBtn = null; 
	
		// All three panels are hidden first so that exactly one is shown below.
		EB.Util.GetObjectExactMatch(this.gameObject, "OnIncreasedEnergy").SetActive(false);
		EB.Util.GetObjectExactMatch(this.gameObject, "OnEnergyDefault").SetActive(false);
		EB.Util.GetObjectExactMatch(this.gameObject, "OnFreeRefill").SetActive(false);
		ButtonScript btn;
		// Priority order: an already upgraded cap wins, then a player who has never refilled, then
		// the default panel.
		if (Profile.Instance.EnergyMax == Tuning.Instance.EnergyUpgradedMax)
		{
			containerObj = EB.Util.GetObjectExactMatch(this.gameObject, "OnIncreasedEnergy");
			containerObj.SetActive(true);
		}
		else if (!Profile.Instance.HasRefilledEnergyBefore)
		{
			containerObj = EB.Util.GetObjectExactMatch(this.gameObject, "OnFreeRefill");
			containerObj.SetActive(true);
		}
		else
		{			
			containerObj = EB.Util.GetObjectExactMatch(this.gameObject, "OnEnergyDefault");
			containerObj.SetActive(true);
			
			buyBtn = EB.Util.GetObjectExactMatch(containerObj, "IncreaseLimitButton");
			btn = EB.Util.FindComponent<ButtonScript>(buyBtn);
			UILabel buyLabel = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(buyBtn, "Label"));
			
			buyLabel.text = Tuning.Instance.EnergyUpgradeCost.ToString();
			btn.onButtonClick += OnIncreaseLimit;

			UILabel Ticket5label = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(this.gameObject, "LabelEnergyLimit"));
			Ticket5label.text = EB.Localizer.Format("ID_UI_ENERGY_INCREASE_LIMIT", Tuning.Instance.EnergyUpgradedMax.ToString());
		}

		
		// BuyEnergyButton is looked up inside whichever panel is active, so every panel needs one.
		buyBtn = EB.Util.GetObjectExactMatch(containerObj, "BuyEnergyButton");

		// The cost label is written only after the first refill; the free-refill panel keeps its
		// own label text.
		if (Profile.Instance.HasRefilledEnergyBefore)
		{
			UILabel buyLabel = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(buyBtn, "Label"));
			buyLabel.text = Tuning.Instance.EnergyRefillCost.ToString();
		}

		btn = EB.Util.FindComponent<ButtonScript>(buyBtn);
		btn.onButtonClick += OnBuy;
		
		GameObject mpBtn = EB.Util.GetObjectExactMatch(this.gameObject, "MultiplayerButton");
		mpBtn.SetActive(true);
		ButtonScript mpBtnScript = mpBtn.GetComponent<ButtonScript>();
		mpBtnScript.onButtonClick += OnMultiplayer;

		// Called here and again in OnClose.
		SinglePlayerUI.UserInputToggle();
		
		base.OnStart();
	}

	void OnBuy(GameObject caller)
	{
		OpenBlockingUI();
		// The first refill debits 0; every later refill debits EnergyRefillCost.
		int cost = (Profile.Instance.HasRefilledEnergyBefore) ? Tuning.Instance.EnergyRefillCost : 0;
		WalletListener.Instance.Debit(cost, "Refill Energy", EB.SafeAction.Wrap(this, (bool result) => {
			if (result) {
				sendClose = false;
				Telemetry.Event("energy_screen/refill", 1, null);
				Profile.Instance.FullyRestoreEnergy();
				// The handler is registered before OnClose so the follow-up popup opens once this
				// one has closed.
				onClosed += HandleonRefill;
				OnClose();
				// Set and saved only after a successful refill, so the next time the popup opens
				// it shows the cost.
				if (!Profile.Instance.HasRefilledEnergyBefore) {
					Profile.Instance.HasRefilledEnergyBefore = true;
					Profile.Instance.Save();
				}
			}
			else {
				Telemetry.Event("energy_screen/refill_insufficent", 1, null);
				InsufficientCurrency(CurrencyType.Hard, Tuning.Instance.EnergyRefillCost);
			}
		}));
	}

	void OnMultiplayer(GameObject caller)
	{
		// The screen stack is set to HomeUI and then MatchmakingGameModeSelectUI. A running game
		// is ended and left; otherwise the background is restored and the frontend is opened.
		List<string> nextScreenStack = new List<string>();
		nextScreenStack.Add("HomeUI");
		nextScreenStack.Add("MatchmakingGameModeSelectUI");
		Setup.Instance.nextScreenStack = nextScreenStack;
		Game game = Hub.Instance.GameManager.Game;
		Telemetry.Event("energy_screen/mutiplayer", 1, null);
		if (game != null) {
			game.End();
			Hub.Instance.GameManager.LeaveGame();
		}
		else {
			ScreenManager.Instance.AddPersistentScreen("BackgroundUI");
			Setup.Instance.ReturnToFrontendScreen();
		}
	}

	private void HandleonRefill(PopupScript ps)
	{
		ScreenManager.Instance.OpenPopup("EnergyFullUI", true, true, false, true);
	}
	
	void OnIncreaseLimit(GameObject caller)
	{
		OpenBlockingUI();
		WalletListener.Instance.Debit(Tuning.Instance.EnergyUpgradeCost, "Increase Energy Limit", EB.SafeAction.Wrap(this, (bool result) => {
			if (result) {
				sendClose = false;
				Telemetry.Event("energy_screen/increase_limit", 1, null);
				Profile.Instance.EnergyMax = Tuning.Instance.EnergyUpgradedMax;
				Profile.Instance.FullyRestoreEnergy();	
				onClosed += HandleonIncreased;
				OnClose ();
			}
			else {
				Telemetry.Event("energy_screen/increase_limit_insufficent", 1, null);
				InsufficientCurrency(CurrencyType.Hard, Tuning.Instance.EnergyUpgradeCost);
			}			
		}));
	}
	
	private void HandleonIncreased(PopupScript ps)
	{
		ScreenManager.Instance.OpenPopup("EnergyLimitIncreaseUI", true, true, false, true);
	}
	
	private void InsufficientCurrency(CurrencyType currencyType, int cost)
	{
		// The transaction blocking popup is closed before the insufficient-currency popup opens,
		// and that popup is only configured when it opened.
		ScreenManager.Instance.ClosePopup("BlockingUI");
		
		GameObject buyBarkGo = ScreenManager.Instance.OpenPopup("CurrencyInsufficientUI", true, true, false, true);
		
		if (buyBarkGo != null)
		{
			CurrencyInsufficientUI buyBark = EB.Util.FindComponent<CurrencyInsufficientUI>(buyBarkGo);
			buyBark.SetInfo(currencyType, cost);
		}
	}
	
	private void OpenBlockingUI()
	{
		BlockingUI bui = ScreenManager.Instance.OpenPopup("BlockingUI", true, true, false, true).GetComponent<BlockingUI>();
		bui.SetText("ID_UI_TRANSACTION_TITLE", "ID_UI_TRANSACTION_BODY");
	}

	protected override void OnClose()
	{
		SinglePlayerUI.UserInputToggle();
		if (sendClose)
			Telemetry.Event("energy_screen/close", 1, null);
		
		// BlockingUI is closed on every close path, including after a successful purchase.
		ScreenManager.Instance.ClosePopup("BlockingUI");	
		base.OnClose();
	}

	void Update()
	{
		// Restarts the idle animation whenever it is not playing, so it loops.
		if (_smAnim != null && !_smAnim.IsPlaying("bot_idle_mick-E"))
			_smAnim.Play("bot_idle_mick-E");	
	}
}
