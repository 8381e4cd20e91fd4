/*
 * Runs the in-match heads-up display. Awake looks up named child objects, instantiates the chat,
 * weapon-store, boost-store and (outside plain single player) impulse-purchase prefabs, and caches
 * their widgets. Start waits for OnPlayerReady to supply the player control before binding anchors
 * to the UI camera. The turn and game timers are coroutines started by name so they can be stopped
 * and restarted. A turn timer that runs out starts a one-second timer, ticked in LateUpdate, which
 * shows the signal-problem icon unless ReceivedServerSignal stops it first. Weapon-selected and
 * weapon-fired notifications refresh the weapon texture, counts and teleport toggle, and can queue
 * a purchase popup that shows when the turn timer ends or is cleared.
 */
using UnityEngine;
using Time = UnityEngine.Time;
using System.Collections;
using System.Collections.Generic;
using EB;
using Replication = EB.Replication;
using EB.Sparx;
using EB.Sequence;

public class GameHUD : MonoBehaviour 
{
	/// <summary>
	/// Read in Awake to choose whether the chat UI and boost button are active, so it must be
	/// assigned before this HUD awakes; the struct default has no flags set, which hides both.
	/// </summary>
	public static GameHUD.Settings _settings;

	private const int GAME_TIME_SLIDER_TOTAL_STEPS = 100;

	//
	// Texture Name Constants
	//
	private const string TURN_TIMER_SPRITE_NORMAL = "hud_turn_timer_disk";
	/// <summary>
	/// Swapped in by _ShowTurnTimer, with a red tint, once the remaining turn time drops below
	/// _turnTimerRedThreshold.
	/// </summary>
	private const string TURN_TIMER_SPRITE_RED = "hud_turn_timer_slice";

	private const string TURN_CIRCLE_TEX_NAME = "hud_character_turn_circle";
	private const string CROWN_TEX_NAME = "hud_character_crown_icon";

	private const string PORTRAIT_BG_SPRITE_NORMAL = "hud_portrait_bg";
	private const string PORTRAIT_BG_SPRITE_HIGHLIGHTED = "hud_portrait_outline";

	/// <summary>
	/// OnWeaponSelected shows the active sprite only while the teleport grenade is the selected
	/// weapon.
	/// </summary>
	private const string TELEPORT_SPRITE_ACTIVE = "hud_teleport_button_ON";
	private const string TELEPORT_SPRITE_INACTIVE = "hud_teleport_button_OFF";

	public GameObject _chatUiPrefab;
	public GameObject _weaponUiPrefab;
	public GameObject _boostUiPrefab;
	public GameObject _impulseBuyPrefab;

	/// <summary>
	/// Assigned in OnPlayerReady; Start polls until it is set, and OnTeleportButtonPressed reads
	/// IsAiming from it.
	/// </summary>
	private PlayerControlByGUI 	_playerControl;

	// - Timer label earns red tint at (when unpaused) at specified time-left
	private float				_turnTimerRedThreshold;

	// - Messages
	private UILabel 	_message;
	private UILabel 	_message2;
	
	// - Turn Timer
	private UILabel		_turnTimerLbl;
	private UISprite	_turnTimerTex;
	private UIFilledSprite	_turnTimerDisk;

	// - Signal problem indicator
	private UISprite	_signalProblemIndicator;

	// - Game Timer
	private UILabel		_gameTimeLeftLbl;

	// teleport button
	private UISprite 			_teleportButtonSprite;

	// Texture
	private UITexture			_weaponUiTexture;

	//Weapon Count
	private UISprite			_weaponCountCircle;
	private UILabel				_weaponCount;
	/// <summary>
	/// Captured in Awake so UpdateCounts can restore the circle after tinting it red for a count of
	/// one or less.
	/// </summary>
	private Color				_weaponCountCircleDefaultColor;

	private UILabel				_teleportCount;
	private UILabel				_pointsAccumulatorLabel;

	// Player Portraits
	private Dictionary<uint,GameObject>	_playerPortraits = new Dictionary<uint, GameObject>();

	private HudChat				_hudChat;
	private ChatUI				_chatUI;

	// Emotes Panel
	private EmotesPanel			_emotesPanel;

	// Subscreens
	private HUDSubscreenManager 	_subscreenManager;

	private ImpulseWeaponPurchaseUI	_impulseUI;

	const 	string 	kTeleportGrenadeName = "Teleport Grenade";
	/// <summary>
	/// -1 marks the arsenal index as not resolved yet; the property below fills it on first use.
	/// </summary>
	int	     _teleportWeaponId = -1;
	protected int teleportWeaponId
	{
		get
		{
			// Scans every weapon slot by exact name and does not stop at the first hit, so the
			// last match wins. If no weapon matches, the field stays -1 and the scan repeats on
			// every access. For example, if the grenade sits at slot 4, the first access stores 4
			// and later accesses return it directly.
			if (_teleportWeaponId == -1)
			{
				int count = Arsenal.NumItems(InventoryItem.Category.Weapon);
				for (int weaponIdx = 0; weaponIdx < count; ++weaponIdx)
				{
					if (Arsenal.ItemName(InventoryItem.Category.Weapon, weaponIdx) == kTeleportGrenadeName)
					{
						_teleportWeaponId = weaponIdx;
					}
				}
			}

			return _teleportWeaponId;
		}
	}

	//Boost Icons
	UISprite[]				_boosts = new UISprite[3];

	//Boost Equipped State
	UISprite[]				_boostsStateBar = new UISprite[3];

	/// <summary>
	/// Arsenal index that was selected before switching to the teleport grenade, so the teleport
	/// button or a grenade throw can switch back to it.
	/// </summary>
	private int				_weaponEquippedBeforeTeleport;

	/// <summary>
	/// Texture path currently loaded through TexturePoolManager. An empty string means nothing is
	/// held; otherwise OnWeaponSelected releases it before loading the next one.
	/// </summary>
	private string			_selectedWeaponTexturePath;

	bool _visible = true;

	/// <summary>
	/// NonSerialized keeps this public field out of Unity's serialization and the inspector.
	/// </summary>
	[System.NonSerialized]
	public float lastInventoryWeaponView;

	/// <summary>
	/// Real seconds the sudden-death countdown animation spends for each minute of remaining game
	/// time. With 1.0 and 3:00 left, the countdown takes 3 seconds.
	/// </summary>
	public float champSuddenDeathTimerCountdownSecsPerGameMinute = 1.0f;

	/// <summary>
	/// The getter only returns the flag. The setter enables or disables widgets rather than
	/// deactivating objects, so the scripts under them keep running.
	/// </summary>
	public bool Visible
	{
		get
		{
			return _visible;
		}
		set
		{
			_visible = value;

			// Each lookup is by exact child name, and ToggleUIVisibility ignores groups that are
			// not found.
			ToggleUIVisibility(Util.GetObjectExactMatch(gameObject, "Aim"), _visible);
			ToggleUIVisibility(Util.GetObjectExactMatch(gameObject, "Chat"), _visible);
			ToggleUIVisibility(Util.GetObjectExactMatch(gameObject, "Move"), _visible);
			ToggleUIVisibility(Util.GetObjectExactMatch(gameObject, "Players"), _visible);
			ToggleUIVisibility(Util.GetObjectExactMatch(gameObject, "TopButtons"), _visible);

			// The boost, turn-timer and weapon buttons are looked up under the bottom anchor
			// instead of the HUD root.
			GameObject bottomAnchor = Util.GetObjectExactMatch(gameObject, "BottomScreenAnchor");

			ToggleUIVisibility(Util.GetObjectExactMatch(bottomAnchor, "BoostSelectButton"), _visible);
			ToggleUIVisibility(Util.GetObjectExactMatch(bottomAnchor, "TurnTimer"), _visible);
			ToggleUIVisibility(Util.GetObjectExactMatch(bottomAnchor, "WeaponSelectButton"), _visible);

			// Every player in the level is told the new visibility, so player-owned HUD pieces can
			// follow it.
			foreach (Player p in LevelData.Instance.GetPlayers())
				p.OnGameHUDVisible(_visible);
		}
	}

	/// <summary>
	/// Passing true to GetComponentsInChildren includes inactive children. Widgets under objects
	/// that are currently inactive still get the flag, so they match once those objects activate.
	/// </summary>
	void ToggleUIVisibility(GameObject go, bool bVisible)
	{
		if (null == go)
			return;

		foreach (UIWidget w in go.GetComponentsInChildren<UIWidget>(true))
			w.enabled = bVisible;
	}

	public void ToggleHudChatVisibility(bool bVisible)
	{
		_hudChat.ToggleVisibility(bVisible);
	}

	/// <summary>
	/// These three mode flags are computed once in Awake from GameAttributes and are not refreshed
	/// afterwards.
	/// </summary>
	private bool isSP;
	private bool isChampionship;
	private bool isTutorial;


	/// <summary>
	/// Set in Awake and again in HideElementsForCeleb, and nulled in OnDisable, so Instance is null
	/// while the HUD is disabled.
	/// </summary>
	static GameHUD _this;
	public static GameHUD Instance { get { return _this; } }

	GameObject	_noWeaponIcon;
	GameObject 	_noWeaponButton;
	GameObject	_weaponButton;

	/// <summary>
	/// Set by OnWeaponFired to defer the impulse popup. _ShowTurnTimer or ClearTimer shows it and
	/// resets the flag, and ShowRevengeSalePopup does nothing while it is set. It is only set when
	/// _impulseUI exists, so those later Show calls have a target.
	/// </summary>
	private bool bShowImpulsePurchasePopup = false;

	/// <summary>
	/// Full height of a boost fill bar, taken from the first bar's local y scale. Update scales all
	/// three bars against it.
	/// </summary>
	float		_boostStateBarMaxSize;

	/// <summary>
	/// The lookups here use fixed child names. Any of the required names missing from the prefab
	/// leaves a null that later GetComponent or field access will hit.
	/// </summary>
	void Awake()
	{
		_this = this;

		// Below this many seconds left, the turn timer turns red.
		_turnTimerRedThreshold = Tuning.Instance.Timer_Fire_Truncate;
		
		// - Get labels
		_message		= Util.GetObject(gameObject, "Message", true).GetComponent<UILabel>();
		_message2		= Util.GetObject(gameObject, "Message2", true).GetComponent<UILabel>();
		
		// - Tunr timer
		GameObject turnTimer =  Util.GetObject(gameObject, "TurnTimer");
		_turnTimerLbl	= Util.GetObject(turnTimer, "Turn_timer_label", true).GetComponent<UILabel>();
		_turnTimerTex	= Util.GetObject(turnTimer, "Turn_timer_background", true).GetComponent<UISprite>();
		_turnTimerDisk	= Util.GetObject(turnTimer, "Turn_timer_disk", true).GetComponent<UIFilledSprite>();

		// - Signal problem indicator
		var signalIndicator = Util.GetObject(turnTimer, "Signal_Problem");
		// The signal indicator is optional. Every later use is null-checked, and it starts hidden.
		if (signalIndicator != null) {
			_signalProblemIndicator = signalIndicator.GetComponent<UISprite>();
			_signalProblemIndicator.gameObject.SetActive(false);
		}
		
		// - Game Timer
		_gameTimeLeftLbl= Util.GetObject(gameObject, "Time_left_label", true).GetComponent<UILabel>();
		// Kept hidden until _ShowGamerTimer first runs.
		_gameTimeLeftLbl.gameObject.SetActive(false);

		_emotesPanel = Util.FindComponent<EmotesPanel>(gameObject);
		
		// Subscreen
		_subscreenManager		= Util.FindComponent<HUDSubscreenManager>(gameObject);

		// Get the teleport button Sprite
		GameObject teleportButton	= Util.GetObjectExactMatch(gameObject, "TeleportButton");
		_teleportButtonSprite		= Util.FindComponent<UISprite>(teleportButton);
		
		_weaponButton				= Util.GetObjectExactMatch(gameObject, "WeaponSelectButton");
		
		GameObject selectedWeapon	= Util.GetObjectExactMatch(_weaponButton, "TextureSelectedWeapon");
		_weaponUiTexture			= Util.FindComponent<UITexture>(selectedWeapon);
		
		_noWeaponButton		= Util.GetObjectExactMatch(_weaponButton, "TextureNoWeapon");
		// The no-weapon visuals start hidden; DisplayNoWeapon and Start turn them on.
		_noWeaponButton.SetActive(false);
		
		_noWeaponIcon		= Util.GetObjectExactMatch(_weaponButton, "Icon_cross");
		_noWeaponIcon.SetActive(false);

		_hudChat = Util.GetObject(gameObject, "Chat", true).GetComponent<HudChat>();

		// load chat ui prefab
		GameObject chatInstance = (GameObject)GameObject.Instantiate(_chatUiPrefab);
		chatInstance.transform.parent = gameObject.transform;
		chatInstance.transform.localScale = Vector3.one;

		Vector3 chatPos	= chatInstance.transform.localPosition;
		chatPos.z		= -2.0f;
		chatInstance.transform.localPosition = chatPos;

		_chatUI = Util.FindComponent<ChatUI>(chatInstance);
		// Gives the chat UI this HUD object as its message-handler target.
		_chatUI._chatMessageHandler = gameObject;

		// load weapon ui prefab
		GameObject weaponUiInstance = (GameObject)GameObject.Instantiate( _weaponUiPrefab );
		GameObject weaponUiAnchor = Util.GetObjectExactMatch( gameObject, "WeaponUiContainer" );
		weaponUiInstance.transform.parent = weaponUiAnchor.transform;
		weaponUiInstance.transform.localPosition = Vector3.zero;
		weaponUiInstance.transform.localScale = Vector3.one;

	
		GameObject topButtons	= Util.GetObjectExactMatch(gameObject, "TopButtons");
		StoreWeaponInGameUI storeWeaponScreen = Util.FindComponent<StoreWeaponInGameUI>( weaponUiInstance );
		// The subscreen manager is handed both instantiated store screens and their containers,
		// because ToggleSubscreen delegates to it.
		_subscreenManager.storeWeaponInGameUi = storeWeaponScreen;
		_subscreenManager.weaponUiContainer = weaponUiAnchor;

		// load boost ui prefab
		GameObject boostUiInstance = (GameObject)GameObject.Instantiate( _boostUiPrefab );
		GameObject boostUiAnchor	= Util.GetObjectExactMatch( gameObject, "BoostUiContainer" );
		boostUiInstance.transform.parent = boostUiAnchor.transform;
		boostUiInstance.transform.localPosition = Vector3.zero;
		boostUiInstance.transform.localScale = Vector3.one;

		StoreBoostInGameUI storeBoostScreen = Util.FindComponent<StoreBoostInGameUI>( boostUiInstance );
		_subscreenManager.storeBoostInGameUi = storeBoostScreen;
		_subscreenManager.boostUiContainer = boostUiAnchor;

		// Deferred one frame through Coroutines.NextFrame. It passes the TopButtons x position to
		// both store screens so their panels share the same extent.
		Coroutines.NextFrame(SafeAction.Wrap(this, () => {
			// Attempt to align y-axis of boost label with weapon label
			storeWeaponScreen.SetPanelExtentsX( topButtons.transform.localPosition.x );
			storeBoostScreen.SetPanelExtentsX( topButtons.transform.localPosition.x );
		}));

		// Get weapon label(s)
		_weaponCount	= Util.GetObject(gameObject, "Weapon_Count", true).GetComponent<UILabel>();
		_weaponCountCircle = Util.GetObjectExactMatch(gameObject, "Weapon_Circle").GetComponent<UISprite>();
		_weaponCountCircleDefaultColor = _weaponCountCircle.color;

		_teleportCount	= Util.GetObject(gameObject, "Teleport_Count", true).GetComponent<UILabel>();
		_pointsAccumulatorLabel = Util.GetObject(gameObject, "PointsAccumulator", true).GetComponent<UILabel>();
		
		// The two arrays hold exactly three slots, so the prefab must contain boost_0 to boost_2
		// and FillBar_0 to FillBar_2.
		for (int i=0; i<3; ++i)
		{
			_boosts[i] = Util.GetObject(gameObject, "boost_" + i, true).GetComponent<UISprite>();
			
			_boostsStateBar[i] = Util.GetObject(gameObject, "FillBar_" + i, true).GetComponent<UISprite>();
		}
		
		// Only the first bar is measured, so all three bars are assumed to share its height.
		_boostStateBarMaxSize = _boostsStateBar[0].transform.localScale.y;
		
		// - Initialize all labels to empty text
		_message.text			= string.Empty;
		_message2.text			= string.Empty;
		_turnTimerLbl.text		= string.Empty;
		
		_selectedWeaponTexturePath = string.Empty;
		
		// Registers this object's RPC methods (NewMessageCallback and ShowGameTimer) with the
		// replication manager.
		Replication.Manager.RegisterRPCs(this);

		GameAttributes.ModeType eMode = GameAttributes.GetMode(GameAttributes.GetValue(GameAttributes.AttributeType.Mode));
		isSP 					= (eMode == GameAttributes.ModeType.SP);

		GameAttributes.ChampionshipType eChampType = GameAttributes.GetChampionshipMode(GameAttributes.GetValue(GameAttributes.AttributeType.Championship));
		isChampionship 			= (eChampType == GameAttributes.ChampionshipType.kOn);

		GameAttributes.GameModeType eCampaignMode = GameAttributes.GetGameMode(GameAttributes.GetValue(GameAttributes.AttributeType.GameMode));
		isTutorial				= (eCampaignMode == GameAttributes.GameModeType.Tutorial);
		
		// Until the profile has recorded "firstboot_shown", the InFrontOfMobileContainer is
		// deactivated one frame later.
		if (!Profile.Instance.IsTutorialDone("firstboot_shown"))
		{
			Coroutines.NextFrame(SafeAction.Wrap(this, () => {
				NGUITools.SetActive(Util.GetObjectExactMatch(gameObject, "InFrontOfMobileContainer"), false);
			}));
		}

		// The impulse popup is only built in multiplayer or championship play. Elsewhere
		// _impulseUI stays null, and OnWeaponFired and ShowRevengeSalePopup skip it through their
		// null checks.
		if (!isSP || isChampionship)
		{
			// load weapon purchase popup prefab
			GameObject impulseUiNode = Util.GetObjectExactMatch(gameObject, "ImpulsePurchaseContainer");
			GameObject impulseUiInstance = (GameObject)GameObject.Instantiate(_impulseBuyPrefab);
			impulseUiInstance.transform.parent = impulseUiNode.transform;
			impulseUiInstance.transform.localScale = Vector3.one;
			// Starts 500 units above its container.
			impulseUiInstance.transform.localPosition = new Vector3(0.0f, 500.0f, 0.0f);
			EB.Debug.Log("GameHUD > Awake > impulseUiInstancePos: " + impulseUiInstance.transform.localPosition.ToString());
			_impulseUI = Util.FindComponent<ImpulseWeaponPurchaseUI>(impulseUiInstance);
		}

		// Uses bit tests on the flags from _settings. MPVisFlags enables both chat and boosts,
		// while ChampionshipVisFlags enables only boosts.
		_chatUI.gameObject.SetActive((_settings._eVisFlags & Settings.Visibility.kChat) != 0);

		GameObject boostSelectButton = Util.GetObjectExactMatch(gameObject, "BoostSelectButton");
		NGUITools.SetActive (boostSelectButton, ((_settings._eVisFlags & Settings.Visibility.kBoosts) != 0));

		GameObject buttonAimNode = Util.GetObjectExactMatch(gameObject, "ButtonAim");
		_buttonAim = buttonAimNode.GetComponent<ButtonAim>();
		_buttonAim.EquipWeaponLabel = Util.GetObjectExactMatch(gameObject, "EquipWeapon");

		UILabel gameModeText = Util.GetObjectExactMatch(gameObject, "GameModeText").GetComponent<UILabel>();
		// Builds a localization key from the upper-cased enum name; a SuddenDeath mode yields
		// "ID_GAME_ATTRIBUTE_GAMEMODE_SUDDENDEATH".
		if (isChampionship)
		{
			gameModeText.text = "ID_GAME_ATTRIBUTE_GAMEMODE_" + eCampaignMode.ToString().ToUpper();
		}
		else 
		{
			gameModeText.gameObject.SetActive(false);

			// adjust the player portraints by the height of the hidden game mode label
			float labelHeight = gameModeText.gameObject.transform.localPosition.y;
			// With the label hidden, all four portrait anchors move to 20 units below the label's
			// y position. A label at y 300 puts the anchors at 280, keeping their x and z.
			for (int i = 0; i < 4; ++i)
			{
				GameObject portraitAnchor = Util.GetObjectExactMatch(gameObject, "PortraitAnchor" + i);
				Vector3 localPos = new Vector3(portraitAnchor.transform.localPosition.x, labelHeight - 20.0f, portraitAnchor.transform.localPosition.z);
				portraitAnchor.transform.localPosition = localPos;
			}
		}

		// HUDLabels is attached here, and OnDestroy clears its singleton.
		gameObject.AddComponent<HUDLabels>();
	}
	
	/// <summary>
	/// Nulling the static instance here means any disable, including the one in
	/// HideElementsForCeleb, leaves Instance empty until it is reassigned.
	/// </summary>
	void OnDisable()
	{
		_this = null;

		if (_signalProblemIndicator != null)
			_signalProblemIndicator.gameObject.SetActive(false);
	}

	void OnDestroy()
	{
		// Clears the HUDLabels component that Awake added.
		HUDLabels.Instance.Clear();
	}

	#region public methods

	public void HideElementsForTutorialPopup(bool shouldHide)
	{
		if(!isSP && shouldHide)
		{
			// critter: close chat
			_chatUI.TransitionScreen(false);
		}
	}

	/// <summary>
	/// Deactivating the hierarchy runs OnDisable, which nulls _this. The root is then reactivated
	/// and _this restored, and only _message2 is explicitly reactivated for the celebration text.
	/// </summary>
	public void HideElementsForCeleb()
	{
		NGUITools.SetActive(gameObject, false);
		// The legacy active property sets only this object's own active state.
		gameObject.active = true;
		
		_this = this;
		NGUITools.SetActive(_message2.gameObject, true);

	}
	
	public void Initialize()
	{
	}

	/// <summary>
	/// Ignored while the HUD is hidden.
	/// </summary>
	public void ToggleSubscreen( HUDSubscreenManager.Subscreen subscreen )
	{
		if (!Visible)
			return;

		// Opening the boost inventory or closing all subscreens (None) also closes the chat panel
		// first.
		if ((subscreen == HUDSubscreenManager.Subscreen.BoostInventory) || (subscreen == HUDSubscreenManager.Subscreen.None))
		{
			_chatUI.TransitionScreen(false);
		}

		_subscreenManager.ToggleSubScreen( subscreen );
	}


	/// <summary>
	/// Instantiates the "GameHUDPortrait" resource under Players/PortraitAnchor{objectIndex} at
	/// local zero and sets up its turn-circle and crown textures. Only four anchors are adjusted in
	/// Awake, so indexes above 3 rely on extra anchors existing.
	/// </summary>
	public GameObject AddNewPortrait(int objectIndex)
	{
		GameObject _portrait = (GameObject)GameObject.Instantiate(Resources.Load("GameHUDPortrait"));
		GameObject playersNode = Util.GetObject(gameObject, "Players", true);
		GameObject portraitAnchor = Util.GetObjectExactMatch(playersNode, "PortraitAnchor" + objectIndex);
		Util.Parent(portraitAnchor, _portrait);
		_portrait.transform.localPosition = Vector3.zero;

		//Initialize some prefab properties
		HudPlayerPortrait controller = _portrait.GetComponent<HudPlayerPortrait>();
		controller.Initialize(TURN_CIRCLE_TEX_NAME, CROWN_TEX_NAME);

		return _portrait;
	}
	
	/// <summary>
	/// Called through replication for every chat message. Null or all-whitespace text is dropped,
	/// the rest is trimmed and profanity-filtered, and the sender is matched by player id.
	/// </summary>
	[RPC]
	public void NewMessageCallback(uint playerId, string message)
	{
		// A null message is dropped before Trim is called on it.
		if(message == null)
		{
			return;
		}
		
		// - trim whitespace
		message = message.Trim();
		
		// check for non-whitespace text remaining
		if(message.Length < 1) 
		{
			return;
		}

		// filter profanity
		message = ProfanityFilter.Filter(message);

		// The team id is looked up for every player visited, but it is only used for the matching
		// sender, as the index into TeamColors.
		foreach(EB.Sparx.Player p in Hub.Instance.GameManager.Game.Players)
		{
			int teamId = Scoring.Instance.GetTeamId(p.PlayerId);
			if(p.PlayerId == playerId)
			{
				Color chatColor = Tuning.Instance.TeamColors[teamId];
				bool isLocalPlayer = p.PlayerId == Replication.Manager.LocalPlayerId;
				string playerName = Dot.String("name", p.Attributes, string.Empty);
			
				// Update chat log
				if(!Profile.Instance.UserMuted(p.UserId.Value))
				{
					// Muted senders are left out of the HUD chat log only; they are still added to
					// the chat UI below.
					_hudChat.AddMessage(playerName, message, chatColor);
					
				}

				// Requires SetPlayerOrder to have registered a portrait for this sender; the
				// dictionary indexer throws on an unknown id.
				HudPlayerPortrait playerPortrait = _playerPortraits[p.PlayerId].GetComponent<HudPlayerPortrait>();
				_chatUI.AddMessage(playerPortrait.PortraitTexturePath, playerName, message, isLocalPlayer, chatColor, p.UserId);
				break;
			}
		}

		
	}

	/// <summary>
	/// Shows nothing locally. The text reaches this client's chat only through the
	/// NewMessageCallback RPC it sends.
	/// </summary>
	public void SendChatMessage(string message)
	{
		// - trim whitespace from chat message text
		message = message.Trim();
		
		// check for non-whitespace text remaining
		if(message.Length < 1) 
		{
			return;
		}
		
		// Sent with RPCMode.AllBuffered and the local player id, so NewMessageCallback can find
		// the sender's name, colour and portrait.
		Replication.Manager.RPC("NewMessageCallback", RPCMode.AllBuffered, Replication.Manager.LocalPlayerId, message);
	}
	
	public void OnKeyboardHidden(string message)
	{
	}

	/// <summary>
	/// Closes chat, then opens one yes/no confirmation whose answer goes to LeaveGameConfirmation.
	/// </summary>
	public void OnLeaveGame()
	{
		_chatUI.TransitionScreen(false);

		bool showConfirm = true;
		string title;
		string msg;
		if(isSP)
		{
			title = "ID_UI_EXITGAME_SP_TITLE";
			// Single-player games with both the resettable and detonation-visibility aux flags get
			// the warning body about progress.
			if(GameAttributes.IsAuxFlagSet(GameAttributes.AuxFlagsType.kResetable) && GameAttributes.IsAuxFlagSet(GameAttributes.AuxFlagsType.kDetonationVis))
			{
				msg	= "ID_UI_EXITGAME_SP_BODY_NO_PROGRESS_CHECK";
			}
			else
			{
				msg	= "ID_UI_EXITGAME_SP_BODY";
			}
			// In single player, a paused game passes false as the last Confirmation argument.
			showConfirm = !LevelData.Instance.PauseGame;
		}
		else
		{
			title = "ID_UI_EXITGAME_MP_TITLE";
			msg	= "ID_UI_EXITGAME_MP_BODY";

		}
		// Skipped if a confirmation dialog is already open, so repeated presses do not stack
		// dialogs.
		if(ScreenManager.Instance.GetPopup("ConfirmationDialogUI") == null)
		{
			ScreenManager.Instance.Confirmation(true, title, msg, "ID_UI_COMMON_YES", "ID_UI_COMMON_NO", LeaveGameConfirmation, showConfirm);
		}
	}

	/// <summary>
	/// Runs for either button. The background fade is turned off and WeaponMonitor is cleaned up in
	/// both cases, but only the Left button (passed as "yes") leaves the game.
	/// </summary>
	private void LeaveGameConfirmation(ConfirmationDialogUI.ButtonIds buttonId)
	{
		EB.Debug.Log("THIS IS LEAVING THE GAME CONFIRMATION!!!");
		// Everything after this leaves the game only after ScreenManager.FadeIn invokes the
		// delegate.
		ScreenManager.Instance.EnableBgFade(false);

		//taking this route because the "parentScreen" is hard to target the GameHUD with
		WeaponMonitor.Instance.CleanUp();

		if( buttonId == ConfirmationDialogUI.ButtonIds.Left )
		{
			ScreenManager.Instance.FadeIn(delegate() 
			{
				GameManager gm = Hub.Instance.GameManager;

				if(isSP)
				{
					// Unpauses before leaving, so a paused single-player game does not carry its
					// pause state out.
					if(LevelData.Instance.PauseGame)
						LevelData.Instance.PauseGame = false;
						
					if(isChampionship)
					{
						// Championship quits send a "champ_result" event with result "quit", the
						// average part tier, the local final score and whether this is the first
						// try at the selected stage.
						Hashtable eventData = new Hashtable();
						ChampionshipData.Instance.AddTelemetryEventData(eventData);

						Scoring scoring = Scoring.Instance;
						Game game = Hub.Instance.GameManager.Game;
						int finalScore = scoring.GetScoreByPlayer(game.LocalPlayer.PlayerId);
						
						eventData["result"] = "quit";
						eventData["partsLevel"] = Profile.Instance.recipe.GetAverageTier();
						
						// Without a selected stage, firstTime stays false.
						bool firstTime = false;
						Division.Stage selectedStage = ChampionshipData.Instance.GetSelectedStage();
						if (selectedStage != null)
						{
							int divId	=  ChampionshipData.Instance.GetSelectedDivision();
							firstTime = ChampionshipData.Instance.IsFirstTime(divId, selectedStage);
						}

						eventData["firstTime"] = firstTime;
						eventData["finalscore"] = finalScore;

						UnityEngine.Debug.LogWarning("Final Score " + finalScore);
						Telemetry.Event("champ_result", 1, eventData);
					}
					else
					{
						// Non-championship single player logs "sp_quit/" followed by the
						// campaign-data attribute; multiplayer logs "mp_quit/" followed by the
						// game mode.
						Telemetry.Event("sp_quit/" + GameAttributes.GetValue(GameAttributes.AttributeType.CampaignData), 1, null);
					}
				}
				else	
				{
					Telemetry.Event("mp_quit/" + GameAttributes.GetValue(GameAttributes.AttributeType.GameMode), 1, null);
				}

				GameObject uiPanel = Util.GetObject(ScreenManager.Instance.gameObject, "Panel");
				// DontRequireReceiver lets the broadcast reach objects that have no
				// CloseAllOverlays handler without raising an error.
				uiPanel.BroadcastMessage("CloseAllOverlays", SendMessageOptions.DontRequireReceiver);

				if (isChampionship)
				{
					// After a championship quit, the next screen stack is HomeUI with
					// SinglePlayerUI above it.
					List<string> screenStack = new List<string>();
					screenStack.Add("HomeUI");
					screenStack.Add("SinglePlayerUI");
					Setup.Instance.nextScreenStack = screenStack;
				}

				gm.LeaveGame();
			});
		}
	}
	
	/// <summary>
	/// Throws if playerId has no portrait, so SetPlayerOrder must have run first.
	/// </summary>
	public void UpdatePlayerPortrait(uint playerId, int score, int rank)
	{
		GameObject portrait = _playerPortraits[playerId];
		HudPlayerPortrait portraitScript = portrait.GetComponent<HudPlayerPortrait>();
		portraitScript.Score = score;
		portraitScript.Rank = rank;
	}
	
	/// <summary>
	/// Formats seconds as zero-padded mm:ss; 125 gives "02:05". Minutes are not capped, so 6000
	/// gives "100:00".
	/// </summary>
	public void UpdateGameTime(int secondsLeft, int total)
	{
		// Stored for OnWeaponFired's minimum-time check and for GameTimeSecsRemaining.
		_timerGameRemaining = secondsLeft;
		string minutes = (secondsLeft / 60).ToString();
		if(minutes.Length == 1)
		{
			minutes = "0" + minutes;
		}
		string seconds = (secondsLeft % 60).ToString();
		if(seconds.Length == 1)
		{
			seconds = "0" + seconds;
		}
		_gameTimeLeftLbl.text = string.Format("{0}:{1}", minutes, seconds);

	}
	
	/// <summary>
	/// Highlights the portrait whose id matches playerId and clears the highlight on every other
	/// portrait.
	/// </summary>
	public void UpdateCurrentPlayerName(string playerName, uint playerId)
	{
		//Now set the player name and turn indicator
		foreach(uint id in _playerPortraits.Keys)
		{
			GameObject portrait = _playerPortraits[id];
			HudPlayerPortrait portraitScript = portrait.GetComponent<HudPlayerPortrait>();

			portraitScript.ToggleCurrentPlayer(id == playerId);
		}
	}

	// hide the timer and any messages which may be displayed
	public void ClearTimer()
	{
		// Stopping by name only works because the coroutine was started with the string overload
		// in ShowTurnTimer.
		StopCoroutine("_ShowTurnTimer");
		_turnTimerLbl.text = string.Empty;

		// A popup deferred by OnWeaponFired is shown now, because clearing the timer ends the turn
		// display.
		if (bShowImpulsePurchasePopup)
		{
			bShowImpulsePurchasePopup = false;
			_impulseUI.Show();
		}
	}

	public void ClearMessage()
	{
		_message.text = string.Empty;
	}

	public void ClearMessage2()
	{
		_message2.text = string.Empty;
	}
	
	/// <summary>
	/// Counts as a server signal: it hides the signal-problem icon and stops the wait timer before
	/// the new countdown begins.
	/// </summary>
	public void ShowTurnTimer(float duration)
	{
		ReceivedServerSignal();

		// Stopping first means only one turn countdown runs, restarting from the new duration.
		StopCoroutine("_ShowTurnTimer");
		StartCoroutine("_ShowTurnTimer", duration);
	}

	/// <summary>
	/// Creates one portrait per game player at anchors 0..n-1, in the order given by the order
	/// list. Dictionary.Add throws on a repeated player id, so this runs once per match.
	/// </summary>
	public void SetPlayerOrder(List<uint> order)
	{
		Game game = Hub.Instance.GameManager.Game;
	
		GameAttributes.GameModeType eCampaignMode = GameAttributes.GetGameMode(GameAttributes.GetValue(GameAttributes.AttributeType.GameMode));

		// order must hold at least as many ids as game.Players, or order[i] goes out of range.
		for(int i = 0; i < game.Players.Count; i++)
		{
			GameObject portrait	= AddNewPortrait(i);
			HudPlayerPortrait portraitScript	= portrait.GetComponent<HudPlayerPortrait>();
			
			if (i >= game.Players.Count)
			{
				portraitScript.SetAsPlaceholder();
			}
			else
			{
				EB.Sparx.Player player = game.GetPlayer(order[i]);
				//Initialize information
				portraitScript.PlayerId = player.PlayerId;
				portraitScript.TeamId =  Scoring.Instance.GetTeamId(player.PlayerId);
				portraitScript.Name = Dot.String("name", player.Attributes, string.Empty);
				portraitScript.Score = 0;
				portraitScript.Rank = i +1;

				// The portrait picture is the chat/UI texture of the player's head part, read from
				// the "recipe" attribute.
				CharacterDB.Recipe recipe = new CharacterDB.Recipe(player.Attributes["recipe"]);
				int headPart = recipe.GetPart(CharacterDB.Category.kHead);
				var metaData = CharacterDB.GetMetaDataOrDefault(headPart, CharacterDB.Category.kHead);

				if (null != metaData)
				{
					portraitScript.PortraitTexturePath = "cac_ui_parts/" + metaData.cacTexturePath;
				}

				// Rank is hidden in sudden-death games.
				if (eCampaignMode == GameAttributes.GameModeType.SuddenDeath)
				{
					portraitScript.HideRank();
				}
				
				// Registered by player id, which is the key that chat, scoring, player-left and
				// position lookups use.
				_playerPortraits.Add( player.PlayerId, portrait );
				ToggleUIVisibility(portrait, Visible);
			}
		}
	}
	
	/// <summary>
	/// Remote entry point for the game clock. It counts as a server signal and restarts
	/// _ShowGamerTimer.
	/// </summary>
	[RPC]
	public void ShowGameTimer(float duration)
	{
		ReceivedServerSignal();
		StopCoroutine("_ShowGamerTimer");
		StartCoroutine("_ShowGamerTimer", duration);
	}
	
	#endregion


	#region Timers and Messages

	/// <summary>
	/// Counts down once per physics step. If the duration is 0 or less, the loop is skipped and the
	/// expiry steps run at once, which also avoids dividing by a zero total.
	/// </summary>
	IEnumerator _ShowTurnTimer(float duration)
	{
		if (_signalProblemIndicator != null)
			_signalProblemIndicator.gameObject.SetActive(false);

		_turnTimerTex.spriteName = TURN_TIMER_SPRITE_NORMAL;
		_turnTimerTex.color = new Color(1,1,1);
		float total = duration;
		// Traced with duration 10: after about 2.3 seconds, 7.7 remain, so the label reads "08"
		// and the disk fill is 0.77.
		while(duration > 0)
		{
			// Mathf.Ceil keeps the label from showing 0 while time remains; single digits are
			// padded to two.
			string durationString = (Mathf.Ceil(duration)).ToString();
			if(durationString.Length == 1)
			{
				durationString = "0" + durationString;
			}
			_turnTimerLbl.text = durationString;
			_turnTimerDisk.fillAmount = (duration / total);
			
			// The sprite-name check makes the switch to red happen once per countdown rather than
			// every step.
			if(duration < _turnTimerRedThreshold && !_turnTimerTex.spriteName.Equals(TURN_TIMER_SPRITE_RED))
			{
				_turnTimerTex.spriteName = TURN_TIMER_SPRITE_RED;
				_turnTimerTex.color = new Color(1,0,0);
			}

			yield return new WaitForFixedUpdate();
			// Subtracts fixedDeltaTime because each yield waits one fixed-update step.
			duration -= Time.fixedDeltaTime;
		}

		// Player input is turned off when the local countdown ends.
		GameObject playerObj = LevelData.Instance.GetPlayerObject();
		if(playerObj != null)
		{
			playerObj.SendMessage("EnableInput", false, SendMessageOptions.DontRequireReceiver);
		}

		// Starts the one-second wait for a server signal. If none arrives in time, the
		// signal-problem icon appears.
		OnTurnTimerExpired();
		_localTurnExpired = true;
		_localTurnExpiredAt = Time.realtimeSinceStartup;
		_turnTimerLbl.text = string.Empty;

		// Same deferred-popup handoff as ClearTimer.
		if (bShowImpulsePurchasePopup)
		{
			bShowImpulsePurchasePopup = false;
			_impulseUI.Show();
		}

	}

	float _timerGameDuration = 0.0f;
	int _timerGameRemaining = 0;

	/// <summary>
	/// Loops until stopped by name, from ShowGameTimer or _SuddenDeathTimerCountdown. It keeps
	/// _timerGameDuration for the sudden-death countdown.
	/// </summary>
	IEnumerator _ShowGamerTimer(float duration)
	{
		GUI.color = Color.magenta;

		_timerGameDuration = duration;
		_gameTimeLeftLbl.gameObject.SetActive(true);

		// Passed to UpdateGameTime on each step.
		int total = Mathf.RoundToInt(_timerGameDuration);

		while (true)
		{
			// "game_timer" holds the elapsed fraction of the game. Clamp01 keeps the remaining
			// time between zero and the full duration.
			float		percent = (float)VariableManager.Instance.GetNumber("game_timer", 0.0);
			// With a 300-second game and 0.25 elapsed, ceil(0.75 × 300) = 225, which shows
			// "03:45".
			int	remaining = (int)Mathf.Ceil(Mathf.Clamp01(1.0f - percent) * _timerGameDuration);
			UpdateGameTime(remaining, total);

			yield return new WaitForFixedUpdate();
		}
	}

	/// <summary>
	/// Cancelling any pending ClearMessage makes this message stay until something clears it.
	/// </summary>
	public void ShowMessage(string text)
	{
		_message.text = text;
		// CancelInvoke and Invoke look the method up by name, so ClearMessage must keep that name.
		CancelInvoke("ClearMessage");
	}
	
	/// <summary>
	/// Cancelling first means the latest call's duration wins over earlier timed messages.
	/// </summary>
	public void ShowMessage(string text, float duration)
	{
		CancelInvoke("ClearMessage");
		_message.text = text;
		Invoke("ClearMessage", duration);
	}

	/// <summary>
	/// Stops any pending reset so the new text stays.
	/// </summary>
	public void ShowMessage2(string text)
	{
		StopCoroutine("ResetMessage2Delayed");
		_message2.text = text;
	}
	
	/// <summary>
	/// Restarting the reset coroutine means only the latest duration clears _message2.
	/// </summary>
	public void ShowMessage2(string text, float duration)
	{
		_message2.text = text;
		
		StopCoroutine("ResetMessage2Delayed");
		StartCoroutine("ResetMessage2Delayed", duration);
	}

	/// <summary>
	/// Started by name, which is why both ShowMessage2 overloads can stop it by name.
	/// </summary>
	IEnumerator ResetMessage2Delayed(float delay)
	{
		yield return new WaitForSeconds(delay);
		
		_message2.text = string.Empty;
	}

	#endregion
	
	/// <summary>
	/// Closes the emotes panel and the gameplay weapon inventory, unless one of them is the element
	/// that just opened.
	/// </summary>
	public void OnHudElementOpened( GameObject caller )
	{
		if ((_emotesPanel != null) && (_emotesPanel.gameObject != caller))
		{
			_emotesPanel.ShowPanel(false);
		}

		// The inventory screen is searched under the HUD's parent, so the HUD needs a parent
		// transform.
		GameObject parentObj = this.gameObject.transform.parent.gameObject;
		WeaponInventoryGameplayUI inventoryScreen =  Util.FindComponent<WeaponInventoryGameplayUI>(parentObj);
		if ( (inventoryScreen != null) && (inventoryScreen.gameObject != caller) )
		{
			inventoryScreen.OnCloseInventory(caller);
		}
	}

	private float _localTurnExpiredAt;
	private bool _localTurnExpired = false;

	private Misc.Timer _waitingForServerSignal;

	/// <summary>
	/// Created lazily with OnServerWaitPeriodExpired as its callback; LateUpdate ticks it once per
	/// frame.
	/// </summary>
	private Misc.Timer WaitingForServerSignal
	{
		get
		{
			if (_waitingForServerSignal == null)
			{               
				_waitingForServerSignal = new Misc.Timer(new Misc.Timer.Callback(OnServerWaitPeriodExpired));
			}
			return _waitingForServerSignal;
		}
	} 
	
	/// <summary>
	/// Flow: the turn ends locally, this starts the wait, and either ReceivedServerSignal (from
	/// ShowTurnTimer, ShowGameTimer or EndTurn) stops it or the callback shows the indicator.
	/// </summary>
	private void OnTurnTimerExpired()
	{
		WaitingForServerSignal.Start(_waitForServerPeriod);
	}

	/// <summary>
	/// Seconds allowed after a local turn expiry before the signal-problem icon shows.
	/// </summary>
	const float			_waitForServerPeriod = 1.0f;

	/// <summary>
	/// Reached only when no server signal stopped the wait timer first.
	/// </summary>
	private void OnServerWaitPeriodExpired()
	{
		if (_signalProblemIndicator != null)
			_signalProblemIndicator.gameObject.SetActive(true);
	}

	/// <summary>
	/// Hides the indicator and stops the wait timer, so a late expiry cannot show the icon again.
	/// </summary>
	private void ReceivedServerSignal()
	{
		if (_signalProblemIndicator != null)
			_signalProblemIndicator.gameObject.SetActive(false);

		WaitingForServerSignal.Stop();
	}
	
	/// <summary>
	/// Acts as a toggle while the HUD is visible. It swaps between the teleport grenade and the
	/// previous weapon, or opens a store popup when no grenade is available.
	/// </summary>
	public void OnTeleportButtonPressed( GameObject caller )
	{
		if (!Visible)
			return;

		InventoryManager inventoryManager = Hub.Instance.InventoryManager;

		Player localPlayer = LevelData.Instance.GetPlayer();

		int currentWeaponIdx = localPlayer.WeaponIndex();
		// Falls back in order: the remembered weapon if it can still be used, then the first
		// override weapon when the inventory is overridden, then the first available weapon.
		if (currentWeaponIdx == teleportWeaponId) // equipped with Teleport Grenade. revert to previously equipped Weapon
		{
			if (localPlayer.CanUseWeapon(_weaponEquippedBeforeTeleport))
			{
				localPlayer.SelectWeapon(_weaponEquippedBeforeTeleport);
			}
			else if (inventoryManager.IsOverriden)
			{
				localPlayer.SelectFirstOverrideWeapon();
			}
			else
			{
				localPlayer.SelectFirstAvailableWeapon();
			}
		}
		else
		{
			// equip teleport grenade if we have it
			if (localPlayer.CanUseWeapon(teleportWeaponId))
			{
				// The grenade is only selected if the player can use it.
				localPlayer.SelectWeapon(teleportWeaponId);
				// currentWeaponIdx was read before the switch, so this remembers the weapon being
				// replaced.
				_weaponEquippedBeforeTeleport = currentWeaponIdx;
			}
			// show teleport grenade purchase popup if we dont
			// don't show popup if weapons are overriden (e.g. birthday celebrations)
			else if (!inventoryManager.IsOverriden && !_playerControl.IsAiming)
			{
				// The popup opens only without an inventory override and while not aiming. It gets
				// this HUD as its parent screen so that OnPurchaseComplete can be called back.
				GameObject popup = ScreenManager.Instance.OpenPopup("StorePurchaseWeaponUI", true, true, false, true);
				StorePurchaseWeaponUI script = Util.FindComponent<StorePurchaseWeaponUI>(popup);
				script.SetParameters(kTeleportGrenadeName, InventoryItem.Category.Weapon, true, ImpulseWeaponPurchaseUI.Mode.kNone, 0.0f);
				// Marks the line that sets the parent screen for the purchase callback.
				script.SetParentScreen(gameObject);// |*| callback
			}
		}
	}

	// callback from purchase popup upon successful grenade purchase
	void OnPurchaseComplete(InventoryDB.MetaData metadata)
	{
		// Only a teleport grenade purchase that leaves the grenade usable switches weapons and
		// closes the store popup. The current weapon is remembered first so the grenade can revert
		// to it.
		Player localPlayer = LevelData.Instance.GetPlayer();
		if (metadata.name == kTeleportGrenadeName && localPlayer.CanUseWeapon(teleportWeaponId))
		{
			_weaponEquippedBeforeTeleport = localPlayer.WeaponIndex();
			localPlayer.SelectWeapon(teleportWeaponId);
			ScreenManager.Instance.ClosePopup("StorePurchaseWeaponUI");
		}
	}

	/// <summary>
	/// Weapons matched by exact name here never trigger the impulse-purchase popup.
	/// </summary>
	private string[] _impulseBuySkipWeapons =
	{
		"Teleport Grenade",
		"Rocket",
		"Grenade",
		"Ricochet Grenade",
		"Spear",
	};

	/// <summary>
	/// Only handles the local player's shots. It reverts after a teleport grenade throw and may
	/// queue an impulse offer.
	/// </summary>
	public void OnWeaponFired(Player player)
	{
		uint localPlayerId = Replication.Manager.LocalPlayerId;

		if (player.PlayerId == localPlayerId)
		{
			int weaponIdx = player.WeaponIndex();

			// After throwing the grenade, the remembered weapon is restored if it is still usable.
			if (weaponIdx == teleportWeaponId) // we fired a tp grenade. revert to weapon equipped before it
			{
				if (_weaponEquippedBeforeTeleport != -1 && player.CanUseWeapon(_weaponEquippedBeforeTeleport))
					player.SelectWeapon(_weaponEquippedBeforeTeleport);
			}

			// The impulse check needs the popup to exist and not already be showing, at least
			// RevengeSaleMinimumGameTimeSecs left on the game clock, no tutorial, and multiplayer
			// or championship play.
			if( null != _impulseUI && !ImpulseWeaponPurchaseUI.IsActive )
			{
				// Impulse Buy Pop-up condition: Time remaining >= tuning value
				if ( _timerGameRemaining >= Tuning.Instance.RevengeSaleMinimumGameTimeSecs && !isTutorial)
				{
					// for Championship show when attempting to fire a weapon for which there is insufficient quantity or a locked weapon
					if (!isSP || (isSP && isChampionship))
					{
						// WeaponIndex is read again here, after any teleport revert above.
						int idx = player.WeaponIndex();
						// Offers only apply when the fired weapon cannot be used, such as having
						// no stock or being locked.
						if (player.CanUseWeapon(idx) == false)
						{
							Weapon weaponAtSelectedIndex = Arsenal.WeaponAt(idx);

							// The metadata is keyed by the string hash of the weapon name.
							InventoryDB.MetaData weaponMetadata = InventoryDB.GetMetaData(EB.Hash.StringHash(weaponAtSelectedIndex.name));

							// Exclusions are checked in order: the skip list, hidden weapons, then
							// championship reward weapons that are still locked.
							if (System.Array.Exists<string>(_impulseBuySkipWeapons, obj => obj.Equals(weaponAtSelectedIndex.name)))
							{
								EB.Debug.Log("OnWeaponFired: suppressing impulse weapon buy because weapon is in exclusion list: " + weaponAtSelectedIndex.name);
							}
							else if (weaponMetadata.IsHidden)
							{
								EB.Debug.Log("OnWeaponFired: suppressing impulse weapon buy because weapon is marked as hidden: " + weaponAtSelectedIndex.name);
							}
							else if (weaponMetadata.isChampionshipTierReward && weaponMetadata.IsLocked)
							{
								EB.Debug.Log("OnWeaponFired: suppressing impulse weapon buy because weapon is campaign-locked: " + weaponAtSelectedIndex.name);
							}
							else
							{
								EB.Debug.Log("OnWeaponFired: showing impulseUI for weapon " + weaponAtSelectedIndex.name);
								_impulseUI.SetData(ImpulseWeaponPurchaseUI.Mode.kImpulse, weaponAtSelectedIndex.name, null,  InventoryItem.Category.Weapon );

								// Only queues the popup; ClearTimer or the end of _ShowTurnTimer
								// shows it.
								bShowImpulsePurchasePopup = true;							
							}

						}
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Refreshes the weapon button for the local player's new weapon: texture, teleport sprite,
	/// counts and the empty-weapon state.
	/// </summary>
	public void OnWeaponSelected(Player player)
	{
		uint localPlayerId = Replication.Manager.LocalPlayerId;
		
		// Other players' selections are ignored.
		if(player.PlayerId == localPlayerId)
		{
			int weaponIdx = player.WeaponIndex();

			//We need to kee the reference in case it was the last one of that type
			Weapon selectedWeapon = Arsenal.WeaponAt(weaponIdx);
			
			if(selectedWeapon != null)
			{
				string weaponTexturePath = selectedWeapon.uiTexturePath;

				// The previous pooled texture is released before the new one is requested, so at
				// most one is held.
				if(!string.IsNullOrEmpty(_selectedWeaponTexturePath))
				{
					// The widget drops the texture reference and is disabled before the pool
					// releases it.
					_weaponUiTexture.mainTexture = null;
					_weaponUiTexture.enabled = false;
					TexturePoolManager.Instance.ReleaseTexture(_selectedWeaponTexturePath);
				}
				// A weapon named "empty" in any letter case shows the no-weapon visuals and holds
				// no texture.
				if(selectedWeapon.name.ToLower() == "empty")
				{
					DisplayNoWeapon(true);
					_selectedWeaponTexturePath = string.Empty;
				}
				else
				{
					DisplayNoWeapon(false);
					_selectedWeaponTexturePath = weaponTexturePath;
					// The texture loads asynchronously; the widget only gets a texture and becomes
					// enabled in the callback.
					TexturePoolManager.Instance.LoadTexture(weaponTexturePath, this, (texture) => {
						OnSelectedWeaponTextureLoaded(texture);
					});
				}
			}
			
			// update teleport button icon
			if (weaponIdx == teleportWeaponId)
			{
				_teleportButtonSprite.spriteName = TELEPORT_SPRITE_ACTIVE;
			}
			else
			{
				_teleportButtonSprite.spriteName = TELEPORT_SPRITE_INACTIVE;
			}

			UpdateCounts();
			
			// A positive stock hides the no-weapon overlay again, even if the branch above showed
			// it.
			int count = Hub.Instance.InventoryManager.GetCount(selectedWeapon.name);

			if( count > 0 )
			{
				DisplayNoWeapon( false );
			}
			
			// The count circle and label are hidden only for the arsenal's empty slot, and the aim
			// button is told to show its equip-weapon hint then.
			bool noWeaponSelected = (weaponIdx == Arsenal.EmptyWeaponIndex);

			GameObject weaponNumberCircle = Util.GetObjectExactMatch( _weaponButton, "Weapon_Circle");
			weaponNumberCircle.SetActive( !noWeaponSelected );
			GameObject weaponNumberLabel = Util.GetObjectExactMatch( _weaponButton, "Weapon_Count" );
			weaponNumberLabel.SetActive( !noWeaponSelected );

			// The aim button shows its equip-weapon hint only while the empty slot is selected.
			_buttonAim.ShouldShowEquipWeaponLabel = noWeaponSelected;
		}
	}

	// put bs around texture as it can become nil in editor
	// when clicking on aim/fire button
	protected virtual void OnSelectedWeaponTextureLoaded(Texture2D texture)
	{
		// A null texture leaves the widget as it is. Enabling follows _visible, so a texture that
		// finishes loading while the HUD is hidden stays hidden.
		if (texture != null)
		{
			_weaponUiTexture.mainTexture = texture;
			_weaponUiTexture.enabled = _visible;
		}
	}

	/// <summary>
	/// The no-weapon cross and button are the exact inverse of the weapon texture, count label and
	/// count circle.
	/// </summary>
	void DisplayNoWeapon( bool display )
	{
		_noWeaponButton.SetActive(display);
		_noWeaponIcon.SetActive(display);

		_weaponUiTexture.gameObject.SetActive(!display);
		
		//Weapon count
		_weaponCount.gameObject.SetActive(!display);
		_weaponCountCircle.gameObject.SetActive(!display);
	}

	/// <summary>
	/// Runs as a coroutine. It hides the HUD unless this is a tutorial, then waits for the player
	/// before wiring cameras and controls.
	/// </summary>
	IEnumerator Start()
	{
		// The HUD starts hidden outside the tutorial; something else has to set Visible back to
		// true.
		if(!isTutorial)
		{
			Visible = false;
		}
		//We need to see if the players are ready
		while(_playerControl == null)
		{
			// Polls every 0.1 seconds until OnPlayerReady assigns _playerControl.
			yield return new WaitForSeconds(0.1f);
		}

		// Only direct children of the HUD have their UIAnchor and UIStretch bound to the
		// ScreenManager's "Camera"; deeper descendants are not visited.
		GameObject cameraObj = Util.GetObjectExactMatch(ScreenManager.Instance.gameObject, "Camera");
		//Lets try to get the camera and add it to the uianchor and uistrectch
		if (cameraObj != null)
		{
			Camera camera = cameraObj.GetComponent<Camera>();
			if (camera != null)
			{
				//Lets set all our anchor and stretches to the new camera value
				foreach(Transform t in gameObject.transform)
				{
					// A child may have an anchor, a stretch, both or neither, so each is
					// null-checked separately.
					UIAnchor anchor = t.gameObject.GetComponent<UIAnchor> ();
					if (anchor != null)
						anchor.uiCamera = camera;
					
					UIStretch stretch = t.gameObject.GetComponent<UIStretch> ();
					if (stretch != null)
						stretch.uiCamera = camera;
				}
			}
			else
				EB.Debug.LogError("No UI Camera!");
		}
		else
			EB.Debug.LogError("No UI Camera!");

		// The plain jump button is turned off whenever it exists.
		GameObject buttonObject = Misc.GetObjectExactMatch(gameObject, "ButtonJump");
		if( buttonObject != null )
		{
			buttonObject.SetActive(false);
		}

		// if left-handed controls for single player, hide left controls and show our new right controls
		if(DebugSettings.SlideJumpLeft)
		{
			// With the SlideJumpLeft debug setting, the move button is hidden. JoystickLeft then
			// picks either the joystick or the jump-move button to show.
			GameObject moveButton = Misc.GetObjectExactMatch(gameObject, "ButtonMove");
			if (moveButton != null)
				moveButton.SetActive(false);

			moveButton = Misc.GetObjectExactMatch(gameObject, "ButtonJumpMove");
			if (moveButton != null)
			{
				if(DebugSettings.JoystickLeft)
					moveButton.SetActive(false);
				else
					moveButton.SetActive(true);
			}

			moveButton = Misc.GetObjectExactMatch(gameObject, "ButtonJoystick");
			if (moveButton != null)
			{
				if(DebugSettings.JoystickLeft)
					moveButton.SetActive(true);
				else
					moveButton.SetActive(false);
			}
		}

		// An overridden inventory with no override weapons starts with the no-weapon visuals.
		if(Hub.Instance.InventoryManager.IsOverriden == true && Hub.Instance.InventoryManager.OverrideCount == 0)
		{
			DisplayNoWeapon(true);
		}
		else
		{
			EB.Debug.Log("IsOverriden = " + Hub.Instance.InventoryManager.IsOverriden + ", OverrideCount = " + Hub.Instance.InventoryManager.OverrideCount);
		}
	}

	/// <summary>
	/// Message handler that picks up the player's control component and refreshes counts and boost
	/// icons. Start's polling loop ends once this succeeds.
	/// </summary>
	private void OnPlayerReady()
	{
		GameObject playerObj = LevelData.Instance.GetPlayerObject();
		if(playerObj != null)
			_playerControl = playerObj.GetComponent<PlayerControlByGUI>();
		UpdateCounts();
		UpdateBoosts();
		
		CameraController controller = Camera.mainCamera.GetComponent<CameraController>();
		
		if( controller == null ) return;
	}
	
	/// <summary>
	/// Maps the scroll bar's 0 to 1 value straight onto the camera controller's Zoom01.
	/// </summary>
	private void OnZoomBarChanged(UIScrollBar bar)
	{
		CameraController controller = Camera.mainCamera.GetComponent<CameraController>();
		
		if( controller == null ) return;
		// Nothing changes if the main camera has no CameraController.
		controller.Zoom01 = bar.scrollValue;
	}
	
	private void OnInventoryUpdated()
	{
		UpdateCounts();
	}
	
	/// <summary>
	/// Refreshes the weapon count badge for the current weapon and the teleport grenade count.
	/// </summary>
	private void UpdateCounts()
	{
		Player player = LevelData.Instance.GetPlayer();
		if(player != null)
		{
			Weapon weapon			= player.CurrentWeapon;
			
			if(weapon != null)
			{
				int count 	= Hub.Instance.InventoryManager.GetCount(weapon.name);
				// Shows infinite stock for free weapons, or when everything is free, outside
				// single player, or for any count above 99999. For example, a free rifle in
				// multiplayer shows "∞".
				bool infiniteAmmo = ( ( weapon.IsFree || Hub.Instance.InventoryManager.EverythingFree) && !isSP  ) || (count > 99999);
				
				if( infiniteAmmo )
				{
					_weaponCount.text					= "\u221E";
					_weaponCount.color					= Color.black;
					_weaponCountCircle.color			= _weaponCountCircleDefaultColor;
				}
				else if( isTutorial )
				{
					_weaponCount.text					= "\u221E";
					_weaponCount.color					= Color.black;
					_weaponCountCircle.color			= _weaponCountCircleDefaultColor;
				}
				else
				{
					// Finite counts are clamped to 0..99, so 150 shows "99".
					count						= Mathf.Clamp (count, 0, 99);
					
					_weaponCount.text			= count.ToString();
					
					// At one or fewer, the circle turns red and the digits white; otherwise the
					// default circle colour and black digits are used.
					_weaponCountCircle.color	= ( count <= 1 ) ? Color.red : _weaponCountCircleDefaultColor;
					
					_weaponCount.color			= ( count <= 1 ) ? Color.white : Color.black;
				}
			}
		}

		// The teleport count uses the same 0..99 clamp but has no low-stock tint; the tutorial
		// replaces it with the infinity sign.
		int numTeleport			= Hub.Instance.InventoryManager.GetCount(kTeleportGrenadeName);
		numTeleport				= Mathf.Clamp (numTeleport, 0, 99);
		_teleportCount.text		= numTeleport.ToString();

		// Overrides the number just written.
		if (isTutorial)
			_teleportCount.text = "\u221E"; //show infinite symbol

	}
	
	/// <summary>
	/// Sets each of the three boost slots to its active icon with a green full bar, or to the cross
	/// with the bar hidden. Update then animates the bar heights.
	/// </summary>
	private void UpdateBoosts()
	{
		Player player = LevelData.Instance.GetPlayer();
		if(player == null)
		{
			return;
		}

		// Slot i of _boosts matches boost slot i on the player.
		for(int i = 0; i < _boosts.Length; ++i)
		{
			Player.ActiveBoost activeBoost = player.GetActiveBoost(i);

			// Only boosts in the active state get an icon here; valid boosts in other states fall
			// to the cross branch.
			if(activeBoost.Valid && activeBoost.GetState() == Player.ActiveBoost.State.kActive)
			{
				_boostsStateBar[i].gameObject.SetActive(true);

				UISprite state = _boostsStateBar[i];
				// The bottom pivot at y = -max/2 keeps the base of the bar fixed while Update
				// shrinks its y scale.
				state.pivot = UIWidget.Pivot.Bottom;
				state.transform.localPosition = new Vector3(state.transform.localPosition.x,-_boostStateBarMaxSize/2.0f ,state.transform.localPosition.z);
				
				state.color = Color.green;

				//rendering the active boost icon
				string spriteName = BoostItem.GetHudIcon(activeBoost.Boost._type, false);

				// A boost type with no HUD icon falls back to the cross sprite, with a warning.
				if (spriteName == null)
				{
					EB.Debug.LogWarning("Invalid boost type activated, displaying the iron cross!");
					spriteName = "hud_cross";
				}

				_boosts[i].spriteName = spriteName;
				_boosts[i].MakePixelPerfect();

				
			}
			else
			{
				// Empty or inactive slots show the cross and hide their bar.
				_boosts[i].spriteName = "hud_cross";

				_boosts[i].MakePixelPerfect();
				
				_boostsStateBar[i].gameObject.SetActive(false);
			}
			
		}
	}
	
	/// <summary>
	/// Each frame, every valid boost not in cooldown has its bar height scaled by the remaining
	/// duration fraction.
	/// </summary>
	void Update()
	{
		
		
		Player player = LevelData.Instance.GetPlayer();
		if( player != null )
		{
			for(int i = 0; i < _boosts.Length; ++i)
			{
				Player.ActiveBoost activeBoost = player.GetActiveBoost(i);
				
				// Cooldown boosts keep whatever scale their bar last had.
				if(activeBoost.Valid && activeBoost.GetState() != Player.ActiveBoost.State.kCooldown)
				{
					Vector3 newScale = _boostsStateBar[i].transform.localScale;
					
					float remainingDurationPercent = activeBoost.RemainingDurationPercentage();
					// For example, a full height of 40 and 0.3 remaining give a bar height of 12.
					newScale = new Vector3(newScale.x, _boostStateBarMaxSize * remainingDurationPercent, newScale.z); 
					
					_boostsStateBar[i].transform.localScale = newScale;
					// An exactly zero fraction hides the bar.
					if(remainingDurationPercent == 0.0f)
					{
						_boostsStateBar[i].gameObject.SetActive(false);
					}
					else if (activeBoost.GetState() == Player.ActiveBoost.State.kActive)
					{
						// Active boosts turn yellow below half their duration and green at half or
						// above; that 0.3 example is yellow.
						if(remainingDurationPercent < 0.5f)
						{
							_boostsStateBar[i].color = Color.yellow;
						}
						else
						{
							_boostsStateBar[i].color = Color.green;
						}
					}
				}
			}
		}
	}

	/// <summary>
	/// Message handler; the end of a turn counts as the awaited server signal.
	/// </summary>
	private void EndTurn(uint playerId)
	{
		ReceivedServerSignal();
	}
	
	/// <summary>
	/// Shows a localized player-left message for Timer_ShowYourTurn seconds and marks that player's
	/// portrait, if one exists.
	/// </summary>
	void OnPlayerLeft(EB.Sparx.Player player)
	{
		// Reads the leaving player's "name" attribute for the message.
		ShowMessage2(Localizer.Format("ID_GAME_MESSAGE_PLAYER_LEFT", player.Attributes["name"] as string), Tuning.Instance.Timer_ShowYourTurn);

		GameObject portrait;
		// TryGetValue skips players without a portrait instead of throwing.
		if (_playerPortraits.TryGetValue(player.PlayerId, out portrait))
			portrait.SendMessage("MarkLeft");
	}
	
	/// <summary>
	/// Returns the world position of the portrait's "Portrait" child.
	/// </summary>
	public Vector3 PortraitPosition(uint playerID)
	{
		GameObject portrait;
		if (_playerPortraits.TryGetValue(playerID, out portrait))
		{
			Transform target = portrait.transform.Find("Portrait");
			if (target != null)
			{
				return target.position;
			}
		}
		
		// Unknown players and portraits without that child both return the origin.
		return Vector3.zero;
	}
	
	/// <summary>
	/// Plays the HUD's audio emitter if present and makes the player's portrait throb.
	/// </summary>
	public void PointsSucked(uint playerID)
	{
		AudioEmitter emitter = GetComponent<AudioEmitter>();
		if (emitter != null)
			emitter.Play();
		
		GameObject portrait;
		if (_playerPortraits.TryGetValue(playerID, out portrait))
		{
			portrait.SendMessage("StartThrob");
		}
	}

	//For cutscenes, enable or disable them on the fly
	public void EnableGameHUDElement(string elementName, bool enable)	
	{
		// The element is found by exact name; unknown names are ignored.
		GameObject hudObject = Util.GetObjectExactMatch(gameObject, elementName);
		if(hudObject != null)
		{
			NGUITools.SetActive(hudObject, enable);
		}
	}

	/// <summary>
	/// True only while _SuddenDeathTimerCountdown runs; exposed through
	/// IsSuddenDeathTimerCountdownRunning.
	/// </summary>
	bool _suddenDeathTimerCountdownRunning = false;
	
	/// <summary>
	/// Awards a time bonus only in championship single-player sudden death, and only when the
	/// sorted end-game list puts the local player first.
	/// </summary>
	public void DoSuddenDeathTimerCountdown()
	{	
		Game game = Hub.Instance.GameManager.Game;
		if (game == null)
			return;
		
		GameAttributes.ModeType eMode = GameAttributes.GetMode(GameAttributes.GetValue(GameAttributes.AttributeType.Mode));
		GameAttributes.GameModeType eCampaignMode = GameAttributes.GetGameMode(GameAttributes.GetValue(GameAttributes.AttributeType.GameMode));

		// All three mode checks must pass, or nothing happens.
		if (eMode == GameAttributes.ModeType.SP && 
			eCampaignMode == GameAttributes.GameModeType.SuddenDeath && 
			GameAttributes.GetChampionshipMode(GameAttributes.GetValue(GameAttributes.AttributeType.Championship)) == GameAttributes.ChampionshipType.kOn)
		{
			Scoring.Instance.SortEndGamePlayers();
			List<EB.Sparx.Player> endGamePlayers = Scoring.Instance.GetEndGamePlayers();

			// The end-game players are sorted first, so index 0 is the leader.
			if (endGamePlayers[0] != null && endGamePlayers[0].PlayerId == game.LocalPlayer.PlayerId) // player finished first
			{
				Division.Stage stage = ChampionshipData.Instance.GetSelectedStage();
				float percent = (float)VariableManager.Instance.GetNumber("game_timer", 0.0);
				if (stage != null)
				{
					// The stage's own game time is used when it is positive; otherwise the tuned
					// sudden-death duration.
					float totalDurationSecs	= (float)(stage.gameTime > 0 ? stage.gameTime : 
						Tuning.Instance.Timer_SuddenDeath);

					// Seconds left unused: the total times the unelapsed fraction of "game_timer".
					float deduct = totalDurationSecs * (1.0f - percent);
					// Rounded down after applying the multiplier. For example, 180 seconds with
					// 0.5 elapsed and a multiplier of 10 gives floor(90 × 10) = 900 points.
					int timeBonus = Mathf.FloorToInt((deduct * Tuning.Instance.Scoring_Championship_SuddenDeath_TimerBonusMultiplier));

					_suddenDeathTimerCountdownRunning = true;
					StartCoroutine(_SuddenDeathTimerCountdown(timeBonus));
				}
			}
		}
	}

	/// <summary>
	/// Animates the game clock down to 00:00, then adds the bonus to the local player's score.
	/// </summary>
	IEnumerator _SuddenDeathTimerCountdown(int bonusPoints)
	{
		// The regular game timer is stopped so it does not overwrite the label during the
		// countdown.
		StopCoroutine("_ShowGamerTimer"); // stop ticking as part of normal gamer timer operation
		
		float		percent = (float)VariableManager.Instance.GetNumber("game_timer", 0.0);
		int	remaining = (int)Mathf.Ceil(Mathf.Clamp01(1.0f - percent) * _timerGameDuration);
		var totalRemaining = remaining;

		float timeStart = Time.realtimeSinceStartup;
		// The remaining time comes from _timerGameDuration, which _ShowGamerTimer sets. If that
		// timer never ran, remaining is 0, the loop is skipped and the bonus is awarded at once.
		float totalCountdownDuration = (remaining / 60.0f) * champSuddenDeathTimerCountdownSecsPerGameMinute;

		while (remaining > 0)
		{
			float timeElapsed = Time.realtimeSinceStartup - timeStart;
			// Falls linearly in real time. With 120 seconds left and 1.0 seconds per minute, the
			// animation lasts 2 seconds, and after 1 second the label shows "01:00".
			remaining = totalRemaining - (int)((timeElapsed/totalCountdownDuration) * totalRemaining);
			// The upper bound is the value itself, so this only stops the value going below zero.
			remaining = Mathf.Clamp(remaining, 0, remaining);
			string minutes = (remaining / 60).ToString();
			if(minutes.Length == 1)
			{
				minutes = "0" + minutes;
			}
			string seconds = (remaining % 60).ToString();
			if(seconds.Length == 1)
			{
				seconds = "0" + seconds;
			}
			_gameTimeLeftLbl.text = string.Format("{0}:{1}", minutes, seconds);
			yield return new WaitForFixedUpdate();
		}

		// The bonus is added only after the countdown reaches zero, and the running flag clears
		// after that.
		EB.Debug.Log("awarding " + bonusPoints + " bonus points for sudden death time remaining");
		Scoring.Instance.AddScore(Replication.Manager.LocalPlayerId, bonusPoints);

		_suddenDeathTimerCountdownRunning = false;
	}

	/// <summary>
	/// Lets other code wait for the countdown and bonus before moving on.
	/// </summary>
	public bool IsSuddenDeathTimerCountdownRunning
	{
		get { return _suddenDeathTimerCountdownRunning; }
	}

	/// <summary>
	/// The last value passed to UpdateGameTime.
	/// </summary>
	public int GameTimeSecsRemaining
	{
		get { return _timerGameRemaining; }
	}

	/// <summary>
	/// Unlike the deferred impulse offer, the revenge offer shows immediately. It is skipped when
	/// no popup exists, when one is already showing, or when an impulse offer is queued.
	/// </summary>
	public void ShowRevengeSalePopup(string weaponName, string targetPlayerName)
	{
		// The queued-offer check keeps a revenge popup from replacing an impulse offer that is
		// waiting for the turn to end.
		if( null != _impulseUI && !ImpulseWeaponPurchaseUI.IsActive && !bShowImpulsePurchasePopup)
		{
			EB.Debug.Log("Showing revenge sale popup for weapon: " + weaponName + ", target: " + targetPlayerName);
			_impulseUI.SetData(ImpulseWeaponPurchaseUI.Mode.kRevenge, weaponName, targetPlayerName, InventoryItem.Category.Weapon );
			_impulseUI.Show();
		}
	}

	// Chat sub-screen functions below this point
	void OnHudChatAvailable(bool show)
	{
		// Shows or hides the chat input button.
		_hudChat.ShowInputButton(show);
	}

	//Buttons
	ButtonAim _buttonAim;


	/// <summary>
	/// Ticks the server-wait timer once per frame, after Update.
	/// </summary>
	void LateUpdate()
	{
		WaitingForServerSignal.Update();
	}

    /// <summary>
    /// Write-only; only switches the accumulator label's object on or off.
    /// </summary>
    public bool PointsAccumulatorEnable
    {
        set
        {
            _pointsAccumulatorLabel.gameObject.SetActive(value);
        }
    }

    public void SetPointsAccumulator(string number)
    {
        _pointsAccumulatorLabel.text = number;
    }

    /// <summary>
    /// Chooses which optional HUD parts Awake enables. SPVisFlags, ChampionshipVisFlags and
    /// MPVisFlags are the per-mode presets.
    /// </summary>
    public struct Settings
    {
        /// <summary>
        /// FlagsAttribute lets Awake combine and test the values as bits.
        /// </summary>
        [System.FlagsAttribute]
        public enum Visibility : int
        {
			None = 0,
			kChat = (1 << 0),
			/// <summary>
			/// Bit 2 gives the value 4; bit 1 has no flag.
			/// </summary>
			kBoosts = (1 << 2),
        }

		public Visibility _eVisFlags;

		/// <summary>
		/// Single player shows neither chat nor the boost button.
		/// </summary>
		public const Visibility SPVisFlags 					= 0;
		public const Visibility ChampionshipVisFlags 		= Visibility.kBoosts;
		public const Visibility MPVisFlags 					= (Visibility.kChat | Visibility.kBoosts);
    }
}
