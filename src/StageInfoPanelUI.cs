/*
 * Drives the popup shown for one championship stage before it is played. SetParameters fills in
 * the name, thumbnail, mode icon, stars, target score, reward block and, with an FB access token,
 * a leaderboard. Awake wires the buttons and records base positions that later layout passes
 * restore. Show and Hide run the transitions and slide the social panel. onHide then starts
 * DoHide, which acts on the exit flag set by the play or store button. Leaderboard replies pass
 * through OnGetLeaderboardDelegate into ShowOnLeaderboard, which builds the rows and picks the
 * target shown.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB;
using SmoothMoves;
using EB.Sparx;
using Debug = EB.Debug;

public class StageInfoPanelUI : MonoBehaviour
{
	/// <summary>
	/// Selects which leaderboard LoadFBScores requests: FRIENDS ranks among friends and also
	/// fetches the player's own position, WORLD takes the global top scores.
	/// </summary>
	enum FBMode
	{
		FRIENDS,
		WORLD
	}

	// editor
	public UILabel LevelNameLabel;
	public UILabel GameModeLabel;
	public GameObject PlayButton;
	public GameObject StoreButton;
	public GameObject FriendsButton;
	public GameObject WorldButton;
	public GameObject FBButton;
	public UITexture GameModeTexture;
	public UITexture LevelTexture;
	public UISprite[] Stars;
	public GameObject TargetScorePortrait;
	public GameObject TargetScoreStar;
	public UILabel TargetScoreLabel;
	public GameObject SpecialRewards;
	public UITexture SpecialRewardsTexture;
	public GameObject SpecialRewardsCount;
	public UILabel SpecialRewardsLabel;
	public GameObject LBPanel;
	public GameObject NoFBPanel;
	public GameObject StageItemPrefab;

	// non editor
	UITexture _targetScorePortraitTexture;
	/// <summary>
	/// Rows currently in the grid, destroyed and emptied by ClearLBItems before each reload.
	/// </summary>
	List<StageInfoPanelUIItem> _lbPanelItems = new List<StageInfoPanelUIItem>();
	UIGrid _lbGrid;
	GameObject _closeCatcher;
	GameObject _infoCatcher;
	GameObject _divider;
	GameObject _stageImageHolder;
	GameObject _starPanel;
	GameObject _targetHolder;
	GameObject _targetNone;
	GameObject _bgFill;
	GameObject _bgSprite;
	GameObject _closeButton;
	
	/// <summary>
	/// Pool path of the reward icon currently held, released before the next one loads; it is set
	/// only once the load callback runs.
	/// </summary>
	string _rewardTextureName;
	
	GameObject _infoPanel;
	GameObject _socialPanel;
	/// <summary>
	/// Target is the editor position the panel slides to in onShow; the hidden position takes the
	/// info panel's x and y with the social panel's own z, so the panel sits over the info panel
	/// until shown.
	/// </summary>
	Vector3 _socialPanelTargetPos;
	Vector3 _socialPanelHiddenPos;
	
	/// <summary>
	/// Snapshots taken in Awake; RepositionAndResizeInfoPanel adds its offset to these base values
	/// rather than to current positions, so repeated calls with the same flag give the same layout.
	/// </summary>
	Dictionary<GameObject, Vector3> _basePositionsUpper = new Dictionary<GameObject, Vector3>();
	Dictionary<GameObject, Vector3> _basePositionsLower = new Dictionary<GameObject, Vector3>();
	Dictionary<GameObject, Vector3> _baseScales = new Dictionary<GameObject, Vector3>();
	/// <summary>
	/// Base positions of the target-score labels, restored by LoadOwnTargetScore and
	/// ShowOnLeaderboard before they may be centred at x = 0.
	/// </summary>
	Dictionary<GameObject, Vector3> _targetHolderBasePositions = new Dictionary<GameObject, Vector3>();
	
	int _division;
	Division.Stage _stageData;
	
	const string SPRITENAME_STAR_FULL = "upgrade_star_full_big";
	const string SPRITENAME_STAR_EMPTY = "upgrade_star_empty_big";
	const string LOCID_FORMAT_POINTS = "ID_UI_STAGEINFO_FORMAT_POINTS";
	const string LOCID_FORMAT_KILLS = "ID_UI_STAGEINFO_FORMAT_KILLS";

	string _levelTexturePath;
	string _gameModeTexturePath;

	/// <summary>
	/// Set by onStore or onPlay just before Hide; DoHide reads them after the outro to choose where
	/// to go and clears each after cleanup.
	/// </summary>
	bool _bExitToStore;
	bool _bExitToGame;
	TextureFade _levelTextureFader;
	TextureFade _specialRewardTextureFader;
	TextureFade _targetScorePortraitTextureFade;
	TextureFade _gameModeTextureFader;

	// friend leaderboards
	const int MAX_LB_ITEMS = 11;
	FBMode _fbMode;
	/// <summary>
	/// isFBLoading blocks tab switches while a tab's request is pending; myIndex holds the player's
	/// friend position, or -1 in WORLD mode, so a value above 9 means the player is outside the ten
	/// shown rows.
	/// </summary>
	bool isFBLoading;
	bool isShowing;
	int myIndex;
	/// <summary>
	/// Grid position and clip range from Awake, reapplied on every rebuild so the list starts
	/// scrolled to the top.
	/// </summary>
	Vector4 _lbGridPanelClipping;
	Vector3 _lbGridPosition;

	void Awake()
	{
		// link button delegates
		PlayButton.GetComponent<ButtonScript>().onButtonClick += onPlay;
		StoreButton.GetComponent<ButtonScript>().onButtonClick += onStore;
		FriendsButton.GetComponent<ButtonScript>().onButtonClick += onFBFriends;
		WorldButton.GetComponent<ButtonScript>().onButtonClick += onTopPlayers;
		FBButton.GetComponent<ButtonScript>().onButtonClick += onFBConnect;
		
		// screens
		_infoPanel = Util.GetObjectExactMatch(gameObject, "InfoPanel");
		
		_socialPanel = Util.GetObjectExactMatch(gameObject, "SocialPanel");
		_socialPanelTargetPos = _socialPanel.transform.localPosition;
		_socialPanelHiddenPos = new Vector3(_infoPanel.transform.localPosition.x, _infoPanel.transform.localPosition.y, _socialPanelTargetPos.z);
		// The panel starts hidden; onShow and Hide animate it between the two stored positions.
		_socialPanel.transform.localPosition = _socialPanelHiddenPos;
		
		_divider = Util.GetObjectExactMatch(_infoPanel, "Divider");
		_stageImageHolder = Util.GetObjectExactMatch(_infoPanel, "StageImageHolder");
		_starPanel = Util.GetObjectExactMatch(_infoPanel, "StarPanel");
		_targetHolder = Util.GetObjectExactMatch(_infoPanel, "TargetHolder");
		_targetNone = Util.GetObjectExactMatch(_infoPanel, "TargetNone");
		
		GameObject panelBg = Util.GetObjectExactMatch(_infoPanel, "PanelBackground");
		_bgFill = Util.GetObjectExactMatch(panelBg, "Fill");
		_bgSprite = Util.GetObjectExactMatch(panelBg, "BG");
		
		_targetScorePortraitTexture = TargetScorePortrait.GetComponentInChildren<UITexture>();
		_targetScorePortraitTextureFade = TargetScorePortrait.AddComponent<TextureFade>();

		_lbGrid = Util.FindComponent<UIGrid>(LBPanel);
		_lbGridPosition = _lbGrid.gameObject.transform.localPosition;
		_lbGridPanelClipping = _lbGrid.gameObject.GetComponent<UIPanel>().clipRange;
		
		_closeCatcher = Util.GetObjectExactMatch(gameObject, "CloseCatcher");
		BoxCollider bc = _closeCatcher.GetComponent<BoxCollider>();
		// Sizing the collider to the full screen resolution makes a tap that no other collider
		// takes close the popup.
		bc.size = new Vector3(Screen.width, Screen.height, 1);
		UIEventListener el = _closeCatcher.AddComponent<UIEventListener>();
		el.onClick += onClose;

		_infoCatcher = Util.GetObjectExactMatch(gameObject, "InfoCatcher");

		_levelTextureFader = LevelTexture.gameObject.AddComponent<TextureFade>();
		_levelTextureFader.tex = LevelTexture;

		_specialRewardTextureFader = SpecialRewardsTexture.gameObject.AddComponent<TextureFade>();
		_specialRewardTextureFader.tex = SpecialRewardsTexture;

		_gameModeTextureFader = GameModeTexture.gameObject.AddComponent<TextureFade>();
		_gameModeTextureFader.tex = GameModeTexture;

		_closeButton = Util.GetObjectExactMatch(gameObject, "CloseButton");
		ButtonScript bs = _closeButton.GetComponent<ButtonScript>();
		bs.onButtonClick += onClose;

		// setup for special rewards layout
		_basePositionsUpper.Add(LevelNameLabel.gameObject, LevelNameLabel.transform.localPosition);
		_basePositionsUpper.Add(_divider, _divider.transform.localPosition);
		_basePositionsUpper.Add(GameModeLabel.gameObject, GameModeLabel.transform.localPosition);
		_basePositionsUpper.Add(_stageImageHolder, _stageImageHolder.transform.localPosition);
		_basePositionsUpper.Add(_starPanel, _starPanel.transform.localPosition);
		_basePositionsUpper.Add(_targetHolder, _targetHolder.transform.localPosition);
		_basePositionsUpper.Add(_targetNone, _targetNone.transform.localPosition);
		_basePositionsLower.Add(PlayButton, PlayButton.transform.localPosition);
		_basePositionsLower.Add(StoreButton, StoreButton.transform.localPosition);
		
		_baseScales.Add(_bgFill, _bgFill.transform.localScale);
		_baseScales.Add(_bgSprite, _bgSprite.transform.localScale);
		// The info catcher is keyed to the fill's base scale, so if it carries a BoxCollider its
		// collider size follows the same values as the background fill.
		_baseScales.Add(_infoCatcher, _bgFill.transform.localScale);
		
		GameObject[] tgObjs = Util.GetObjects(_targetHolder, "LabelTargetScore");
		foreach (GameObject go in tgObjs)
		{
			_targetHolderBasePositions.Add(go, go.transform.localPosition);
		}
	}

	// Use this for initialization
	void Start ()
	{
		// Lays out the leaderboard grid once before any rows are added.
		_lbGrid.Reposition();
	}

	void OnDestroy()
	{
		// Gives back the thumbnail reference taken by the last SetParameters call.
		TexturePoolManager.Instance.ReleaseTexture(_levelTexturePath);
	}

	void ClearLBItems()
	{
		foreach (StageInfoPanelUIItem musi in _lbPanelItems)
		{
			// Detaching each row before Destroy takes it out of the grid at once; Destroy only
			// removes the object at the end of the frame, so a grid reposition in the same frame
			// sees only the new rows.
			musi.gameObject.transform.parent = null;
			Destroy(musi.gameObject);
		}
		_lbPanelItems.Clear();
	}
	
	public void SetParameters(int division, Division.Stage stageData)
	{	
		// Releasing the previous thumbnail before loading the next keeps one pool reference per
		// panel; on the first call the path is still null and nothing is released.
		if (_levelTexturePath != null)
		{
			TexturePoolManager.Instance.ReleaseTexture(_levelTexturePath);
			_levelTextureFader.HideTexture();
		}
		
		_division = division;
		_stageData = stageData;
		
		Division div = ChampionshipData.Instance.GetDivision(_division);
		// The stage's index in its division is shown one-based, so index 0 becomes "1. " before
		// the localized level name.
		int levelIndex = div.FindIndexForStage(_stageData);
		
		// level name
		LevelNameLabel.text = ((int)(levelIndex + 1)).ToString() + ". " + Localizer.GetString("ID_GAME_ATTRIBUTE_LEVEL_" + _stageData._level.ToUpper());

		// game mode
		GameModeLabel.text = Localizer.GetString(GameAttributes.GameModeTitle[(int)_stageData._mode]);
		
		// thumbnail
		_levelTexturePath = "levelthumb_ui/ui_" + _stageData._level.ToLower() + ".jpg";
		TexturePoolManager.Instance.LoadTexture(_levelTexturePath, delegate(Texture2D tex)
		{
			// The load may complete later; a null texture leaves LevelTexture hidden.
			if (tex != null)
			{
				LevelTexture.mainTexture = tex;
				_levelTextureFader.SetTexture(LevelTexture);
			}
		});
		
		if (_gameModeTexturePath != null)
		{
			TexturePoolManager.Instance.ReleaseTexture(_gameModeTexturePath);
			_gameModeTextureFader.HideTexture();
		}
		// The icon path is indexed by the mode's enum value, as is the title above.
		_gameModeTexturePath = "gamemodes_ui/" + GameAttributes.GameModeIcon[(int)_stageData._mode];
		TexturePoolManager.Instance.LoadTexture(_gameModeTexturePath, delegate(Texture2D loadedTex)
		{
			if (loadedTex != null)
			{
				GameModeTexture.mainTexture = loadedTex;
				_gameModeTextureFader.SetTexture(GameModeTexture);
				GameModeTexture.MakePixelPerfect();
				// Pixel-perfect first, then three quarters: a 128-pixel icon ends up 96 units
				// wide.
				GameModeTexture.transform.localScale *= 0.75f;
			}
		});
		
		// stars
		int StarsHad = ChampionshipData.StarState(_division, _stageData);
		
		// A star is full when StarsHad >= i, so StarsHad 1 fills Stars[0] and Stars[1], and a
		// negative state, treated below as first play, leaves every star empty.
		for (int i=0; i < Stars.Length; i++)
		{
			Stars[i].spriteName = (StarsHad >= i) ? SPRITENAME_STAR_FULL : SPRITENAME_STAR_EMPTY;
		}
		
		// target score
		_targetNone.SetActive(StarsHad < 0);
		_targetHolder.SetActive(StarsHad >= 0);
		LoadOwnTargetScore();
		
		// bottom panel
		if (IsFBLinked())
		{
			// With an FB token the star and portrait stay hidden until a leaderboard reply picks
			// which target to show, and the friends tab loads first.
			TargetScoreStar.SetActive(false);
			TargetScorePortrait.SetActive(false);
			
			NoFBPanel.SetActive(false);
			LBPanel.SetActive(true);
			ClearLBItems();
			
			_fbMode = FBMode.FRIENDS;
			LoadFBScores();
		}
		else
		{
			LBPanel.SetActive(false);
			NoFBPanel.SetActive(true);
		}
		
		// special rewards
		bool firstTime = ChampionshipData.StarState(_division, _stageData) < 0;
		bool hasSpecialReward = (firstTime && _stageData._firstTimeRewards.Length > 0) || (!firstTime && _stageData._regularRewards.Length > 0);
		
		if (hasSpecialReward)
		{
			int rewardQuantity = 0;
			string uiTexturePath = null;

			if (firstTime)
			{
				// first time play rewards
				if (_stageData.HasFirstTimeRewardUiOverride())
				{
					rewardQuantity = _stageData._firstTimeRewardUiOverride.quantity;
					uiTexturePath = _stageData._firstTimeRewardUiOverride.assetName;
				}
				else
				{
					InventoryDB.MetaData md = InventoryDB.GetMetaData(Hash.StringHash(_stageData._firstTimeRewards[0].assetName));
					if (md != null)
					{
						uiTexturePath = md.uiTexturePath;
						rewardQuantity = _stageData._firstTimeRewards[0].quantity;
					}
					else
					{
						CharacterDB.MetaData charMd = CharacterDB.GetMetaData(Hash.StringHash(_stageData._firstTimeRewards[0].assetName));
						if (charMd != null)
						{
							uiTexturePath = "cac_ui_parts/" + charMd.cacTexturePath;
							rewardQuantity = _stageData._firstTimeRewards[0].quantity;
						}
					}
				}
			}
			else
			{
				// subsequent rewards
				if (_stageData.HasRegularRewardUiOverride())
				{
					rewardQuantity = _stageData._regularRewardUiOverride.quantity;
					uiTexturePath = _stageData._regularRewardUiOverride.assetName;
				}
				else
				{
					// Regular rewards have only the inventory lookup, with no character fallback.
					InventoryDB.MetaData md = InventoryDB.GetMetaData(Hash.StringHash(_stageData._regularRewards[0].assetName));
					if (md != null)
					{
						uiTexturePath = md.uiTexturePath;
						rewardQuantity = _stageData._regularRewards[0].quantity;
					}
				}
			}
			
			// The block is kept only when an icon path and a positive quantity were found, so an
			// override with quantity 0 hides it.
			hasSpecialReward = !string.IsNullOrEmpty(uiTexturePath) && rewardQuantity > 0;
			RepositionAndResizeInfoPanel(hasSpecialReward);

			SpecialRewardsCount.SetActive(hasSpecialReward);
			SpecialRewardsLabel.text = rewardQuantity.ToString();
			if (!string.IsNullOrEmpty(_rewardTextureName))
			{
				TexturePoolManager.Instance.ReleaseTexture(_rewardTextureName);
			}
			TexturePoolManager.Instance.LoadTexture(uiTexturePath, delegate(Texture2D tex)
			{
				_rewardTextureName = uiTexturePath;
				SpecialRewardsTexture.mainTexture = tex;
				_specialRewardTextureFader.SetTexture(SpecialRewardsTexture);
			});
		}
		
		// Runs on every call, so a panel reused for a stage without rewards returns to the
		// collapsed layout with the reward block hidden.
		RepositionAndResizeInfoPanel(hasSpecialReward);
	}

	void LoadFBScores()
	{
		// Tints the active tab green, shows the loading marker and empties the list, then asks for
		// ten scores of the current stage; replies arrive in OnGetLeaderboardDelegate. A missing
		// division or a stage not found in it issues no request.
		bool isFriendsMode = _fbMode == FBMode.FRIENDS;
		
		UIUtils.ApplyTints(FriendsButton, "Background", isFriendsMode ? Color.green : Color.white);
		UIUtils.ApplyTints(WorldButton, "Background", isFriendsMode ? Color.white : Color.green);

		Util.GetObjectExactMatch(_socialPanel, "Loading").SetActive(true);
		ClearLBItems();
		
		Division div = ChampionshipData.Instance.GetDivision(_division);
		if (div != null)
		{
			int stageIndex = div.FindIndexForStage(_stageData);
			if (stageIndex >= 0)
			{
				// Friends mode first stores the player's position in myIndex, then requests ten
				// friend scores from offset 0; myIndex is read when those scores arrive.
				if (isFriendsMode)
				{
					// get user position for stage
					ChampionshipLeaderboards.Instance.GetUserPositionAmongFriends(
					_division,
					stageIndex,
					delegate(int userPos, int size, string error)
					{
						myIndex = userPos;
						ChampionshipLeaderboards.Instance.GetFriendScores(
							_division,
							stageIndex,
							10,
							0,
							OnGetLeaderboardDelegate);
					});
				}
				else
				{
					// -1 keeps OnGetLeaderboardDelegate from requesting the rows around the player
					// in world mode.
					myIndex = -1;
					ChampionshipLeaderboards.Instance.GetTopScores(
						_division,
						stageIndex,
						10,
						OnGetLeaderboardDelegate);
				}
			}
		}		
	}

	void LoadOwnTargetScore()
	{
		TargetScoreStar.SetActive(true);
		TargetScorePortrait.SetActive(false);
		
		int score;
		int altScore;
		int star = 0;
		
		ChampionshipData.Instance.GetHighScore(_division, _stageData, out score, out altScore);		
		// KillCount stages compare the alternate score and use the kills format; other modes use
		// the main score and the points format.
		int relevantScore = _stageData._mode == GameAttributes.GameModeType.KillCount ? altScore : score;
		string locId = _stageData._mode == GameAttributes.GameModeType.KillCount ? LOCID_FORMAT_KILLS : LOCID_FORMAT_POINTS;
		
		// Each pass treats Star_i the same way, since the test does not depend on i. Above gold
		// all three are hidden, and above silver up to gold all are shown. At or below silver
		// Star_2 is hidden and the loop stops, leaving Star_1 and Star_0 as they were.
		for (int i = 2; i >= 0; i--)
		{
			GameObject starObj = Util.GetObjectExactMatch(gameObject, "Star_" + i);
			
			if (relevantScore > _stageData._goldScoreThreshold)
			{
				NGUITools.SetActive(starObj, false);
			}
			else if (relevantScore <= _stageData._silverScoreThreshold)
			{
				NGUITools.SetActive(starObj, false);
				if (i == 2)
				{
					// zero score, bail
					break;
				}
			}
			else if (relevantScore > _stageData._silverScoreThreshold)
			{
				NGUITools.SetActive(starObj, true);
			}
		}
		
		UILabel _lblTitle = Util.GetObjectExactMatch(_targetHolder, "LabelTargetScoreTitle").GetComponent<UILabel>();
		foreach (GameObject go in _targetHolderBasePositions.Keys)
		{
			go.transform.localPosition = _targetHolderBasePositions[go];
		}
		
		_lblTitle.text = "ID_UI_STAGEINFO_TARGET_SCORE";
		
		// The target is the silver threshold, then gold once silver is reached. With silver 1000
		// and gold 2000, a score of 1500 shows 2000. A score of 2500 passes both, so the player's
		// own score shows, the labels centre at x = 0, the star hides and the title switches to
		// the score caption.
		star = _stageData._silverScoreThreshold;
		if (relevantScore >= star)
		{
			star = _stageData._goldScoreThreshold;
		}
		
		if (relevantScore >= star)
		{
			star = relevantScore;
			foreach (GameObject go in _targetHolderBasePositions.Keys)
			{
				go.transform.localPosition = new Vector3(0, go.transform.localPosition.y, go.transform.localPosition.z);
			}
			TargetScoreStar.SetActive(false);
			_lblTitle.text = "ID_UI_RESULTS_SCORE";
		}
		
		Debug.Log(string.Format(
			"Championship[{0}], level: {1}, relevantScore: {2}, targetScore: {3}, silver: {4}, gold: {5}",
			_division, _stageData._level, relevantScore, star, _stageData._silverScoreThreshold, _stageData._goldScoreThreshold));
		
		TargetScoreLabel.text = Localizer.Format(locId, star);
	}
	
	void RepositionAndResizeInfoPanel(bool showSpecialRewards)
	{
		// Without special rewards the upper items drop 40 units, the buttons rise 46 and the
		// background shrinks 86 in y, so a base height of 300 becomes 214; objects with a
		// BoxCollider get their collider size changed instead of their scale.
		Vector3 offset = showSpecialRewards ? Vector3.zero : new Vector3(0.0f, -40.0f, 0.0f);
		foreach (GameObject key in _basePositionsUpper.Keys)
		{
			key.transform.localPosition = _basePositionsUpper[key] + offset;
		}

		offset = showSpecialRewards ? Vector3.zero : new Vector3(0.0f, 46.0f, 0.0f);
		foreach (GameObject key in _basePositionsLower.Keys)
		{
			key.transform.localPosition = _basePositionsLower[key] + offset;
		}
			
		offset = showSpecialRewards ? Vector3.zero : new Vector3(0, -86, 0);
		foreach (GameObject key in _baseScales.Keys)
		{
			BoxCollider bc = key.GetComponent<BoxCollider>();
			if (bc == null)
			{
				key.transform.localScale = _baseScales[key] + offset;
			}
			else
			{
				bc.size = _baseScales[key] + offset;
			}
		}

		SpecialRewards.SetActive(showSpecialRewards);
	}
	
	public void Show()
	{
		// Locks input and fades the single-player controls before the intro; the social panel
		// slides in only from onShow, after the intro finishes.
		SinglePlayerUI.EnableUserInput(false);
		SinglePlayerUI.FadeControls(false, true, true, 0.5f);
		SinglePlayerUI.LookAway();
		EBUI_TransitionManager.Instance.RunIntroTransitions(gameObject, SafeAction.Wrap(this, onShow));
	}
	
	public void Hide(bool enableSPUI)
	{
		// enableSPUI is true only from onClose; play and store pass false and leave the screen.
		if (enableSPUI) SinglePlayerUI.LookAtWorld();

		AnimatePosition.Do(_socialPanel, EZAnimation.ANIM_MODE.By, _socialPanelTargetPos, _socialPanelHiddenPos,
			new EZAnimation.Interpolator(EZAnimation.sinusInOut), 0.2f, 0.0f, null, null);
		
		EBUI_TransitionManager.Instance.RunOutroTransitions(gameObject, onHide);
	}
	
	public void onClose(GameObject go)
	{
		Hide(true);		
	}

	public bool IsVisible()
	{
		return isShowing;
	}

	void onShow()
	{
		// isShowing becomes true once the intro ends and false again in onHide.
		isShowing = true;
		AnimatePosition.Do(_socialPanel, EZAnimation.ANIM_MODE.By, _socialPanelHiddenPos, _socialPanelTargetPos,
			new EZAnimation.Interpolator(EZAnimation.sinusInOut), 0.2f, 0.0f, null, null);
	}
	
	void onHide()
	{
		isShowing = false;
		// When leaving for a stage the story is started first; if none plays, the screen fades in
		// before DoHide, otherwise DoHide runs at once and later waits for the story.
		if (_bExitToGame)
		{
			StoryManager.Instance.StartStory(_stageData, _division);
			if (!StoryManager.Instance.isStoryPlaying)
			{
				ScreenManager.Instance.FadeIn(delegate()
				{
					StartCoroutine(DoHide());

				});
			}
			else
			{
				StartCoroutine(DoHide());
			}
		}
		else
		{
			StartCoroutine(DoHide());
		}
	}
	
	IEnumerator DoHide()
	{
		// Each branch waits for SinglePlayerUI cleanup before acting, and its flag is cleared
		// after that wait so the next Hide starts from a clear state.
		if (_bExitToStore)
		{
			yield return StartCoroutine(SinglePlayerUI.Instance.Cleanup());
			_bExitToStore = false;
			SinglePlayerUI sp = ScreenManager.Instance.GetPopup("SinglePlayerUI").GetComponent<SinglePlayerUI>();
			sp.OnExitToStore();
		}
		
		if (_bExitToGame)
		{
			yield return StartCoroutine(SinglePlayerUI.Instance.Cleanup());
			_bExitToGame = false;
			// With no story playing the game is set up now; otherwise WaitForStoryToFinish polls
			// until it ends.
			if (!StoryManager.Instance.isStoryPlaying)
			{
				SetupGame();
			}
			else
			{
				StartCoroutine(WaitForStoryToFinish());
			}
		}
	}

	void onPlay(GameObject go)
	{
		// Without weapons a confirmation offers the store, whose left button leads to onStore, and
		// play does not start.
		if (!InventoryDB.HasWeapons())
		{
			ScreenManager.Instance.Confirmation(true, 
			                                    "ID_UI_ERROR_TITLE", 
			                                    "ID_UI_INVENTORY_NOWEAPONS", 
												"ID_UI_RESULTS_STORE",
			                                    null,
			                                    OnStoreConfirmation,
			                                    true);
			return;
		}
		
		// Energy above zero only allows the exit to the game; the point is spent later in
		// SetupGame.
		if (Profile.Instance.Energy > 0)
		{
			_bExitToGame = true;
			Hide(false);
		}
		else
		{
			ScreenManager.Instance.OpenPopup("GetMoreEnergyUI", true, true, false, true);
		}
	}
	
	void onStore(GameObject go)
	{
		_bExitToStore = true;
		Hide(false);
	}

	void OnStoreConfirmation(ConfirmationDialogUI.ButtonIds buttonId)
	{
		if (buttonId == ConfirmationDialogUI.ButtonIds.Left)
		{
			onStore(this.gameObject);
		}
	}

	void onFBFriends(GameObject go)
	{
		// Ignored while this tab is active or a request is pending; the flag clears on error in
		// OnGetLeaderboardDelegate or at the end of ShowOnLeaderboard.
		if (_fbMode != FBMode.FRIENDS && !isFBLoading)
		{
			isFBLoading = true;
			_fbMode = FBMode.FRIENDS;
			LoadFBScores();
		}
	}
	
	void onTopPlayers(GameObject go)
	{
		if (_fbMode != FBMode.WORLD && !isFBLoading)
		{
			isFBLoading = true;
			_fbMode = FBMode.WORLD;
			LoadFBScores();
		}
	}

	void onFBConnect(GameObject go)
	{
		// Only starts the login; this panel is not rebuilt here.
		Hub.Instance.LoginManager.LoginFacebook();
	}

	bool IsFBLinked()
	{
		return Hub.Instance.FacebookManager.HasAccessToken;
	}

	void SetupGame()
	{
		// The cached rank and results are cleared first, so a failed request leaves them empty,
		// and one energy is spent; each path below reaches PlayGame once, whether the lookups
		// succeed, fail or are skipped.
		ChampionshipLeaderboards.Instance.CachedRank = -1;
		ChampionshipLeaderboards.Instance.CachedLeaderboardResults.Clear();
		
		ChampionshipData.Instance.SetupGame(_division, _stageData);

		Profile.Instance.ConsumeEnergy(1);
		
		// get the rank for your score in the stage from the FBLB plugin, if you're signed in
		if (Hub.Instance.FacebookManager.HasAccessToken)
		{
			Division div = ChampionshipData.Instance.GetDivision(_division);
			int stageIndex = div.FindIndexForStage(_stageData);
			ChampionshipLeaderboards.Instance.GetUserPositionAmongFriends(
				_division, 
				stageIndex,
				delegate(int userPos, int size, string error)
				{
					if (!string.IsNullOrEmpty(error))
					{
						Debug.LogWarning("failed to read user position, you will have no FB leaderboard information in high scores popup...");
						ChampionshipData.Instance.PlayGame();
						return;
					}
					
					// Caches the rank and up to ten friend scores above it, replacing earlier
					// entries, for the high scores popup named in the warnings.
					ChampionshipLeaderboards.Instance.CachedRank = userPos;
					ChampionshipLeaderboards.Instance.GetFriendScoresAbovePosition(
						_division, 
						stageIndex,
						10,
						userPos,
						delegate (ChampionshipLeaderboards.PlayerData[] playerData, string err) {

						if (!string.IsNullOrEmpty(err))
						{
							Debug.LogWarning("failed to read users above player, you will have no FB leaderboard information in high scores popup...");
						}
						else
						{
							ChampionshipLeaderboards.Instance.CachedLeaderboardResults.Clear();
							foreach (ChampionshipLeaderboards.PlayerData pd in playerData)
							{
								ChampionshipLeaderboards.Instance.CachedLeaderboardResults.Add(pd);
							}
						}
						
						ChampionshipData.Instance.PlayGame();
					});
				});
		}
		else
		{
			ChampionshipData.Instance.PlayGame();
		}
	}
	
	IEnumerator WaitForStoryToFinish()
	{
		// Checks once per frame at its end, then fades in and sets up the game.
		while(StoryManager.Instance.isStoryPlaying)        
		{   
			yield return new WaitForEndOfFrame();
		}
		ScreenManager.Instance.FadeIn(delegate()
		{
			SetupGame();
		});
	}
	
	void OnGetLeaderboardDelegate(ChampionshipLeaderboards.PlayerData[] playerData, string error)
	{
		Util.GetObjectExactMatch(_socialPanel, "Loading").SetActive(false);
		
		// On error the tab guard is cleared and the panel falls back to the stage's own target.
		if (!string.IsNullOrEmpty(error))
		{
			isFBLoading = false;
			Debug.LogError("error reading leaderboards - " + error);
			LoadOwnTargetScore();
			return;
		}
		
		StageInfoPanelUIItem.ScoreType s = (_stageData._mode == GameAttributes.GameModeType.KillCount) ?
			StageInfoPanelUIItem.ScoreType.KILLS : StageInfoPanelUIItem.ScoreType.POINTS;
		
		int prevScore = -1;

		// In KillCount stages equal neighbours are both flagged tied, so scores 9, 7, 7, 5 mark
		// the second and third entries; PlayerData is a class, so flags set through data land in
		// the array.
		if (s.Equals(StageInfoPanelUIItem.ScoreType.KILLS))
		{
			for (int j=0; j < playerData.Length; j++)
			{
				ChampionshipLeaderboards.PlayerData data = playerData[j];

				if (prevScore == data.score)
					data.isTied = true;

				if (j >= 1 && playerData[j].score == playerData[j-1].score)
					playerData[j-1].isTied = true;

				prevScore = data.score;
			}
		}

		// If user is outside the top 10 get the users around him.
		Division div = ChampionshipData.Instance.GetDivision(_division);
		int stageIndex = div.FindIndexForStage(_stageData);
		
		// A position above 9 means the player is past the ten shown rows, so friends mode fetches
		// and appends the rows around the player; world mode keeps myIndex at -1 and builds the
		// list directly.
		if (myIndex > 9 && stageIndex >= 0)
		{
			bool isFriendsMode = _fbMode == FBMode.FRIENDS;
			if (isFriendsMode)
			{
				ChampionshipLeaderboards.Instance.GetFriendScoresAroundPlayer(_division,
														stageIndex,
														0,
														0,
														delegate (ChampionshipLeaderboards.PlayerData[] aroundData, string err) {
					ShowOnLeaderboard(playerData, aroundData, myIndex);
				});
			}
		}
		else
		{
			ShowOnLeaderboard(playerData, null, 0);
		}
	}
	
	void ShowOnLeaderboard(ChampionshipLeaderboards.PlayerData[] topPlayers, ChampionshipLeaderboards.PlayerData[] playersNearMe, int myRank)
	{
		StageInfoPanelUIItem.ScoreType s = (_stageData._mode == GameAttributes.GameModeType.KillCount) ?
			StageInfoPanelUIItem.ScoreType.KILLS : StageInfoPanelUIItem.ScoreType.POINTS;
		
		// With ten top rows and three nearby rows, size is 11 and count is min(10, 8) = 8, so
		// slots 0 to 7 hold top players and 8 to 10 the nearby ones; without nearby rows
		// topPlayers is used as is, capped at ten items.
		int size = 10;
		if (playersNearMe != null && playersNearMe.Length > 0)
		{
			size = MAX_LB_ITEMS;
		}

		ChampionshipLeaderboards.PlayerData[] playerData = new ChampionshipLeaderboards.PlayerData[size];
		int topPlayersLenght = Mathf.Min(topPlayers.Length, size);
		
		if (playersNearMe != null)
		{
			int count = Mathf.Min(topPlayersLenght, size - playersNearMe.Length);
			for (int i=0; i < count; i++)
			{
				playerData[i] = topPlayers[i];
			}
			
			for (int i=0; i < playersNearMe.Length; i++)
			{
				playerData[i+count] = playersNearMe[i];
			}
		}
		else
		{
			playerData = topPlayers;
		}

		int pdLength = Mathf.Min(size, playerData.Length);		
		
		for (int i = 0; i < pdLength; i++)
		{
			GameObject go = NGUITools.AddChild(_lbGrid.gameObject, StageItemPrefab);
			// Names are padded to two digits, so rows 0 to 9 become 00 to 09 and row 10 follows
			// them in text order.
			if (i <= 9)
			{
				go.name = "StageInfoPanelUIItem0" + i;
			}
			else
			{
				go.name = "StageInfoPanelUIItem" + i;
			}
			
			StageInfoPanelUIItem musi = go.GetComponent<StageInfoPanelUIItem>();

			// the singleplayer API might not return our FB user for some reason...
			int rank = i;
			// The row matching the first nearby entry gets myRank in place of its slot index.
			if (playersNearMe != null)
			{
				if (playersNearMe[0].fbId == playerData[i].fbId)
				{
					rank = myRank;
				}
			}

			musi.Init(rank);
			musi.SetData(playerData[i], s);
			_lbPanelItems.Add(musi);
		}

		 // Restores the Awake scroll offset and clip range before repositioning, so a rebuilt list
		 // starts at the top.
		 _lbGrid.gameObject.transform.localPosition = _lbGridPosition;
		 _lbGrid.gameObject.GetComponent<UIPanel>().clipRange = _lbGridPanelClipping;
		_lbGrid.Reposition();

		// get my highest score
		int myStageScore;
		int myAltScore;
		ChampionshipData.Instance.GetHighScore(_division, _stageData, out myStageScore, out myAltScore);
		
		// For KillCount the main and alternate scores swap roles, and each row's score is compared
		// against the chosen primary one.
		int myScore = _stageData._mode == GameAttributes.GameModeType.KillCount ? myAltScore : myStageScore;
		int myAltS = _stageData._mode == GameAttributes.GameModeType.KillCount ? myStageScore :  myAltScore;
		// look for someone with a higher score than me
		ChampionshipLeaderboards.PlayerData dataThatIsHigher = null;
		// Skips the local user's row and keeps the last row in list order that beats the player,
		// on score or on alternate score when scores tie; with a score of 500 and rows of 800 then
		// 600, the 600 row is chosen.
		for (int i=0; i < playerData.Length; i++)
		{
			// if it is me, check next
			if (playerData[i].fbId == Hub.Instance.FacebookManager.LocalUser.FacebookId)
			{
				continue;
			}
			
			if (playerData[i].score > myScore)
			{
				dataThatIsHigher = playerData[i];
			}
			else if (playerData[i].score == myScore)
			{		
				int otherAltScore = playerData[i].altScore;
				if (otherAltScore > myAltS)
				{
					dataThatIsHigher = playerData[i];
				}
			}
		}
		
		if (dataThatIsHigher == null)
		{
			// no one is higher than me, show the star...
			LoadOwnTargetScore();
		}
		else
		{
			// got someone higher than me

			// but if my score is not greater than the final goal, show the goal
			if (myScore < _stageData._goldScoreThreshold)
			{
				LoadOwnTargetScore();
			}
			else
			{
				// my score is greater than the final goal, show the top dog
				TargetScoreStar.SetActive(false);
				TargetScorePortrait.SetActive(true);

				UILabel _lblTitle = Util.GetObjectExactMatch(_targetHolder, "LabelTargetScoreTitle").GetComponent<UILabel>();
				foreach (GameObject go in _targetHolderBasePositions.Keys)
				{
					go.transform.localPosition = _targetHolderBasePositions[go];
				}
				
				_lblTitle.text = "ID_UI_STAGEINFO_TARGET_SCORE";
				
				string locId = _stageData._mode == GameAttributes.GameModeType.KillCount ? LOCID_FORMAT_KILLS : LOCID_FORMAT_POINTS;
				TargetScoreLabel.text = Localizer.Format(locId, dataThatIsHigher.score);
				
				// The old portrait is hidden before loading; rows with an FB id load the profile
				// picture, others a head part taken from their character recipe.
				_targetScorePortraitTextureFade.HideTexture();
				_targetScorePortraitTexture.enabled = false;

				if (!string.IsNullOrEmpty(dataThatIsHigher.fbId))
				{
					string url = FacebookUser.GetImageUrlForUser(dataThatIsHigher.fbId, FacebookUser.ImageType.Small);
					
					FacebookPortraitManager.Load(url, delegate(Texture2D loadedTex)
					{
						_targetScorePortraitTexture.mainTexture = loadedTex;
						_targetScorePortraitTexture.enabled = true;
						_targetScorePortraitTextureFade.SetTexture(_targetScorePortraitTexture);
						_targetScorePortraitTexture.MarkAsChanged();
					});
				}
				else
				{
					CharacterDB.MetaData metaData = CharacterDB.GetMetaDataOrDefault(dataThatIsHigher.recipe, CharacterDB.Category.kHead);
		
					if (metaData != null)
					{
						TexturePoolManager.Instance.LoadTexture("cac_ui_parts/" + metaData.cacTexturePath, delegate(Texture2D tex)
						{
							_targetScorePortraitTexture.mainTexture = tex;
							_targetScorePortraitTexture.enabled = true;
							_targetScorePortraitTextureFade.SetTexture(_targetScorePortraitTexture);
							_targetScorePortraitTexture.MarkAsChanged();
						});
					}
				}
			}
		}
		isFBLoading = false;
	}
}
