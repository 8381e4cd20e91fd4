/*
 * Runs the home menu screen. Awake wires the buttons and caches child objects. OnOpenPopup then
 * refreshes the status bar, the login-dependent buttons and the counters, and ends in
 * ProcessFullScreenPopups, which picks a startup popup by priority or runs the intro transitions;
 * when those finish they call OnReady, which may start a tutorial sequence. Update ticks the vault
 * countdown every frame, and a one-second interval refreshes the tournament countdown. Navigation
 * handlers share the _enableInput flag and the RequireLogin check, and leave through
 * TransitionOutTo. The static OpenWebPage builds a tabbed JSON layout and hands it to the Android
 * activity.
 */
using UnityEngine;
using EB;
using System.Collections;
using System.Collections.Generic;
using Sparx = EB.Sparx;

public class HomeUI : MonoBehaviour {
	
	/// <summary>
	/// The integer values are sent as the page query in GenerateWebViewUrl and as badge Ids in
	/// OpenWebPage, so renumbering changes what the server and the native web view receive.
	/// </summary>
	public enum PageType {
		Messages = 0,
		Tournaments = 1,
		HallOfFame = 2,
		Help = 3
	}

	/// <summary>
	/// Holds a day number (EB.Time.Now divided by 86400), not a time. Being static, it outlives
	/// this component, so the Motd step runs once per day per process. It is set only when
	/// TransitionBeginnerFlowPopup actually reaches the Motd branch.
	/// </summary>
	static public int LastMotdShown = 0;

	private class DailyRewardInfo
	{
		public DailyOffer.Type rewardType;
		public GameObject prefab;
		public int quantity;
		
		public DailyRewardInfo(DailyOffer.Type rewardType, GameObject prefab, int quantity)
		{
			this.rewardType = rewardType;
			this.prefab = prefab;
			this.quantity = quantity;
		}
	}
	/// <summary>
	/// Stays true until the offers are marked seen or 21 have been collected; for example, 20
	/// collected still shows the popup, while 21 never does.
	/// </summary>
	private bool ShouldShowDailyOffers {
		get {
			return (!Profile.Instance.DailyOffersSeen && (Profile.Instance.DailyOffersCollected < 21));
		}
	}
	
	/// <summary>
	/// Shows the sale popup only inside the sale window and only once, because
	/// TransitionBeginnerFlowPopup sets BeginnerSalePopupSeen when it opens the popup.
	/// </summary>
	private bool ShouldShowBeginnersSale {
		get {
			return (!Profile.Instance.BeginnerSalePopupSeen && Profile.Instance.HasBeginnerSaleStarted() && !Profile.Instance.HasBeginnerSaleExpired());
		}
	}
	
	/// <summary>
	/// True when the collection popup hasn't been seen and either the vault's free bundle is ready
	/// or free spins remain. ProcessFullScreenPopups sets the seen flag as soon as it opens
	/// GachaUI.
	/// </summary>
	private bool ShouldShowFreeGachaSpin {
		get {
			return (!Profile.Instance.GachaSpinCollectionSeen && (VaultTimer.Instance.FreeBundleAvailable ||  GachaManager.Instance.GetTotalFreeSpins() > 0));
		}
	}

	/// <summary>
	/// Every lookup here is by exact child name, so renaming an object in the screen's hierarchy
	/// silently detaches its handler or cached reference.
	/// </summary>
	void Awake() {

		EB.Util.GetObjectExactMatch(gameObject, "MyRobotButton").GetComponent<MenuButtonScript>().onButtonClick += OnMyRobot;
		EB.Util.GetObjectExactMatch(gameObject, "CampaignButton").GetComponent<MenuButtonScript>().onButtonClick += OnCampaign;
		EB.Util.GetObjectExactMatch(gameObject, "StoreButton").GetComponent<MenuButtonScript>().onButtonClick += OnStore;
		EB.Util.GetObjectExactMatch(gameObject, "PracticeButton").GetComponent<MenuButtonScript>().onButtonClick += OnPractice;
		EB.Util.GetObjectExactMatch(gameObject, "VaultButton").GetComponent<MenuButtonScript>().onButtonClick += OnGacha;
		EB.Util.GetObjectExactMatch(gameObject, "OnlineButton").GetComponent<MenuButtonScript>().onButtonClick += OnOnline;
		EB.Util.GetObjectExactMatch(gameObject, "PlayerButton").GetComponent<ButtonScript>().onButtonClick += OnSelectName;

		// Collects the bottom-row buttons so that each later re-centring step moves them as one
		// group.
		List<GameObject> buttons = new List<GameObject> ();
		{
			GameObject obj = EB.Util.GetObjectExactMatch(gameObject, "StandingsButton");
			buttons.Add (obj);
			obj.GetComponent<ButtonScript>().onButtonClick += OnTournaments;

			obj = EB.Util.GetObjectExactMatch(gameObject, "TournamentButton");
			buttons.Add (obj);
			obj.GetComponent<ButtonScript>().onButtonClick += OnTournaments;

			obj = EB.Util.GetObjectExactMatch(gameObject, "OptionsButton");
			buttons.Add (obj);
			obj.GetComponent<ButtonScript>().onButtonClick += OnOptions;

			obj = EB.Util.GetObjectExactMatch(gameObject, "InfoButton");
			buttons.Add (obj);
			obj.GetComponent<ButtonScript>().onButtonClick += OnMessages;

			obj = EB.Util.GetObjectExactMatch(gameObject, "TrialPayButton");
			buttons.Add (obj);
			obj.GetComponent<ButtonScript>().onButtonClick += OnTrialPay;

			gcMain = EB.Util.GetObjectExactMatch(gameObject, "GameCenterButton");
		}

		// xShift is half the spacing between two row slots. For example, Standings at x=200 and
		// Options at x=100 give xDiff 100 and a shift of 50, so each hidden or added button
		// re-centres the row by half a slot.
		float xDiff = EB.Util.GetObjectExactMatch(gameObject, "StandingsButton").transform.localPosition.x - EB.Util.GetObjectExactMatch(gameObject, "OptionsButton").transform.localPosition.x;
		float xShift = xDiff / 2.0f;

		if (gcMain != null)
		{
			// On Android the Game Center button is hidden and the row moves left by half a slot.
			// On other platforms the button joins the list, so the TrialPay step below also moves
			// it.
			if(Application.platform == RuntimePlatform.Android)
			{
				gcMain.SetActive(false);
				
				foreach(GameObject obj in buttons)
				{
					Vector3 localPosition = obj.transform.localPosition;
					localPosition.x -= (xShift);
					
					obj.transform.localPosition = localPosition;
				}
			}
			else
			{
				buttons.Add(gcMain);
				
				gcMain.GetComponent<ButtonScript>().onButtonClick += OnGameCenter;
				// The original background colour is kept so that OnGameCenter can restore it when
				// the toggle is switched off.
				gcMainBackground = EB.Util.GetObjectExactMatch(gcMain, "Background").GetComponent<UISprite>();
				if(gcMainBackground != null)
					gcOriginalColor = gcMainBackground.color;
			}
		}

		// Both sub-buttons start hidden and only appear through FadeButton when the Game Center
		// toggle is switched on.
		gcAchievements = EB.Util.GetObjectExactMatch(gameObject, "GCAchievementsButton");
		gcLeaderboards = EB.Util.GetObjectExactMatch(gameObject, "GCLeaderboardsButton");

		if(gcAchievements != null)
		{
			gcAchievements.SetActive(false);
			gcAchievements.GetComponent<ButtonScript>().onButtonClick += OnGCAchievements;
		}
		
		if(gcLeaderboards != null)
		{
			gcLeaderboards.SetActive(false);
			gcLeaderboards.GetComponent<ButtonScript>().onButtonClick += OnGCLeaderboards;
		}

		// The shifts add up: on Android with TrialPay shown, the row ends a full xDiff to the left
		// of its authored position. Without TrialPay, its button is hidden and no shift is
		// applied.
		if (TrialPay.ShouldShowTrialPay()) {
			foreach(GameObject obj in buttons)
			{
				Vector3 localPosition = obj.transform.localPosition;
				localPosition.x -= (xShift);
				
				obj.transform.localPosition = localPosition;
			}
		}
		else {
			EB.Util.GetObjectExactMatch(gameObject, "TrialPayButton").SetActive(false);
		}

		tournamentCountdown = EB.Util.GetObjectExactMatch(gameObject, "Tournament_Countdown"); 

		// The vault timer has two children: Active holds the six digit labels and Waiting is shown
		// instead when no time remains. UpdateTimer switches between them.
		GameObject vaultTimer = EB.Util.GetObjectExactMatch(gameObject, "VaultTimer");
		timerActiveObject = EB.Util.GetObjectExactMatch(vaultTimer, "Active");
		timerWaitingObject = EB.Util.GetObjectExactMatch(vaultTimer, "Waiting");
		_labelHour0 = EB.Util.GetObjectExactMatch(timerActiveObject, "LabelHour0").GetComponent<UILabel>();
		_labelHour1 = EB.Util.GetObjectExactMatch(timerActiveObject, "LabelHour1").GetComponent<UILabel>();
		_labelMinute0 = EB.Util.GetObjectExactMatch(timerActiveObject, "LabelMinute0").GetComponent<UILabel>();
		_labelMinute1 = EB.Util.GetObjectExactMatch(timerActiveObject, "LabelMinute1").GetComponent<UILabel>();
		_labelSecond0 = EB.Util.GetObjectExactMatch(timerActiveObject, "LabelSecond0").GetComponent<UILabel>();
		_labelSecond1 = EB.Util.GetObjectExactMatch(timerActiveObject, "LabelSecond1").GetComponent<UILabel>();
		
		vaultCircle = EB.Util.GetObjectExactMatch(gameObject, "Vault_Circle");
		vaultCounts = EB.Util.GetObjectExactMatch(gameObject, "Vault_Count");
		
		// The character display stays hidden until OnReady turns it on, and TransitionOutTo hides
		// it again before leaving.
		cacInstance = EB.Util.GetObjectExactMatch(gameObject, "CreateACharacterInstance");
		cacInstance.SetActive(false);
		
		// Input starts enabled, but _isReady stays false until OnReady, which keeps OnBack from
		// offering to quit during the intro.
		_enableInput = true;
		_isReady = false;
		
		// Once the home screen exists, the welcome loading screen asset is unloaded and the splash
		// screen is dropped from the persistent screens.
		Assets.Unload("WelcomeLoadingScreenUI");
		
		ScreenManager.Instance.RmvPersistentScreen("SplashUI");
	}
	
	/// <summary>
	/// Refreshes the vault digits and the spin badge every frame while logged in.
	/// </summary>
	void Update() {
		UpdateTimer();
	}	
		
	/// <summary>
	/// Sets the flag checked by most button handlers; OnTrialPay ignores it, and OnBack uses
	/// _isReady instead.
	/// </summary>
	private void EnableInput(bool enable)
	{
		_enableInput = enable;
	}
	
	/// <summary>
	/// Falls back to a localised default when the user has no name yet, then trims the text with an
	/// ellipsis to fit the player button label.
	/// </summary>
	private void UpdateName() {
		string name = EB.Sparx.Hub.Instance.LoginManager.LocalUser.Name;
		if (string.IsNullOrEmpty(name)) {
			name = Localizer.GetString("ID_UI_HOME_DEFAULT_NAME");
		}
		
		GameObject button = EB.Util.GetObjectExactMatch(gameObject, "PlayerButton");
		UILabel playerName = EB.Util.FindComponent<UILabel>(button);
		UIUtils.TruncateWithEllipsis(playerName, name);
	}
	
	void UpdateCounts() {
		int messages = Sparx.Hub.Instance.GetManager<MessengerManager>().Count;
		// The badge is capped at two digits: 150 messages shows "99". A count of zero hides both
		// the circle and the number.
		messages = Mathf.Min (messages, 99);
		GameObject bg = EB.Util.GetObjectExactMatch(gameObject, "Message_Circle");
		GameObject count = EB.Util.GetObjectExactMatch(gameObject, "Message_Count");
		if(messages > 0)
		{
			bg.SetActive (true);
			count.SetActive (true);
			count.GetComponent<UILabel>().text = messages.ToString();
		}
		else {
			bg.SetActive (false);
			count.SetActive (false);
		}
	}
	
	void UpdateGachaSpinCounts () {
		int freeSpins = GachaManager.Instance.GetTotalFreeSpins();
		// The free-spin badge appears only when the hub is logged in and at least one spin is
		// available; otherwise both objects are hidden.
		bool isLoggedIn = (Sparx.Hub.Instance.State == Sparx.HubState.LoggedIn) ? true : false;
		if (freeSpins > 0 && isLoggedIn) {
			vaultCircle.SetActive(true);
			vaultCounts.SetActive(true);
			vaultCounts.GetComponent<UILabel>().text = freeSpins.ToString();		
		}
		else {
			vaultCircle.SetActive(false);
			vaultCounts.SetActive(false);
		}
	}
	
	/// <summary>
	/// Does nothing while logged out, so the labels keep their last values; OnLoginStateChanged
	/// hides the whole VaultTimer object in that state.
	/// </summary>
	void UpdateTimer() {
		if (Sparx.Hub.Instance.State == Sparx.HubState.LoggedIn) {
			int time = VaultTimer.Instance.GrantTimeLeft;
			if (time > 0) {
				NGUITools.SetActive(timerActiveObject, true);
				NGUITools.SetActive(timerWaitingObject, false);
				
				int hours, mins, secs;
				int seconds = time;
				
				// Splits the remaining seconds by integer division. For example, 3725 gives 1
				// hour, then 125 seconds left, which gives 2 minutes and 5 seconds.
				hours = Mathf.FloorToInt(seconds / (60 * 60));
				seconds -= hours * (60 * 60);
				
				mins = Mathf.FloorToInt(seconds / 60);
				seconds -= mins * 60;
				
				// Each label shows one digit, so 1:02:05 becomes 0 1 : 0 2 : 0 5.
				int hour0 = hours / 10;
				int hour1 = hours % 10;
				int min0 = mins / 10;
				int min1 = mins % 10;
				int sec0 = seconds / 10;
				int sec1 = seconds % 10;
				
				_labelHour0.text    = hour0.ToString();
				_labelHour1.text    = hour1.ToString();
				_labelMinute0.text  = min0.ToString();
				_labelMinute1.text  = min1.ToString();
				_labelSecond0.text  = sec0.ToString();
				_labelSecond1.text  = sec1.ToString();
			}
			else {
				NGUITools.SetActive(timerActiveObject, false);
				NGUITools.SetActive(timerWaitingObject, true);
			}
			// Called from here, the spin badge is refreshed every frame along with the timer.
			UpdateGachaSpinCounts();
		}
	}
	
	void OnMessageCountChanged() {
		UpdateCounts();
	}
	
	bool IsLoggedIn() {
		return (Sparx.Hub.Instance.State == Sparx.HubState.LoggedIn) ? true : false;
	}
	
	/// <summary>
	/// Needs both a login and the extended scenes pack, either bundled or as DLC. OnCampaign
	/// repeats the pack check to explain what is missing.
	/// </summary>
	bool ShouldEnableCampaignButton() {
		return IsLoggedIn() && (Assets.HasPack(extendedScenesPackName) || Assets.HasDLCPack(extendedScenesPackName));
	}

	/// <summary>
	/// The unlock structure is recalculated first, then each login-gated button is enabled from the
	/// same state. The name, counters and tournament view are refreshed last, and the tournament
	/// refresh restarts its interval.
	/// </summary>
	void OnLoginStateChanged() {
		CharacterDB.MetaData.CalculateUnlockStructure();
		bool loggedIn = IsLoggedIn();

		EB.Util.GetObjectExactMatch(gameObject, "MyRobotButton").GetComponent<MenuButtonScript>().SetEnabled(loggedIn);
		EB.Util.GetObjectExactMatch(gameObject, "OnlineButton").GetComponent<MenuButtonScript>().SetEnabled(loggedIn);
		EB.Util.GetObjectExactMatch(gameObject, "StoreButton").GetComponent<MenuButtonScript>().SetEnabled(loggedIn);
		EB.Util.GetObjectExactMatch(gameObject, "CampaignButton").GetComponent<MenuButtonScript>().SetEnabled(ShouldEnableCampaignButton());
		GameObject vaultButton = EB.Util.GetObjectExactMatch(gameObject, "VaultButton");
		vaultButton.GetComponent<MenuButtonScript>().SetEnabled(loggedIn);
		
		// When logged in, the countdown replaces the vault button's plain label; when logged out,
		// the label comes back.
		if (Sparx.Hub.Instance.State == Sparx.HubState.LoggedIn) {
			EB.Util.GetObjectExactMatch(gameObject, "VaultTimer").SetActive(true);
			EB.Util.GetObjectExactMatch(vaultButton, "Label").SetActive(false);
		}
		else {
			EB.Util.GetObjectExactMatch(gameObject, "VaultTimer").SetActive(false);
			EB.Util.GetObjectExactMatch(vaultButton, "Label").SetActive(true);
		}
		
		UpdateName();
		UpdateCounts();
		UpdateGachaSpinCounts();
		UpdateTournament();
	}

	private void ShowMotd()
	{
		// If a message of the day arrives, it opens in a web dialog with its title and uri. If
		// none arrives, ProcessFullScreenPopups runs again; LastMotdShown already equals today by
		// then, so the Motd branch is skipped and a later step runs.
		Sparx.Hub.Instance.GetManager<MessengerManager>().LoadMotd(SafeAction.Wrap(this, delegate(Hashtable motd) {
			if (motd != null) {
				string url = Dot.String("uri", motd, string.Empty);
				Hashtable query = Dot.Object("query", motd, (Hashtable)null);
				string title = Dot.String("title", motd, string.Empty);
				
				GameObject webView = ScreenManager.Instance.OpenPopup("WebViewDialogUI", false, true);
				webView.GetComponent<WebViewDialogUI>().OpenUrl(title, url, null);
			}
			else {
				ProcessFullScreenPopups();
			}
		}));
	}
	
	/// <summary>
	/// Returns true only when logged in. When offline, it also asks whether to log in. Any other
	/// hub state returns false without a prompt.
	/// </summary>
	private bool RequireLogin() {
		Sparx.HubState state = EB.Sparx.Hub.Instance.State;
		if (state == Sparx.HubState.LoggedIn) {
			return true;
		}
		else if (state == Sparx.HubState.Offline) {
			ScreenManager.Instance.Confirmation(true, "ID_UI_LOGIN_OFFLINE_TITLE", "ID_UI_LOGIN_OFFLINE_BODY", "ID_UI_COMMON_YES", "ID_UI_COMMON_NO", OnRequireLoginResponse);
		}
		return false;
	}
	
	/// <summary>
	/// With no weapons, it shows an error whose single button leads to the store, and it blocks the
	/// online mode.
	/// </summary>
	private bool RequireInventory() {
		if (!InventoryDB.HasWeapons()) {
			ScreenManager.Instance.Confirmation(true, "ID_UI_ERROR_TITLE", "ID_UI_INVENTORY_NOWEAPONS", "ID_UI_RESULTS_STORE", null, OnRequireStoreResponse);
			return false;
		}
		return true;
	}
	
	private void OnRequireLoginResponse(ConfirmationDialogUI.ButtonIds buttonId) {
		// The left button is the Yes choice from RequireLogin's dialog and starts a login.
		if (buttonId == ConfirmationDialogUI.ButtonIds.Left) {
			Setup.Instance.Login(false);
		}
	}
	
	private void OnRequireStoreResponse(ConfirmationDialogUI.ButtonIds buttonId) {	
		if (buttonId == ConfirmationDialogUI.ButtonIds.Left) {
			// The left button is the store button of RequireInventory's dialog.
			OnStore(gameObject);
		}
	}
	
	/// <summary>
	/// Swaps the Standings and Tournament buttons depending on whether a tournament is active, and
	/// clears the rank label until the counter fills it.
	/// </summary>
	private void UpdateTournament() {
		TournamentManager.TournamentInfo activeTournament = Sparx.Hub.Instance.GetManager<TournamentManager>().Active;
		if (activeTournament != null) {
			EB.Util.SetActiveRecursive(gameObject, "StandingsButton", false);
			EB.Util.SetActiveRecursive(gameObject, "TournamentButton", true);
			UIUtils.SetLabelContents(gameObject, "TourneyRank", string.Empty);
			UIUtils.SetLabelContents(gameObject, "TourneyLive", "ID_UI_HOME_TOURNAMENT_LIVE");
		}
		else {
			EB.Util.SetActiveRecursive(gameObject, "StandingsButton", true);
			EB.Util.SetActiveRecursive(gameObject, "TournamentButton", false);
			UIUtils.SetLabelContents(gameObject, "TourneyRank", string.Empty);
			UIUtils.SetLabelContents(gameObject, "TourneyLive", string.Empty);
		}
		
		// The old interval is cleared before a new one starts, so repeated login-state changes
		// don't stack ticks. The immediate call fills the labels without waiting the first 1000
		// ms.
		Coroutines.ClearInterval(_tournamentUpdate);
		_tournamentUpdate = Coroutines.SetInterval(UpdateTournamentCounter, 1000);
		UpdateTournamentCounter();
	}
	
	private void UpdateTournamentCounter() {
		TournamentManager.TournamentInfo activeTournament = Sparx.Hub.Instance.GetManager<TournamentManager>().Active;
		if (activeTournament != null) {
			// The time left is clamped at zero. Anything over one day is shown in whole days,
			// rounded up; for example, 90000 s gives (90000+86399)/86400 = 2. Exactly 86400 s or
			// less uses the clock format.
			int timeLeft = Mathf.Max(0, activeTournament.ends - EB.Time.Now);
			if (timeLeft > 86400) {
				int days = (timeLeft + (86400 - 1)) / 86400; // Round up
				UIUtils.SetLabelContents(tournamentCountdown, Localizer.Format("ID_UI_HOME_TOURNAMENT_COUNTDOWN_DAYS", days));
			}
			else {
				string time = Localizer.FormatTime(timeLeft, true);
				UIUtils.SetLabelContents(tournamentCountdown, Localizer.Format("ID_UI_HOME_TOURNAMENT_COUNTDOWN_TIMER", time));
			}
			
			// A rank of zero or less counts as unranked and clears the label.
			if (activeTournament.rank > 0) {
				UIUtils.SetLabelContents(gameObject, "TourneyRank", Localizer.Format("ID_UI_HOME_TOURNAMENT_RANK", "#" + activeTournament.rank));
			}
			else {
				UIUtils.SetLabelContents(gameObject, "TourneyRank", string.Empty);
			}
		}
	}
	
	/// <summary>
	/// Stops the tournament tick while the screen is disabled; the next UpdateTournament call
	/// creates a new interval.
	/// </summary>
	void OnDisable() {
		Coroutines.ClearInterval(_tournamentUpdate);
		_tournamentUpdate = null;
	}
	/// <summary>
	/// The order matters: the status bar, background, labels and login state are brought up to date
	/// before ProcessFullScreenPopups decides which popup or transition to show on top of this
	/// screen.
	/// </summary>
	void OnOpenPopup() {
		EB.Debug.Log("OPEN POPUP ON HOMEUI");
		ScreenManager.Instance.AddPersistentScreen("StatusBar");
		
		GameObject statusBar = ScreenManager.Instance.GetPersistentScreen("StatusBar");
		if (statusBar != null && !statusBar.activeSelf) {
			NGUITools.SetActive(statusBar, true);
		}
		
		UpdateName();
		UpdateCounts();
		
		GameObject bg = ScreenManager.Instance.AddPersistentScreen("BackgroundUI");
		BackgroundUI bgUi = EB.Util.FindComponent<BackgroundUI>(bg);
		bgUi.ShowCliff(true);
		
		CacDisplay cacDisplay = EB.Util.FindComponent<CacDisplay>(gameObject);
		if (cacDisplay != null) {
			cacDisplay.SwapFace = false;
		}

		if (CampaignData.Instance.IsCampaignPlus()) {
			GameObject practice = EB.Util.GetObjectExactMatch(gameObject, "Practice");
			UILabel label = EB.Util.FindComponent<UILabel>(practice);
			label.text = "ID_UI_CAMPAIGN_TITLE_PLUS";
		}
		UpdateTimer();
		OnLoginStateChanged();
		ProcessFullScreenPopups();
	}
	
	/// <summary>
	/// Reached when the intro transitions finish, through RunTransitions. When offline, it returns
	/// right after marking the screen ready, so no tutorial starts.
	/// </summary>
	public void OnReady() {
		
		EBUI_TransitionManager.Instance.HackClear();
		ScreenManager.Instance.EnableTransitionBlocker(false);
		ScreenManager.Instance.ResetCameraClearFlags();
		cacInstance.SetActive(true);
		CharacterManager.Instance.UpdateLocalCharacter();
		_isReady = true;

		Sparx.HubState state = EB.Sparx.Hub.Instance.State;
		if (state == Sparx.HubState.Offline)
			return;
		
		// Tutorials are checked in order, and only the first one that applies starts: first boot,
		// then a name prompt, then the vault tutorial, then the multiplayer tutorial.
		if(!Profile.Instance.IsTutorialDone(TUTORIAL_FIRSTBOOT)) {
			UnityEngine.Object obj = EB.Assets.Load("Prefab_Sequences/sequence_firstboot");
			Object.Instantiate(obj);
		}
		else {
			string playerName = EB.Sparx.Hub.Instance.LoginManager.LocalUser.Name;
			if (EB.Sparx.Hub.Instance.LoginManager.LoginState == EB.Sparx.LoginState.LoginComplete) {
				if (string.IsNullOrEmpty(playerName)) {
					EB.Sparx.Hub.Instance.LoginManager.ChangeName();
				}
				else if (!Profile.Instance.IsTutorialDone(TUTORIAL_VAULT) && !Profile.Instance.IsTutorialDone(TUTORIAL_MP)) {
					Object o = EB.Assets.Load("Prefab_Sequences/sequence_tutorial_vault");

					// A tutorial token is granted only if the player holds none, so entering again
					// doesn't add a second one. The sequence is created without waiting for the
					// grant's callback, which only reports errors.
					int tutorialTokens = Sparx.Hub.Instance.GachaManager.GetTokenCount(GachaManager.GachaConfig.DefaultTutorialBoxName);
					if (tutorialTokens == 0) {
						Sparx.Hub.Instance.GachaManager.AddTokenForBox(
							GachaManager.GachaConfig.DefaultTutorialGroupName,
							GachaManager.GachaConfig.DefaultTutorialGroupName,
							delegate (string error, int tutorialTokenCount) {
								if (!string.IsNullOrEmpty(error)) {
									UnityEngine.Debug.LogError("Can not add free token for tutorial: " + error);
									ScreenManager.Instance.ShowError("ID_SPARX_ERROR_UNKNOWN", null);
								}
							});
					} else {
						EB.Debug.Log("HomeUI > OnReady: can not give out more than 1 token for tutorial");
					}

					Object.Instantiate(o);
				}
				else if (!Profile.Instance.IsTutorialDone(TUTORIAL_MP)) {

					// Brings the tutorial weapon count to exactly four: 6 uses up 2, and 1 adds 3.
					int rifleCount = EB.Sparx.Hub.Instance.InventoryManager.GetCount(ELEPHANT_GUN_NAME);
					if (rifleCount > 4) {
						int deletedRifle = EB.Sparx.Hub.Instance.InventoryManager.UseItem(ELEPHANT_GUN_NAME, rifleCount - 4);
						UnityEngine.Debug.LogWarning("Removing elephant gun from " + rifleCount + " to " + deletedRifle + " for tutorial_mp");
					} 
					else if (rifleCount < 4) {
						int addedRifle = EB.Sparx.Hub.Instance.InventoryManager.AddItem (ELEPHANT_GUN_NAME, 4 - rifleCount);
						UnityEngine.Debug.LogWarning("Adding elephant gun from " + rifleCount + " to " + addedRifle + " for tutorial_mp");
					}

					UnityEngine.Object obj = EB.Assets.Load("Prefab_Sequences/sequence_tutorial_mp");
					Object.Instantiate(obj); 
				}
				else {
					// Clear series gacha raward once tutorial is done
					if (ScreenManager.Instance.GetPopup("LobbyUI") == null) {
						Profile.Instance.ClearSeriesGachaAwards();
					}
				}
			}
		}
	}

	/// <summary>
	/// These keys are passed to Profile.IsTutorialDone, so changing them changes which stored
	/// tutorial flags are read.
	/// </summary>
	public const string TUTORIAL_FIRSTBOOT = "firstboot_shown";
	public const string TUTORIAL_MP	= "mp";
	public const string TUTORIAL_VAULT = "vault";
	public const string ELEPHANT_GUN_NAME = "Elephant Gun";
	
	
	/// <summary>
	/// Checks in priority order. While offline, before first boot or the multiplayer tutorial,
	/// without a player name, or while LobbyUI is open, popups are skipped and only the intro
	/// transitions run.
	/// </summary>
	private void ProcessFullScreenPopups() {
		
		Sparx.HubState state = EB.Sparx.Hub.Instance.State;
		string playerName = EB.Sparx.Hub.Instance.LoginManager.LocalUser.Name;	
		if (state == Sparx.HubState.Offline ||
		    !Profile.Instance.IsTutorialDone(TUTORIAL_FIRSTBOOT) ||
		    string.IsNullOrEmpty(playerName) ||
		    !Profile.Instance.IsTutorialDone(TUTORIAL_MP) ||
			ScreenManager.Instance.GetPopup("LobbyUI") != null) {
			ScreenManager.Instance.FadeOut();
			RunTransitions();
		}
		else if (_beginnerSaleGotoStore) {
			ScreenManager.Instance.FadeOut();
			
			_beginnerSaleGotoStore = false;
			GameObject popup = ScreenManager.Instance.OpenPopup("StoreCurrencyUI", false, true);
			StoreCurrencyUI storeCurrencyPopup = EB.Util.FindComponent<StoreCurrencyUI>(popup);
			storeCurrencyPopup.currencyType = CurrencyType.Hard;
		}
		else {
			// A whole day index, in the same units as LastMotdShown: 172800 seconds gives day 2.
			int today = EB.Time.Now / (24 * 60 * 60);
			
			// Only the first matching popup is chosen: daily offers, then the beginner sale, then
			// the free gacha spin, then the once-a-day message.
			if (ShouldShowDailyOffers) {
				ScreenManager.Instance.FadeOut();
				StartCoroutine(TransitionBeginnerFlowPopup("DailyOffersUI"));
			}
			else if (ShouldShowBeginnersSale) {
				ScreenManager.Instance.FadeOut();
				StartCoroutine(TransitionBeginnerFlowPopup("BeginnerSaleUI"));
			}
			else if (ShouldShowFreeGachaSpin) {
				ScreenManager.Instance.FadeOut();
				
				Profile.Instance.GachaSpinCollectionSeen = true;
				ScreenManager.Instance.OpenPopup("GachaUI", false, false);
			}
			else if (today != LastMotdShown) {
				ScreenManager.Instance.FadeOut();
				StartCoroutine(TransitionBeginnerFlowPopup("Motd"));
			}
			else {
				RunTransitions();
			}
		}
	}
	
	/// <summary>
	/// After a 0.4 s delay, this gives up if any popup other than HomeUI is on the stack, so these
	/// beginner-flow popups never open over another screen.
	/// </summary>
	private System.Collections.IEnumerator TransitionBeginnerFlowPopup(string popupName) {
		
		// No popups (besides our screen) are being shown
		yield return new WaitForSeconds(0.4f);
		
		foreach (ScreenManager.PopupInfo screenInfo in ScreenManager.Instance.GetPopupStack()) {
			if (screenInfo.name != "HomeUI") {
				yield break;
			}
		}
		
		if ("DailyOffersUI".Equals(popupName)) {
			GameObject popupObj = ScreenManager.Instance.OpenPopup("DailyOffersUI", false, true);
			PopupScript popup = popupObj.GetComponent<PopupScript>();
			popup.SetParentScreen(gameObject);
		}
		else if ("BeginnerSaleUI".Equals(popupName)) {
			// The seen flag is set only when the sale popup actually opens; if the coroutine exits
			// early, the sale is offered again next time.
			Profile.Instance.BeginnerSalePopupSeen = true;
			GameObject popupObj = ScreenManager.Instance.OpenPopup("BeginnerSaleUI", false, true);
			PopupScript popup = popupObj.GetComponent<PopupScript>();
			popup.SetParentScreen(gameObject);
		}
		else if ("Motd".Equals(popupName))
		{
			// Records today's day index before loading, so a ShowMotd that finds no message can
			// re-enter ProcessFullScreenPopups without looping.
			LastMotdShown = EB.Time.Now / (24 * 60 * 60);
			ShowMotd();
		}
	}
	
	public void OnBeginnerSaleOfferBuyPressed() {
		_beginnerSaleGotoStore = true;
	}	
	
	public void ScreenOutroDone() {
	}
	/// <summary>
	/// Runs the intro transitions with OnReady as the completion. When waitForCinematic has just
	/// set playedCinematic, this call clears the flag and skips the intro once.
	/// </summary>
	public void RunTransitions() {
		
		if (!playedCinematic) {
			ScreenManager.Instance.FadeOut();
			
			EBUI_TransitionManager.Instance.RunIntroTransitions(gameObject, SafeAction.Wrap(this, OnReady));
		}
		else { // Cinematic check
			playedCinematic = false;
		}
	}
	
	void OnLoadingScreenClosed() {
	}
	
	void OnOptions(GameObject g) {
		if (_enableInput) {
			ScreenManager.Instance.OpenPopup("OptionsUI");
		}
	}
	
	void OnMyRobot(GameObject g) {
		if(_enableInput && RequireLogin()) {
			TransitionOutTo("MyStuffUI");
		}
	}
		
	void OnOnline(GameObject g) {		
		// The checks run left to right, so the inventory dialog can only appear once the player is
		// logged in.
		if (_enableInput && RequireLogin() && RequireInventory()) {
			TransitionOutTo("MatchmakingGameModeSelectUI");
		}
	}
	
	void OnCampaign(GameObject g) {
		if (_enableInput && RequireLogin()) {

			// Without the pack, the dialog's left button quits the application in a build and only
			// closes BlockingUI in the editor; the other button also closes BlockingUI.
			if (!Assets.HasPack(extendedScenesPackName) && 
			    !Assets.HasDLCPack(extendedScenesPackName)) {
				
				GameObject completeCampaignDlg = ScreenManager.Instance.OpenPopup("ConfirmationDialogUI");
				ConfirmationDialogUI confirmPopup = EB.Util.FindComponent<ConfirmationDialogUI>(completeCampaignDlg);
				
				confirmPopup.SetParameters(
					true, 
					"ID_UI_NEW_CONTENT_REQUIRED",
					"ID_UI_NEW_CONTENT_TITLE",
					"ID_UI_NEW_CONTENT_BUTTON",
					string.Empty);
				
				confirmPopup.callback = delegate(ConfirmationDialogUI.ButtonIds id) {
					if (id == ConfirmationDialogUI.ButtonIds.Left) {
						if (Application.isEditor) {
							ScreenManager.Instance.ClosePopup("BlockingUI");
						}
						else {
							Application.Quit();
						}
					}
					else {
						ScreenManager.Instance.ClosePopup("BlockingUI");
					}
				};
			}
			else {
				TransitionOutTo("SinglePlayerUI");
			}
		}
	}
	
	/// <summary>
	/// Unlike the other menu buttons, Practice needs no login.
	/// </summary>
	void OnPractice(GameObject g) {
		if(_enableInput) {
			TransitionOutTo("CampaignUI");
		}
	}
		
	/// <summary>
	/// These tutorial callbacks skip both the input flag and the login check.
	/// </summary>
	void OnFirstBootTutorial() {
		TransitionOutTo("CampaignUI");
	}
	void OnMultiplayerTutorial() {
		TransitionOutTo("MatchmakingGameModeSelectUI");
	}
		
	void OnStore(GameObject g) {
		if(_enableInput && RequireLogin()) {
			TransitionOutTo("StoreUI");
		}
	}

	void OnSelectName(GameObject go) {
		if(_enableInput && RequireLogin()) {
			EB.Sparx.Hub.Instance.LoginManager.ChangeName();
		}
	}
	
	void OnGacha(GameObject g) {
		if (_enableInput && RequireLogin()) {
			TransitionOutTo("GachaUI");
		}
	}
	
	
	/// <summary>
	/// Offers to quit only while _isReady is true, which is between OnReady and the next
	/// TransitionOutTo.
	/// </summary>
	void OnBack(GameObject g) {
		if (_isReady) {
			ScreenManager.Instance.Confirmation(true, "ID_UI_QUIT_CONFIRMATION_QUIT", "ID_UI_QUIT_CONFIRMATION", "ID_UI_QUIT_CONFIRMATION_QUIT", "ID_UI_COMMON_NO", 
				delegate(ConfirmationDialogUI.ButtonIds buttonId) {
				if (buttonId == ConfirmationDialogUI.ButtonIds.Left) {
					Application.Quit();
				}
			});
		}
	}
	
	
	/// <summary>
	/// Clears _isReady so that Back is ignored during the outro. The first visit to SinglePlayerUI,
	/// while ShownAsteroid is false, is redirected to the opening cinematic.
	/// </summary>
	void TransitionOutTo(string targetScreen) {
		_isReady = false;

		if (!SinglePlayerUI.ShownAsteroid && targetScreen == "SinglePlayerUI")
			targetScreen = "CampaignFirstCinematicUI";

		EBUI_TransitionManager.Instance.RunOutroTransitions(
		        gameObject, 
		        delegate {						
						// The campaign screens open inside a fade-in callback, and the cinematic
						// is then watched by waitForCinematic. Other screens open as soon as the
						// outro ends. In both cases the character display is hidden first.
						if (targetScreen == "CampaignFirstCinematicUI" || targetScreen == "SinglePlayerUI") {
							ScreenManager.Instance.FadeIn(
							        delegate {
								cacInstance.SetActive(false);
								
								GameObject obj = ScreenManager.Instance.OpenPopup(targetScreen, false, false);
								
								if (targetScreen == "CampaignFirstCinematicUI")
									StartCoroutine(waitForCinematic(obj));
							}
							);
						}
						else {
							cacInstance.SetActive(false);
							GameObject obj = ScreenManager.Instance.OpenPopup(targetScreen, false, false);
						}
		        }
		);
	}
	
	/// <summary>
	/// Sets playedCinematic so the next RunTransitions skips the intro once. The loop polls every
	/// frame until the cinematic object is destroyed, which Unity's equality check reports as null,
	/// and then fades into SinglePlayerUI.
	/// </summary>
	System.Collections.IEnumerator waitForCinematic (GameObject cinematicScreen) {
		playedCinematic = true;
		
		while (cinematicScreen != null) {
			yield return new WaitForEndOfFrame();
		}
		
		ScreenManager.Instance.FadeIn(delegate {
			ScreenManager.Instance.OpenPopup("SinglePlayerUI", false, false);
		});
	}
	
	void OnMessages(GameObject g) {
		LoadWebPage(PageType.Messages);
	}
	
	void OnTournaments(GameObject g) {
		LoadWebPage(PageType.Tournaments);
	}

	void OnTrialPay(GameObject g) {
		string offerName = string.Empty;
		offerName = "TrialPay_Android";

		EB.Debug.Log("> HomeUI > OnTrialPay > offername:"+offerName);
		// Opens the returned offer URL in the system browser only when it is non-empty.
		Sparx.Hub.Instance.WalletManager.GetOfferUrl(offerName, SafeAction.Wrap(this, (string err, string url) => {
			EB.Debug.Log("> HomeUI > OnTrialPay > offer URL:"+((url != null)?url:"<null>"));
			if(!string.IsNullOrEmpty(url))
				Application.OpenURL(url);
		}));
	}

    /// <summary>
    /// In normal mode this builds endpoint + "/web?page=&lt;int&gt;&amp;stoken=&lt;token&gt;";
    /// Tournaments gives page=1, and a missing token becomes an empty value. Debug mode returns a
    /// fixed page for each type instead.
    /// </summary>
    private static string GenerateWebViewUrl(PageType page, bool debug = false)
    {
        string ret;
        if (!debug)
        {
            string endPoint = Sparx.Hub.Instance.ApiEndPoint.Url;
            string token = Sparx.Hub.Instance.ApiEndPoint.GetData("stoken") ?? string.Empty;
            ret = string.Format("{0}/web?page={1}&stoken={2}", endPoint, (int)page, token);
        }
        else
        {
            switch (page)
            {
                case PageType.Messages: 	ret = "http://www.example.com"; break;
                case PageType.Tournaments: 	ret = "http://www.iana.org/domains/reserved"; break;
                case PageType.HallOfFame:	ret = "http://www.iana.org/numbers"; break;
                case PageType.Help:			ret = "http://www.iana.org/numbers"; break;
                default: 					ret = "http://www.iana.org/about"; break;
			}
		}
		return ret;
	}

    public static void OpenWebPage(PageType page, bool debug = false)
    {
		// An open ResultsUI is sent OnBack first; DontRequireReceiver means nothing fails if it
		// has no such handler.
		GameObject resultsPopup = ScreenManager.Instance.GetPopup("ResultsUI");
		if (resultsPopup != null)
		{
			ResultsUI resultsUI = resultsPopup.GetComponent<ResultsUI>();

			if (resultsUI != null)
			{
				resultsPopup.SendMessage("OnBack", resultsPopup, SendMessageOptions.DontRequireReceiver);
			}
		}

		string webViewUrl = GenerateWebViewUrl(page, debug);

		// All four tabs are always built, each with its own URL, fallback root URL, icon and a
		// badge keyed by the PageType value. The page argument only chooses the initial URL.
		List<Dictionary<string, object>> tabs = new List<Dictionary<string, object>>();
		{
			// MESSAGES
			var tab0 = new Dictionary<string, object>();
			tab0.Add("Url", GenerateWebViewUrl(PageType.Messages, debug));
			tab0.Add("AltRootUrl", "http://api.game-dev.example/web/messages");
			tab0.Add("Image", "drawable/message");

			var badge0 = new Dictionary<string, object>();
			badge0.Add("Id", (int)PageType.Messages);
			badge0.Add("LeftMargin", 75);
			badge0.Add("TopMargin", 5);
			tab0.Add("Badge", badge0);
			tabs.Add(tab0);


			// TOURNAMENTS
			var tab1 = new Dictionary<string, object>();
			tab1.Add("Url", GenerateWebViewUrl(PageType.Tournaments, debug));
			tab1.Add("AltRootUrl", "http://api.game-dev.example/web/tournaments");
			tab1.Add("Image", "drawable/trophy");
			
			var badge1 = new Dictionary<string, object>();
			badge1.Add("Id", (int)PageType.Tournaments);
			badge1.Add("LeftMargin", 75);
			badge1.Add("TopMargin", 5);
			tab1.Add("Badge", badge1);
			tabs.Add(tab1);

			// HALL OF FAME
			var tab2 = new Dictionary<string, object>();
			tab2.Add("Url", GenerateWebViewUrl(PageType.HallOfFame, debug));
			tab2.Add("AltRootUrl", "http://api.game-dev.example/web/halloffame");
			tab2.Add("Image", "drawable/halloffame");
			var badge2 = new Dictionary<string, object>();
			badge2.Add("Id", (int)PageType.HallOfFame);
			badge2.Add("LeftMargin", 75);
			badge2.Add("TopMargin", 5);
			tab2.Add("Badge", badge2);
			tabs.Add(tab2);


			// HELP
			var tab3 = new Dictionary<string, object>();
			tab3.Add("Url", GenerateWebViewUrl(PageType.Help, debug));
			tab3.Add("AltRootUrl", "http://api.game-dev.example/web/help");
			tab3.Add("Image", "drawable/help");
			var badge3 = new Dictionary<string, object>();
			badge3.Add("Id", (int)PageType.Help);
			badge3.Add("LeftMargin", 75);
			badge3.Add("TopMargin", 5);
			tab3.Add("Badge", badge3);
			tabs.Add(tab3);
		}

		var titleBar = new Dictionary<string, object>();
		titleBar.Add("CloseImage", "drawable/home");

		titleBar.Add("BackgroundColour", 0xFF1E826D);
		titleBar.Add("TextColour", 0xFFFFFFFF);
		titleBar.Add("OnTop", false);
		titleBar.Add("ExpandToFit", true);
		titleBar.Add("BadgeImage", "drawable/badge");
		titleBar.Add("HiResImagePostFix", "_high");

		// The whole structure is turned into JSON and passed with the initial URL to the Android
		// activity's WebViewShowFullscreen, which reports success as a bool.
		var root = new Dictionary<string, object>();
		root.Add("titleBar", titleBar);
		root.Add("tabs", tabs);
		root.Add("targetWidth", 1024);
		root.Add("BackgroundColour", 0xFFFFFFFF);

		AndroidJavaClass jc = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		if(jc != null) {
			AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity");
			if(activity != null) {
				bool ret = activity.Call<bool>("WebViewShowFullscreen", webViewUrl, JSON.Stringify(root));
				if(ret) {
					UnityEngine.Debug.Log ("!*!*!*OpenWebView: Success");
				} else {
					UnityEngine.Debug.LogError ("!*!*!*OpenWebView Failed - OpenWebView returned false. Check FacebookIAP stream for more info");
				}
			} else {
				UnityEngine.Debug.LogError ("!*!*!*OpenWebView Init: Failed - Could not get the currentActivity");
			}
		} else {
			UnityEngine.Debug.LogError ("!*!*!*OpenWebView Init: Failed - com.unity3d.player.UnityPlayer lookup failed");
		}
    }
	
	private void LoadWebPage(PageType page) {
		if (_enableInput && RequireLogin()) {
			OpenWebPage(page);
		}
	}
	
	/// <summary>
	/// Toggles the Game Center group: the two sub-buttons fade in or out, the live tournament label
	/// is hidden while they show, and the main button keeps its click colour as a highlight.
	/// </summary>
	void OnGameCenter(GameObject go)
	{
		if(_enableInput)
		{
			gcActivated = !gcActivated;
			EB.Util.GetObjectExactMatch(gameObject, "TourneyLive").SetActive(!gcActivated);
			StartCoroutine(FadeButton(gcAchievements, gcActivated));
			StartCoroutine(FadeButton(gcLeaderboards, gcActivated));
			
			ButtonScript script = gcMain.GetComponent<ButtonScript>();
			if(gcActivated)
				gcMainBackground.color = script.clickColor;
			else
				gcMainBackground.color = gcOriginalColor;
		}
	}
	
	/// <summary>
	/// When fading out, the ButtonScript is disabled first so the button can't be clicked mid-fade,
	/// and the object is deactivated at the end. When fading in, the object is activated at alpha 0
	/// and made clickable only after 0.25 s. Alpha follows curTime/0.25, so at 0.1 s a fade-in is
	/// at 0.4.
	/// </summary>
	System.Collections.IEnumerator FadeButton(GameObject go, bool fadeIn)
	{	
		if(!fadeIn)
			go.GetComponent<ButtonScript>().enabled = false;
		else
			go.SetActive(fadeIn);
		
		var widgets = go.GetComponentsInChildren<UIWidget>();
		for(int i = 0; i < widgets.Length; ++i)	
			widgets[i].alpha = fadeIn ? 0 : 1;
		
		float animationTime = 0.25f;
		float curTime = 0;
		while(curTime < animationTime)
		{
			curTime += UnityEngine.Time.deltaTime;
			float alpha = curTime / animationTime;
			for(int i = 0; i < widgets.Length; ++i)	
				widgets[i].alpha = fadeIn ? alpha : 1 - alpha;
			yield return new WaitForFixedUpdate();
		}
		
		if(fadeIn)
		{
			go.GetComponent<ButtonScript>().enabled = true;
		}
		else
		{
			go.SetActive(false);
		}
	}
	
	void OnGCAchievements(GameObject go)
	{
		if(_enableInput)
			EB.Sparx.Hub.Instance.GameCenterManager.ShowAchievementsUI();
	}
	
	void OnGCLeaderboards(GameObject go)
	{
		if(_enableInput)
			EB.Sparx.Hub.Instance.GameCenterManager.ShowLeaderboardUI();
	}
		
	/// <summary>
	/// Pack name checked by ShouldEnableCampaignButton and OnCampaign.
	/// </summary>
	public const string  extendedScenesPackName = "scenes_ext";
	GameObject timerActiveObject;
	GameObject timerWaitingObject;
	GameObject tournamentCountdown;

	UILabel _labelHour0;
	UILabel _labelHour1;
	UILabel _labelMinute0;
	UILabel _labelMinute1;
	UILabel _labelSecond0;
	UILabel _labelSecond1;

	GameObject vaultCounts;
	GameObject vaultCircle;
	GameObject cacInstance;

	/// <summary>
	/// Handle returned by Coroutines.SetInterval. It is kept so UpdateTournament and OnDisable can
	/// cancel the tick.
	/// </summary>
	object _tournamentUpdate = null;
	
	bool _enableInput = false;
	/// <summary>
	/// Set by waitForCinematic and cleared by the next RunTransitions, which then skips the intro
	/// once.
	/// </summary>
	bool playedCinematic = false;
	
	bool _isReady = false;
	
	GameObject gcAchievements;
	GameObject gcLeaderboards;
	GameObject gcMain;
	/// <summary>
	/// Current state of the Game Center toggle; it starts off to match the hidden sub-buttons.
	/// </summary>
	bool gcActivated = false;
	Color gcOriginalColor = Color.white;
	UISprite gcMainBackground;
	bool _beginnerSaleGotoStore = false;
}
