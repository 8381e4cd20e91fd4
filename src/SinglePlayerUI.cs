/*
 * Drives the single-player campaign map: a globe of territories seen through a WorldCam, three
 * division buttons, a label per stage and generated route meshes between stages. Awake builds the
 * controls and the stage info panel. Start instantiates the world map and runs the camera intro,
 * and each camera arrival calls OnWorldCamFinishPanning, which picks a division for
 * SetStageForDivision to rebuild territories, labels and routes and orbit to a stage. Update and
 * LateUpdate then place labels, draw routes and turn the halo every frame. Shared state is the
 * static Instance, the _motorOrbitInProgress flag that blocks new orbits, and one-shot selection
 * fields on ChampionshipData that are reset once read.
 */
using EB;
using EB.Sparx;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Time = UnityEngine.Time;
using Debug = UnityEngine.Debug;

/// <summary>
/// Awake overwrites the static Instance, so the latest awakened object receives all static calls;
/// FadeControls, WorldCam, LookAway and LookAtWorld need Instance to be set, while the user-input
/// helpers check it for null.
/// </summary>
public class SinglePlayerUI : MonoBehaviour
{
	/// <summary>
	/// Route drawing flags. UpdateRoute reads taper and alpha only when it rebuilds meshes on a
	/// division change, while Update reads DrawCurrentStageRouteOnly every frame.
	/// </summary>
	[System.Serializable]
	public class Settings
	{
		public bool AlphaFadeBothEnds;
		public bool TaperRoute = true;
		public bool ScrollRoute = true;
		public bool DrawCurrentStageRouteOnly = true;
		/// <summary>
		/// AlphaFade is checked before AlphaFadeBothEnds, so when both are set the route fades in
		/// along its length rather than at both ends.
		/// </summary>
		public bool AlphaFade = true;
	}

	/// <summary>
	/// Vertical lift of a focused division button, also the unit for its animation time.
	/// </summary>
	private const float BUTTON_YDIFF = 40f;
	private const float _asteroidPanDuration = 3f;
	public GameObject _worldMapPrefab;
	private GameObject _stageInfoObj;
	private StageInfoPanelUI _stageInfo;
	public Material _skybox;
	public AudioEvent _territorySelect;
	public AudioEvent _worldOrbit;
	public AudioEvent _activateLevelPanel;
	public AudioEvent _panAwayFromAsteroid;
	public AudioEvent _asteroidIntro;
	public SinglePlayerUI.Settings _settings;
	public GameObject _stageinfoPrefab;
	public Material _routeMaterial;
	private AudioEmitter _audioEmitter;
	private GameObject asteroid;
	private Camera _worldCamera;
	private GameObject _worldMap;
	private GameObject _territories;
	private WorldCam _worldCam;
	private int _worldLayer;
	/// <summary>
	/// Indexed by division 0 to 2; the positions are each button's resting local position captured
	/// in SetupControls, and recess and focus animate relative to them.
	/// </summary>
	private GameObject[] _divisionButtons = new GameObject[3];
	private Vector3[] _divisionButtonPositions = new Vector3[3];
	private Transform _divsParent;
	private bool _enableUserInput;
	private UIPanelAlpha _rootPanelAlpha;
	private Transform _worldControlsRoot;
	/// <summary>
	/// Pool path of the weapon texture currently held for the unlock panel; empty means nothing is
	/// held.
	/// </summary>
	private string unlockSoonTexturePath = string.Empty;
	private Transform _haloT;
	private int _currentDivision;
	private UILabel _starLabel;
	/// <summary>
	/// One mesh per consecutive stage pair that has stage items, rebuilt by UpdateRoute and drawn
	/// each frame by Update.
	/// </summary>
	private List<Mesh> _routeMeshes = new List<Mesh>();
	/// <summary>
	/// Keyed by stage _level and rebuilt on every division change, so it only holds items of
	/// _currentDivision.
	/// </summary>
	private Dictionary<string, StageItemControl> _stageItems = new Dictionary<string, StageItemControl>();
	/// <summary>
	/// Last stage reached by touch or the FindMe button; division buttons clear it so the next
	/// orbit falls back to the division's current stage.
	/// </summary>
	private Division.Stage _currentStage;
	private readonly Color[] _stateColours = new Color[5]
		{
			new Color(1f, 1f, 1f),
			Color.white,
			Color.white,
			Color.white,
			Color.white
		};
	
	private delegate void OrbitDelegate();

	public static SinglePlayerUI Instance { get; private set; }

	private void Awake()
	{
		// Set first so static calls made during setup, such as FadeControls below, reach this
		// object.
		Instance = this;

		if (ScreenManager.Instance.GetPopup("ConfirmationDialogUI") != null)
		{
			ScreenManager.Instance.ClosePopup("ConfirmationDialogUI");
		}
		
		this._worldLayer = LayerMask.NameToLayer("World");

		// Camera and controls must exist before FadeControls, since SetAlpha writes both the root
		// panel alpha and the WorldCam fader.
		MakeCameraAndLight();
		SetupControls();
		SetupStageInfoPanel();

		_enableUserInput = true;

		_audioEmitter = gameObject.AddComponent<AudioEmitter>();
		_audioEmitter.m_PlayMode = AudioEmitter.PlayMode.Full;

		// Period 0 with controls off: only the fader is set, ending at ToFaderAlpha(1) = 0, while
		// the controls keep the alpha 0 SetupControls gave them until a later fade.
		FadeControls(true, false, true, 0);

		Messenger.BroadcastToAllListeners("StopMusic");
	}

	private void MakeCameraAndLight()
	{
		Transform camT = this.transform.FindChild("WorldView");
		_worldCamera = camT.camera;
		_worldCamera.orthographicSize = 1f;

		_worldCam = camT.GetComponent<WorldCam>();
		_worldCam.Radius = 2000f;
	}

	private void SetupControls()
	{
		Transform panelT = this.transform.FindChild("ControlsRootPanel");
		_rootPanelAlpha = panelT.GetComponent<UIPanelAlpha>();
		// Controls start hidden; Start and OnWorldCamFinishPanning fade them in.
		_rootPanelAlpha.alpha = 0f;

		_worldControlsRoot = this.transform.FindChild("WorldControlRoot");
		_divsParent = panelT.FindChild("Divisions");

		for (int i = 0; i < 3; i++)
		{
			// DivisionsUnlocked is used as the highest unlocked index: with a value of 1,
			// divisions 0 and 1 are unlocked and division 2 shows its lock and a dimmed
			// background.
			bool unlocked = i <= ChampionshipData.DivisionsUnlocked();

			GameObject divRoot = Util.GetObjectExactMatch(_divsParent.gameObject, "d" + i);
			_divisionButtons[i] = divRoot;
			_divisionButtonPositions[i] = divRoot.transform.localPosition;
			GameObject locker = Util.GetObjectExactMatch(divRoot, "Lock");
			locker.SetActive(!unlocked);
			UISprite bg = Util.GetObjectExactMatch(divRoot, "Background").GetComponent<UISprite>();
			bg.color = unlocked ? Color.white : new Color(0.25f, 0.25f, 0.25f, 1f);
		}

		// OnDiv2 and OnDiv3 repeat the unlock test, so clicking a locked button does nothing.
		_divisionButtons[0].GetComponent<ButtonScript>().onButtonClick += OnDiv1;
		_divisionButtons[1].GetComponent<ButtonScript>().onButtonClick += OnDiv2;
		_divisionButtons[2].GetComponent<ButtonScript>().onButtonClick += OnDiv3;

		Util.GetObjectExactMatch(gameObject, "EnergyButton").GetComponent<ButtonScript>().onButtonClick += OnEnergy;
		Util.GetObjectExactMatch(gameObject, "BackButton").GetComponent<ButtonScript>().onButtonClick += OnBack;
		Util.GetObjectExactMatch(gameObject, "FindMe").GetComponent<ButtonScript>().onButtonClick += OnRotateTo;


		_starLabel = Util.GetObjectExactMatch(Util.GetObjectExactMatch(gameObject, "StarTotal"), "Label").GetComponent<UILabel>();
		_starLabel.text = Localizer.Format("ID_UI_STATUS_BAR_XP", ChampionshipData.TotalStars(), ChampionshipData.MaxStars());

		UpdateUnlocksIn();
	}

	private void UpdateUnlocksIn()
	{
		GameObject unlocksInPanel = Util.GetObjectExactMatch(gameObject, "UnlockPanel");
		int currentStars = ChampionshipData.TotalStars();
		// A null tier means there is no further reward tier above the current star count, and the
		// panel is hidden instead.
		ChampionshipRewardTiers.Tier nextTier = ChampionshipData.RewardTiers.GetNextTierFor(currentStars);
		
		if (nextTier != null)
		{
			UILabel text = Util.GetObjectExactMatch(unlocksInPanel, "Label").GetComponent<UILabel>();
			UITexture unlocksInTexture = Util.GetObjectExactMatch(unlocksInPanel, "Texture").GetComponent<UITexture>();

			// Releases the previous texture before the path is replaced, so repeated refreshes
			// from SetStageForDivision hold at most one pooled texture; for example a tier at 30
			// stars with 22 collected shows 8 remaining.
			ReleaseUnlocksInTexture();

			// load texture using path
			InventoryDB.MetaData weaponMetaData = InventoryDB.GetMetaData(Hash.StringHash(nextTier.WeaponName));
			// Stored so the texture can be released later here or in OnDestroy.
			unlockSoonTexturePath = weaponMetaData.uiTexturePath;
			TexturePoolManager.Instance.LoadTexture(unlockSoonTexturePath, SafeAction.Wrap(this, (Texture2D loadedTexture) =>
			{
				unlocksInTexture.mainTexture = loadedTexture;
			}));
			
			// update number of stars remaining text
			text.text = Localizer.Format("ID_UI_SINGLEPLAYER_UNLOCKS_IN", (nextTier.NumStars - currentStars));
		}
		else
		{
			// The panel is moved 5000 units off screen rather than disabled.
			unlocksInPanel.transform.localPosition += new Vector3(5000f, 5000f, 0f);
			UIPanel panel = Util.FindComponentUpwards<UIPanel>(unlocksInPanel);
			// NGUI does not re-check static widgets for movement, so the flag is cleared for one
			// frame to let the moved panel redraw, then restored.
			bool previouslyStaticWidgets = panel.widgetsAreStatic;
			panel.widgetsAreStatic = false;
			Coroutines.NextFrame(SafeAction.Wrap(this, () => { panel.widgetsAreStatic = previouslyStaticWidgets; }));
		}
	}

	private void SetupStageInfoPanel()
	{
		// The panel is parented under the ScreenManager's Panel object, not under this one, so
		// OnDestroy has to destroy it explicitly.
		_stageInfoObj = Instantiate(Resources.Load("UI/StageInfoPanelUI")) as GameObject;
		_stageInfoObj.transform.parent = Util.GetObject(ScreenManager.Instance.gameObject, "Panel").transform;
		_stageInfoObj.transform.localPosition = new Vector3(0, 0, -20);
		_stageInfoObj.transform.localRotation = Quaternion.identity;
		_stageInfoObj.transform.localScale = Vector3.one;
		_stageInfo = _stageInfoObj.GetComponent<StageInfoPanelUI>();
	}

	private void OnOpenPopup()
	{
		ScreenManager.Instance.AddPersistentScreen("StatusBar");
		ScreenManager.Instance.RmvPersistentScreen("BackgroundUI");
		ScreenManager.Instance.EnableTransitionBlocker(false);
	}

	private IEnumerator Start()
	{
		ScreenManager.Instance.ResetCameraClearFlags();

		// The all-stars popup opens once, guarded by the flag on UnlocksManager; otherwise a
		// positive unlockedDivision opens the division-completed popup. At most one of the two
		// opens per visit.
		if ((ChampionshipData.TotalStars() == ChampionshipData.MaxStars())
			&& !UnlocksManager.Instance._hasCollectedAllStars)
		{
			ScreenManager.Instance.OpenPopup("CampaignAllStarsCollectedUI", false, true);
			UnlocksManager.Instance._hasCollectedAllStars = true;
		}
		else if(UnlocksManager.Instance.unlockedDivision > 0)
		{
			ScreenManager.Instance.OpenPopup("CampaignDivisionCompletedUI", false, true);
		}

		if (_worldMapPrefab != null)
		{
			_worldMap = Instantiate(this._worldMapPrefab) as GameObject;
			_worldMap.transform.parent = this.transform;
			_worldMap.transform.localPosition = Vector3.zero;
			_worldMap.transform.localScale = new Vector3(550f, 550f, 550f);
			
			// The halo is reparented to this object so LateUpdate can place it independently of
			// the map's 550 scale.
			_haloT = _worldMap.transform.Find("halo");
			if (_haloT != null)
			{
				_haloT.transform.parent = this.transform;
				_haloT.localPosition += Vector3.forward * 50;
				_haloT.localScale *= 0.99f;
			}
		}

		// Needs _worldMap, so it runs after instantiation; the TerritoryControl components it adds
		// are read by SetupTerritories and SetupStageUI.
		InitializeTerritories();

		// An arrival triggered from Start leaves the fader out of the fade in
		// OnWorldCamFinishPanning; the static LookAtWorld sets this to true.
		_withFader = false;
		ScreenManager.Instance.FadeOut(null);

		// ShownAsteroid is static and outlives this object, so the asteroid intro plays only on
		// the first visit; later visits go straight to the world with zero pan time.
		if (ShownAsteroid)
		{
			yield return new WaitForEndOfFrame();

			// move onto world now
			this._worldCam.LookAtWorld(OnWorldCamFinishPanning, 0f);

			// some immediate fader action
			FadeControls(true, true, true, 2f);
		}
		else
		{
			_audioEmitter.Play(_asteroidIntro);

			// move onto asteroid initially
			this._worldCam.SlowPan(3);
			// Waits one second longer than the 3 second pan before panning away.
			yield return new WaitForSeconds(4);

			_audioEmitter.Play(_panAwayFromAsteroid);

			// next time the asteroid wont be part of this scene
			ShownAsteroid = true;
			this._worldCam.LookAtWorld(OnWorldCamFinishPanning, 2f);
		}

		yield break;
	}
	
	public static bool ShownAsteroid;

	/// <summary>
	/// Camera arrival callback, reached from Start or the static LookAtWorld.
	/// </summary>
	private void OnWorldCamFinishPanning()
	{
		asteroid = Util.GetObjectExactMatch(this.gameObject, "world_asteroid");
		if (asteroid != null)
		{
			Util.SetActiveRecursive(asteroid, false);
		}

		_enableUserInput = true;

		FadeControls(true, true, _withFader, .5f);

		// Division in priority order: a pending selection from ChampionshipData, consumed by
		// resetting it to -1; the division already viewed if a stage was touched; else the
		// championship's current division.
		if (ChampionshipData.Instance._selectedDivision != -1)
		{
			int divToSet = ChampionshipData.Instance._selectedDivision;
			ChampionshipData.Instance._selectedDivision = -1;

			SetStageForDivision(divToSet);
		}
		else if (_currentStage != null)
		{
			SetStageForDivision(this._currentDivision);
		}
		else
		{
			SetStageForDivision(ChampionshipData.CurrentDivision);
		}
	}

	private void SetStageForDivision(int division)
	{
		Debug.Log("Setup stage for div " + division);

		// Only a different previous division is recessed; focusing the same one again animates
		// over zero distance.
		if (this._currentDivision != division)
		{
			RecessDivisionButton(this._currentDivision);
		}
		FocusDivisionButton(division);
		// Must be set before the rebuild below, since SetupTerritories, SetupStageUI and
		// UpdateRoute all read it.
		this._currentDivision = division;

		// Items of the previous division are destroyed with their GameObjects and the map emptied,
		// since SetupStageUI adds keys with Dictionary.Add, which throws on a duplicate key.
		foreach (StageItemControl itemControl in _stageItems.Values)
		{
			Destroy(itemControl.gameObject);
		}

		_stageItems.Clear();

		SetupTerritories();
		SetupStageUI();
		UpdateRoute();

		_starLabel.text = Localizer.Format("ID_UI_STATUS_BAR_XP", ChampionshipData.TotalStars(), ChampionshipData.MaxStars());
		UpdateUnlocksIn();

		// Stays true until the orbit callback fires; OnRotateTo ignores presses meanwhile.
		_motorOrbitInProgress = true;

		Division.Stage current;

		// Orbit target in priority order: a one-shot SelectedStage, consumed by setting it to
		// null; the last touched stage; else the division's current stage.
		if (ChampionshipData.Instance.SelectedStage != null)
		{
			current = ChampionshipData.Instance.SelectedStage;
			Debug.Log("Selected stage is " + current + " whose level is " + current._level);
			ChampionshipData.Instance.SelectedStage = null;
			_worldCam.OrbitTo(TerritoryPosition(current), () => { _motorOrbitInProgress = false; });
		}
		else if (_currentStage != null)
		{
			current = _currentStage;
			_worldCam.OrbitTo(TerritoryPosition(current), () => { _motorOrbitInProgress = false; });
		}
		else
		{
			current = ChampionshipData.CurrentForDiv(this._currentDivision);
			_worldCam.OrbitTo(CurrentTerritoryPosition(this._currentDivision), () => { _motorOrbitInProgress = false; });
		}

		Flash(current, -1f);
	}

	private void RecessDivisionButton(int idx)
	{
		GameObject button = _divisionButtons[idx];
		Vector3 correctPosition = this._divisionButtonPositions[idx];

		// Duration scales with distance: a button raised the full 40 units takes 0.2 seconds to
		// return, one already at rest takes 0.
		float yDist = Mathf.Abs(button.transform.localPosition.y - correctPosition.y);

		AnimatePosition.Do(button, EZAnimation.ANIM_MODE.To, correctPosition, new EZAnimation.Interpolator(EZAnimation.sinusOut), .2f * (yDist/BUTTON_YDIFF), 0f, null, null);
	}

	private void FocusDivisionButton(int idx)
	{
		GameObject button = _divisionButtons[idx];
		Vector3 targetPosition = this._divisionButtonPositions[idx] + new Vector3(0, BUTTON_YDIFF, 0);

		float yDist = Mathf.Abs(button.transform.localPosition.y - targetPosition.y);

		AnimatePosition.Do(button, EZAnimation.ANIM_MODE.To, targetPosition, new EZAnimation.Interpolator(EZAnimation.sinusOut), .2f * (yDist / BUTTON_YDIFF), 0f, null, null);
	}

	/// <summary>
	/// FindMe button: ignored while an orbit runs; from another division it switches division,
	/// which orbits by itself; otherwise it orbits to the current stage and opens its info panel.
	/// </summary>
	private void OnRotateTo(GameObject go)
	{
		if (_motorOrbitInProgress)
		{
			return;
		}

		if (this._currentDivision != ChampionshipData.CurrentDivIndex)
		{
			SetStageForDivision(ChampionshipData.CurrentDivIndex);
		}
		else
		{
			Division.Stage stageToOrbitTo = ChampionshipData.CurrentForDiv(ChampionshipData.CurrentDivIndex);
			OnRotateToStage(stageToOrbitTo);
		}
	}

	private void OnStageTouched(Division.Stage stage)
	{
		OnRotateToStage(stage);
	}

	/// <summary>
	/// _currentStage changes and the info panel opens only in the completion callback, after the
	/// camera arrives.
	/// </summary>
	private void OnRotateToStage(Division.Stage stage)
	{
		this._motorOrbitInProgress = true;
		_audioEmitter.Play(_territorySelect);
		_audioEmitter.Play(_activateLevelPanel);

		_worldCam.OrbitTo(StageToPos(stage), () =>
			{
				this._currentStage = stage;
				this._stageInfo.SetParameters(this._currentDivision, stage);
				this._stageInfo.Show();
				this._motorOrbitInProgress = false;
			});
	}

	/// <summary>
	/// Gives the territory position in the territories' local space, or Vector3.zero when the
	/// current division has no stage item for that level.
	/// </summary>
	private Vector3 StageToPos(Division.Stage stage)
	{
		StageItemControl stageItem;
		if (_stageItems.TryGetValue(stage._level, out stageItem))
		{
			return stageItem.Territory.Position;
		}

		return Vector3.zero;
	}

	/// <summary>
	/// Runs once per world map: every child of world_territories gets a TerritoryControl.
	/// </summary>
	private void InitializeTerritories()
	{
		_territories = Util.GetObject(this._worldMap, "world_territories");
		foreach (Transform item in _territories.transform)
		{
			item.gameObject.AddComponent<TerritoryControl>();
		}
	}

	/// <summary>
	/// Dims each territory whose stage in _currentDivision is locked and stops any border flash
	/// left from the previous division.
	/// </summary>
	private void SetupTerritories()
	{
		if (this._territories != null)
		{
			foreach (Transform item in _territories.transform)
			{
				int territoryIndex = ChampionshipData.StageIndexFromName(this._currentDivision, item.name);
				bool locked = !ChampionshipData.Instance.IsStageUnlocked(this._currentDivision, territoryIndex);

				TerritoryControl tc = item.GetComponent<TerritoryControl>();
				tc.Dim(locked);
				tc.DeactivateBorderFlash();
			}
		}
	}

	/// <summary>
	/// Suffix match in child order: the first territory whose name ends the stage's _level wins, so
	/// a shorter name that is also a suffix can claim a stage first. Returns null with no map or no
	/// match.
	/// </summary>
	private Transform GetTerritoryMatchingName(string stageName)
	{
		if (this._territories != null)
		{
			foreach (Transform item in _territories.transform)
			{
				if (stageName.EndsWith(item.name))
				{
					return item;
				}
			}
		}

		return null;
	}

    
	private void SetupStageUI()
	{
		Division division = ChampionshipData.Instance.GetDivision(this._currentDivision);

		foreach (Division.Stage stage in division._stages)
		{
			// A stage with no matching territory gets no item and is logged; later lookups by its
			// _level miss.
			Transform stageObj = GetTerritoryMatchingName(stage._level);
			if (stageObj != null)
			{
				// Each label is created under the world controls root and linked to its territory;
				// UpdateTerritoryInfos repositions it every frame.
				GameObject newStageInfoObj = Instantiate(this._stageinfoPrefab) as GameObject;
				newStageInfoObj.transform.parent = this._worldControlsRoot;

				StageItemControl sic = newStageInfoObj.GetComponent<StageItemControl>();
				sic.Stage = stage;
				sic.Division = this._currentDivision;
				// Cleared here; OnFBFriendsProgressFetched fills it in when friends' progress
				// arrives.
				sic.FriendFacebookId = null;
				sic.Refresh();
				sic.Territory = stageObj.GetComponent<TerritoryControl>();
				Util.Parent(this.gameObject, sic.gameObject);

				// Add throws if two stages share the same _level.
				this._stageItems.Add(stage._level, sic);
			}
			else
			{
				EB.Debug.LogError("I did NOT find a mesh for a territory named : " + stage._level);
			}
		}

		// facebook
		if (Hub.Instance.FacebookManager.HasAccessToken)
		{
			// Friends' scores are requested only with a Facebook access token; the reply reaches
			// OnFBFriendsProgressFetched after this method returns.
			Id[] ids = new Id[Hub.Instance.FacebookManager.AppFriends.Length];
			for (int i = 0; i < Hub.Instance.FacebookManager.AppFriends.Length; i++)
			{
				ids[i] = Hub.Instance.FacebookManager.AppFriends[i].UserId;
			}
			Debug.LogWarning("Friends length " + ids.Length);
			Hub.Instance.LeaderboardManager.GetScores(6, (-1).ToString(), ids.Length, 0, ids, ((leaderboardId, error, records) => OnFBFriendsProgressFetched(leaderboardId, error, records)));
		}
	}

	private void OnFBFriendsProgressFetched(int leaderboardId, string error, Dictionary<Id, Hashtable> records)
	{
		// Any error drops the whole reply and leaves friend markers unset.
		if (!String.IsNullOrEmpty(error))
		{
			return;
		}

		// Uses _currentDivision at the time the reply arrives, not when it was requested.
		Division division = ChampionshipData.Instance.GetDivision(this._currentDivision);
		foreach (Id userId in records.Keys)
		{
			// The score packs the division in the high 16 bits and a stage in the low 16, plus
			// one: 65539 is division 1, stage 3 + 1 = 4. A stage equal to the stage count rolls
			// over into the next division.
			int rawScore = Dot.Integer("score", records[userId], 0);
			int score_div = rawScore >> 16;
			int score_stage = (rawScore & 65535) + 1;
			if (score_stage == division._stages.Length)
			{
				score_div++;
			}

			if (score_div != this._currentDivision)
			{
				continue;
			}

			if (ChampionshipData.Instance.IsFinishedChampionship(score_div, score_stage))
			{
				continue;
			}

			// Only stages inside the division mark a friend; the dictionary indexer throws
			// KeyNotFoundException if that stage has no item, so the null check only catches a
			// stored null.
			if (score_stage < division._stages.Length && score_stage >=0)
			{
				StageItemControl stageItem = this._stageItems[division._stages[score_stage]._level];
				if (stageItem != null)
				{
					// Array.Find returns null when no app friend has this user id.
					EB.Sparx.FacebookUser user = System.Array.Find(EB.Sparx.Hub.Instance.FacebookManager.AppFriends, curUser => curUser.UserId.Equals(userId));
					if (user != null && !String.IsNullOrEmpty(user.FacebookId))
					{
						stageItem.FriendFacebookId = user.FacebookId;
						stageItem.Refresh();
						Debug.LogWarning("Progress Name: " + user.FirstName + " " + user.LastName + " is at " + rawScore + " division " + this._currentDivision);
					}
				}
			}
		}
	}

	private Vector3 CurrentTerritoryPosition(int div)
	{
		Division.Stage current = ChampionshipData.CurrentForDiv(div);
		return this.TerritoryPosition(current);
	}

	private Vector3 TerritoryPosition(Division.Stage stage)
	{
		if(stage == null)
			Debug.LogError("STAGE IS NULL?! WHY?");
		if(stage._level == null)
			Debug.LogError("STAGE._LEVEL IS NULL");

		StageItemControl stageItem;
		if (_stageItems.TryGetValue(stage._level, out stageItem))
		{
			return stageItem.Territory.Position;
		}

		return Vector3.zero;
	}

	private void OnBack(GameObject go)
	{
		// Back first closes an open stage info panel; only a second press leaves the map.
		if (_stageInfo.IsVisible())
		{
			_stageInfo.onClose(this.gameObject);
			return;
		}
		
		// After the fade, clears the one-shot selections so the next visit starts from the current
		// division and stage, then broadcasts Restart.
		ScreenManager.Instance.FadeIn(() =>
			{
				ScreenManager.Instance.ClosePopup();

				ChampionshipData.Instance.SelectedStage = null;
				ChampionshipData.Instance._selectedDivision = -1;

				bool show = true;
				Messenger<bool>.BroadcastToAllListeners("Restart", ref show);
			});
	}

	private void OnDestroy()
	{
		// Returns the pooled unlock texture and destroys the info panel, which lives under the
		// ScreenManager rather than this object.
		ReleaseUnlocksInTexture();

		if (_stageInfoObj != null)
		{
			Destroy(_stageInfoObj);
		}
	}

	private void ReleaseUnlocksInTexture()
	{
		// Clearing the path makes a second call a no-op.
		if (!String.IsNullOrEmpty(unlockSoonTexturePath))
		{
			TexturePoolManager.Instance.ReleaseTexture(unlockSoonTexturePath);
			unlockSoonTexturePath = String.Empty;
		}
	}

	private void OnEnergy(GameObject go)
	{
		if (Profile.Instance.Energy == Profile.Instance.EnergyMax)
		{
			ScreenManager.Instance.OpenPopup("EnergyFullUI", true, true);
		}
		else
		{
			ScreenManager.Instance.OpenPopup("GetMoreEnergyUI", true, true);
		}
	}

	/// <summary>
	/// Same teardown as OnBack, then opens the store with SinglePlayerUI as its return screen.
	/// </summary>
	public void OnExitToStore()
	{
		ScreenManager.Instance.FadeIn(() =>
			{
				ScreenManager.Instance.ClosePopup();

				ChampionshipData.Instance.SelectedStage = null;
				ChampionshipData.Instance._selectedDivision = -1;

				bool show = true;
				Messenger<bool>.BroadcastToAllListeners("Restart", ref show);

				GameObject store = ScreenManager.Instance.OpenPopup("StoreUI", false, false, false, true);
				StoreUI storeUI = store.GetComponent<StoreUI>();
				storeUI.SetReturnScreen("SinglePlayerUI");
			});
	}

	private Vector3 ToScreen(Vector3 world)
	{
		return _worldCamera.WorldToScreenPoint(world);
	}

	/// <summary>
	/// True from the start of an orbit until its completion callback.
	/// </summary>
	private bool _motorOrbitInProgress;

	private void Update()
	{
		// Nothing runs before Start instantiates the map or after Cleanup nulls it.
		if (this._worldMap == null)
		{
			return;
		}

		UpdateTerritoryInfos();

		// Graphics.DrawMesh renders for the current frame only, so routes are submitted every
		// Update; nothing is drawn once the championship is finished.
		if (this._routeMeshes != null && !ChampionshipData.Instance.IsFinishedChampionship())
		{
			if (this._settings.DrawCurrentStageRouteOnly)
			{
				Division division = ChampionshipData.Instance.GetDivision(this._currentDivision);

				// Draws only the route leading into the current stage: with index 3, mesh 2 joins
				// stages 2 and 3. Index 0 has no incoming route, and another division than the
				// current one draws nothing. The index matches the stage pair only when every
				// earlier stage got an item.
				int current = division.FindIndexForStage(ChampionshipData.CurrentForDiv(this._currentDivision));
				if (current > 0 && current <= this._routeMeshes.Count && this._currentDivision == ChampionshipData.CurrentDivision)
				{
					Mesh mesh = this._routeMeshes[current - 1];
					Graphics.DrawMesh(mesh, this._territories.transform.localToWorldMatrix, this._routeMaterial, this._worldLayer);
				}
			}
			else
			{
				foreach (Mesh mesh in this._routeMeshes)
				{
					Graphics.DrawMesh(mesh, this._territories.transform.localToWorldMatrix, this._routeMaterial, this._worldLayer);
				}
			}
		}
	}
	
	private void UpdateTerritoryInfos()
	{
		// Territory positions are local to the territories object, so each is taken to world
		// space, projected by the world camera and unprojected by the UI camera to place the label
		// over its territory.
		Matrix4x4 tMatrix = this._territories.transform.localToWorldMatrix;
		foreach (StageItemControl stageItem in this._stageItems.Values)
		{
			Vector3 screenPosition = this.ToScreen(tMatrix.MultiplyPoint3x4(stageItem.Territory.Position));

			// back to world
			stageItem.transform.position = UICamera.currentCamera.ScreenToWorldPoint(screenPosition);

			// The position, doubled, is projected onto the direction opposite the camera's
			// forward, so territories on the side facing the camera give positive values.
			float dot = -Vector3.Dot(_worldCamera.transform.forward, stageItem.Territory.Position *2);
			const float d_max = 0.707f; // front is clearly visible
			const float d_min = 0.259f; // back is clearly invisible
			float alpha = 1.0f;
			// Alpha ramps linearly between d_min and d_max: dot 0.483 gives (0.483 - 0.259) /
			// 0.448 = 0.5; at or above 0.707 it is 1, at or below 0.259 it is 0.
			if (dot < d_max)
			{
				if (dot > d_min)
				{
					alpha = (dot - d_min)/(d_max - d_min);
				}
				else
				{
					alpha = 0;
				}
			}

			stageItem.Alpha = Mathf.Clamp01(alpha);

			const float s_min = 0.966f; // front allotted maximum size
			const float s_max = 1.0f; //   boundary back allotted max size

			// Maps dot from -1..1 to 0..1, clamps it to 0.966..1 and stretches that band to
			// 1.0..1.3: dot 0.966 gives 0.983, half the band, scale 1.15; dot 0.932 or less stays
			// at 1.0.
			float scale = Mathf.Clamp((dot+1)/2, s_min, s_max);
			scale = (scale - s_min) / (s_max - s_min) * 0.3f + 1; // back 1.0f  front 1.3f

			stageItem.transform.localScale = new Vector3(scale, scale, scale);
		}
	}
 
 

	private void UpdateRoute()
	{
		// Meshes created in code are not freed by clearing the list, so each is destroyed first.
		foreach (Mesh mesh in this._routeMeshes)
		{
			Destroy(mesh);
		}
		this._routeMeshes.Clear();

		Division division = ChampionshipData.Instance.GetDivision(this._currentDivision);
		/* Generate N in-between points by this scale */
		float fScale = 1.0f / 16;
		// Each route is a strip of 17 vertex pairs at f = 0, 1/16 ... 1, giving 34 vertices and 32
		// triangles; quad i uses pairs (2i, 2i+1) and (2i+2, 2i+3), and every route mesh shares
		// this index array.
		int nNumMeshSubdivide = 32;

		int[] indices = new int[3 * nNumMeshSubdivide];
		int indicesIndex = -1;
		for (int i = 0; i < 16; ++i)
		{
			indices[++indicesIndex] = i * 2;
			indices[++indicesIndex] = i * 2 + 1;
			indices[++indicesIndex] = i * 2 + 2;
			indices[++indicesIndex] = i * 2 + 1;
			indices[++indicesIndex] = i * 2 + 3;
			indices[++indicesIndex] = i * 2 + 2;
		}

		// One mesh per consecutive stage pair, made only when both stages have items; n stages
		// give at most n - 1 meshes.
		for (int stagesIndex = 0; stagesIndex < division._stages.Length - 1; stagesIndex++)
		{
			float f = 0;

			Division.Stage stage1 = division._stages[stagesIndex];
			Division.Stage stage2 = division._stages[stagesIndex + 1];

			StageItemControl sitemCon1;
			StageItemControl sitemCon2;
			int vMax1 = nNumMeshSubdivide + 2;
			Vector3[] v = new Vector3[vMax1];
			Vector2[] uv = new Vector2[vMax1];
			Color[] colors = new Color[vMax1];
			if (this._stageItems.TryGetValue(stage1._level, out sitemCon1) && this._stageItems.TryGetValue(stage2._level, out sitemCon2))
			{
				Vector3 stageItemPosition1 = sitemCon1.Territory.Position;
				Vector3 stageItemPosition2 = sitemCon2.Territory.Position;
				Vector3 position2in1 = stageItemPosition2 - stageItemPosition1;

				Vector3 position_middle = stageItemPosition1 + position2in1 * 0.5f;
				position2in1.Normalize();
				position_middle.Normalize();

				// Crossing the route direction with the midpoint's outward direction gives a
				// sideways vector on the sphere; scaled by 0.05 and halved below, it sets the
				// strip's half-width.
				Vector3 positionCross = Vector3.Cross(position2in1, position_middle);

				positionCross *= 0.05f;

				Vector2 uv1 = Vector2.zero;
				Vector2 uv2 = Vector2.up;

				float distance1 = Vector3.Distance(stageItemPosition1, stageItemPosition2);

				/* Record current position for compute UV.x */
				Vector3 lastpos = stageItemPosition1;
				float fLength = 0;
				/* compute middle positions */
				for (int vertexIndex = 0; vertexIndex < nNumMeshSubdivide / 2 + 1; vertexIndex++)
				{
					// Arch profile: x runs -1..1 and y = 1 - x² is 0 at both ends and 1 in the
					// middle. Each point is the normalized lerp lifted to radius 0.5 + 0.2 * y *
					// distance, so at f = 0.5 with distance 0.4 the radius is 0.58.
					float x = 2.0f * f - 1.0f;
					float y = -(x * x) + 1.0f;

					Vector3 vPos = Vector3.Lerp(stageItemPosition1, stageItemPosition2, f).normalized
					               * (0.5f + y * 0.2f * distance1);

					int vertexNumber = vertexIndex * 2;
					Vector3 pCross = positionCross * 0.5f;
					// TaperRoute scales the width by f, so the strip starts as a point at the
					// first stage and reaches full width at the second.
					if (this._settings.TaperRoute)
					{
						pCross *= f;
					}
					v[vertexNumber] = vPos - pCross;
					v[vertexNumber + 1] = vPos + pCross;
					/* UV.x */
					fLength += (vPos - lastpos).magnitude * 20.0f;
					uv1.x = fLength;
					uv2.x = fLength;
					lastpos = vPos;
					uv[vertexNumber] = uv1;
					uv[vertexNumber + 1] = uv2;

					// Alpha is 1, or f with AlphaFade so the route fades in toward the next stage,
					// or y with AlphaFadeBothEnds so it is transparent at both ends.
					Color c = Color.white;
					c.a = 1f;
					if (this._settings.AlphaFade)
					{
						c.a = f;
					}
					else if (this._settings.AlphaFadeBothEnds)
					{
						c.a = y;
					}
					colors[vertexNumber] = c;
					colors[vertexNumber + 1] = c;

					f += fScale;
				}

				Mesh newMesh = new Mesh();
				newMesh.vertices = v;
				newMesh.triangles = indices;
				newMesh.uv = uv;
				newMesh.colors = colors;
				newMesh.RecalculateBounds();
				newMesh.RecalculateNormals();
				this._routeMeshes.Add(newMesh);
			}
		}
	}

	/// <summary>
	/// Reports false when no instance exists.
	/// </summary>
	public static bool UserInputEnabled()
	{
		if (Instance != null)
		{
			return Instance._enableUserInput;
		}

		return false;
	}

	public static void UserInputToggle()
	{
		if (Instance != null)
		{
			Instance._enableUserInput = !Instance._enableUserInput;
		}
	}

	public static void EnableUserInput(bool enable)
	{
		if (Instance != null)
		{
			Instance._enableUserInput = enable;
		}
	}

	/// <summary>
	/// Clearing both selections makes SetStageForDivision orbit to the division's current stage.
	/// </summary>
	public void OnDiv1(GameObject go)
	{
		ChampionshipData.Instance.SelectedStage = null;
		this._currentStage = null;
		SetStageForDivision(0);
	}

	public void OnDiv2(GameObject go)
	{
		// Same unlock rule as SetupControls: division 1 needs DivisionsUnlocked() of at least 1.
		if (1 <= ChampionshipData.DivisionsUnlocked())
		{
			ChampionshipData.Instance.SelectedStage = null;
			this._currentStage = null;
			SetStageForDivision(1);
		}
	}

	public void OnDiv3(GameObject go)
	{
		if (2 <= ChampionshipData.DivisionsUnlocked())
		{
			ChampionshipData.Instance.SelectedStage = null;
			this._currentStage = null;
			SetStageForDivision(2);
		}
	}

	private void Flash(Division.Stage s, float duration)
	{
		// The dictionary indexer throws when the division has no item for this stage's _level.
		Flash(this._stageItems[s._level], duration);
	}

	private void Flash(StageItemControl s, float duration)
	{
		if (s != null)
		{
			s.Territory.ActivateBorderFlash(duration, 1f, new Color(1f, .5f, 0f, 1f));
		}
	}

	/// <summary>
	/// Needs Instance; controls selects the root panel and GlobalAlpha, fader selects the WorldCam
	/// fader.
	/// </summary>
	public static void FadeControls(bool fadeIn, bool controls, bool fader, float period)
	{
		Instance._FadeControls(fadeIn, controls, fader, period);
	}

	private void _FadeControls(bool fadeIn, bool controls, bool fader, float period)
	{
		// Stopping by name works because the coroutine is started by name; the new fade starts
		// from whatever alpha the old one reached.
		StopCoroutine("DoFadeControls");

		// The string form of StartCoroutine takes a single argument, so both values travel in one
		// array.
		object[] param = { fadeIn, period };
		// SetAlpha reads these flags on every step, so they apply to the fade now running.
		this._fadeControls = controls;
		this._fadeFader = fader;
		StartCoroutine("DoFadeControls", param);
	}

	private bool _withFader;
	private bool _fadeControls;
	private bool _fadeFader;

	private IEnumerator DoFadeControls(object[] param)
	{
		bool fadeIn = (bool) param[0];
		float fadePeriod = (float) param[1];

		float dir = 1f;
		float birth = 1f;
		if (!fadeIn)
		{
			dir = -1f;
			birth = 0f;
		}

		// Sets the target at once; with a zero period, dt is infinite under float division, so the
		// loop below exits after its first step.
		if (fadePeriod <= 0)
		{
			SetAlpha(birth);
		}

		float dt = 1f /fadePeriod;
		float a0 = this._rootPanelAlpha.alpha;
		float a1 = birth;
		// t advances by deltaTime / period each frame, so a 2 second fade at 60 frames per second
		// takes about 120 steps; alpha moves linearly from a0 toward the target, and the final
		// SetAlpha snaps exactly to it.
		for (float t = 0f; t <= 1f; t += dt*Time.deltaTime)
		{
			yield return new WaitForEndOfFrame();
			// ramp up
			SetAlpha(a0 + (t*(a1-a0)));
		}

		SetAlpha(a1);
	}

	private void SetAlpha(float f)
	{
		if (this._fadeControls)
		{
			this._rootPanelAlpha.alpha = f;
			GlobalAlpha = f;
		}
		if (this._fadeFader)
		{
			this._worldCam.FaderAlpha = ToFaderAlpha(f);
		}
	}

	public static float GlobalAlpha { get; private set; }

	/// <summary>
	/// Control alpha 1 gives fader alpha 0 and control alpha 0 gives 0.5, so the fader never goes
	/// above 0.5.
	/// </summary>
	public float ToFaderAlpha(float alpha)
	{
		return (1.0f - ((0.5f * alpha ) + 0.5f));
	}

	public static Camera WorldCam
	{
		get
		{
			return Instance._worldCamera;
		}
	}

	public static void LookAway()
	{
		Instance._worldCam.LookAway(null, 2f);
	}

	/// <summary>
	/// Marks the coming arrival to fade the fader too, then pans back over 2 seconds into
	/// OnWorldCamFinishPanning.
	/// </summary>
	public static void LookAtWorld()
	{
		Instance._withFader = true;
		Instance._worldCam.LookAtWorld(Instance.OnWorldCamFinishPanning, 2f);
	}

	private void LateUpdate()
	{
		if (this._haloT == null)
		{
			return;
		}

		// keep the halo facing the camera
		Vector3 cameraForward = this._worldCamera.transform.forward;
		// Places the halo 50 units from this object's origin along the camera's view direction and
		// turns it toward the origin, so its placement follows the camera's orientation.
		this._haloT.localPosition = cameraForward * 50;
		this._haloT.LookAt(this.transform);
	}

	/// <summary>
	/// Nulling _worldMap stops Update; Destroy here removes the StageItemControl components, not
	/// their GameObjects, and after a fixed-update wait the texture pool is cleared before unused
	/// assets are unloaded.
	/// </summary>
	public IEnumerator Cleanup()
	{
		this._territories = null;

		foreach (StageItemControl itemControl in _stageItems.Values)
		{
			Destroy(itemControl);
		}

		_stageItems.Clear();

		Destroy(_worldMap);
		_worldMap = null;

		yield return new WaitForFixedUpdate();
		TexturePoolManager.Instance.ClearPool(false); // remove any unused weapon model textures
		yield return Assets.UnloadUnusedAssets();
	}
}
