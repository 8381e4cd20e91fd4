/*
 * Shows and hides the pause and options panel by fading its UIPanelAlpha together with the pause
 * blocker's. In single player the panel follows LevelData's PauseGame flag each frame, and
 * toggling flips that flag. In multiplayer the pause blocker stays off and back leaves the game.
 * It also flips the sound option, showing a cross when sound is off. Each frame in single player
 * it pushes the pause screen 50 z units back for every overlapping popup on the stack.
 */
using UnityEngine;
using Time = UnityEngine.Time;
using System;
using System.Collections;
using System.Collections.Generic;
using EB;

public class OptionsPanel : MonoBehaviour
{
	public GameHUD hud;
	public UISprite optionsIcon;
	public GameObject pauseBlocker;
	public Transform pauseScreenDepth;
	
	private const float FadeSpeed = 2f;
	
	private string[] overlapScreens = new string[] {
		"TutorialDialogUI",
		"StoryPopupUI",
	};
	private List<string> _overlapScreens;
	private bool _visible = false;
	private bool _isMultiplayer = false;
	private UIPanelAlpha _uiPanelAlpha;
	private UIPanelAlpha _pauseBlockerPanelAlpha;
	private StaticPanelController _staticPanelController;
	private GameObject _audioCross;
	private float _originalPauseScreenDepth;
	
        protected bool soundEnabled
        {
            // A sound option of 0 means off; any other value means on.
            get { return !(Options.sound == 0); }
            set { Options.sound = value ? 1 : 0; }
        }
        
        protected bool pauseEnabled
        {
            get { return LevelData.Instance.PauseGame; }
            set { LevelData.Instance.PauseGame = value; }
        }
        
	private void Awake()
	{
		_overlapScreens = new List<string>(ArrayUtils.ToList<string>(overlapScreens));
		// The design-time depth is the baseline that UpdatePauseBlockerDepth offsets from.
		_originalPauseScreenDepth = pauseScreenDepth.localPosition.z;
		_staticPanelController = Util.FindComponentUpwards<StaticPanelController>(gameObject);
		_uiPanelAlpha = GetComponent<UIPanelAlpha>();
		_uiPanelAlpha.alpha = 0f;
		_uiPanelAlpha.mLevel = 1;
		_pauseBlockerPanelAlpha = Util.FindComponent<UIPanelAlpha>(pauseBlocker);
		_pauseBlockerPanelAlpha.alpha = 0f;
		_pauseBlockerPanelAlpha.mLevel = 1;
		
		_audioCross = Util.GetObjectExactMatch(gameObject, "Cross");
		
		// Mode is read once, so it is fixed for the panel's life.
		GameAttributes.ModeType mode = GameAttributes.GetMode(GameAttributes.GetValue(GameAttributes.AttributeType.Mode));
		_isMultiplayer = mode == GameAttributes.ModeType.MP;
		
		UpdateCross();
		UpdatePause();
	}

	private void Update()
	{
		if(!_isMultiplayer){
			// Polling PauseGame makes pauses from elsewhere fade the panel too. StopAllCoroutines
			// keeps a fade-in and a fade-out from running at once.
			if(_visible != pauseEnabled)
			{
				_visible = pauseEnabled;
				StopAllCoroutines();
				StartCoroutine(_visible ? "FadeIn" : "FadeOut");
				UpdatePause();
			}
			UpdatePauseBlockerDepth();
		}
	}
	
	public void OnLeaveGame()
	{
		hud.OnLeaveGame();
	}
	
	private void UpdateCross()
	{
		if(_audioCross != null)
		{
			NGUITools.SetActive(_audioCross, !soundEnabled);
		}
	}
	
	private void UpdatePause()
	{
		if(_isMultiplayer)
		{
			pauseBlocker.SetActive(false);
			return;
		}
		else
		{
			// While paused the icon shows play; otherwise it shows pause.
			string spriteName = pauseEnabled ? "hud_play_icon" : "hud_pause_icon";
			if(optionsIcon != null && optionsIcon.spriteName!=spriteName)
			{
				optionsIcon.spriteName = spriteName;
				optionsIcon.MakePixelPerfect();
				optionsIcon.transform.localPosition = Vector3.zero;
			}
		}
		
		if (_staticPanelController != null)
		{
			_staticPanelController.ToggleStaticWidgets();
		}
	}
	
	private void onToggleAudio()
	{
		soundEnabled = !soundEnabled;
		UpdateCross();
	}
	
	private void OnToggle()
	{
		// Toggles are ignored while the HUD is hidden.
		if(!GameHUD.Instance.Visible)
			return;
		
		if(!_isMultiplayer)
		{
			pauseEnabled = !pauseEnabled;
			UpdatePause();
		}
		
		// In single player pause was flipped above, so _visible and PauseGame agree again and
		// Update starts no second fade.
		_visible = !_visible;
		StopAllCoroutines();
		StartCoroutine(_visible ? "FadeIn" : "FadeOut");
	}
	
	private void OnApplicationPause(bool pause)
	{
		// When the application is paused in single player, the panel is opened unless it is
		// already showing.
		if(!_isMultiplayer && pause && !_visible)
		{
			OnToggle();
		}
	}
	
	private void OnBack(GameObject go)
	{
		if(_isMultiplayer)
		{
			OnLeaveGame();
		}
		else
		{
			OnToggle();
		}
	}

	private IEnumerator FadeIn()
	{
		if(!_isMultiplayer)
		{
			pauseBlocker.SetActive(true);
		}
		
		// Real time is used, so the fade advances even when Time.timeScale is zero; FadeSpeed 2
		// gives a full fade in 0.5 seconds.
		float lastFrameStart = Time.realtimeSinceStartup;
		while (_uiPanelAlpha.alpha < 1f)
		{
			float now = Time.realtimeSinceStartup;
			float delta = (now - lastFrameStart) * FadeSpeed;
			lastFrameStart = now;
			_uiPanelAlpha.alpha += delta;
			_pauseBlockerPanelAlpha.alpha += delta;
			yield return 1;
		}
				
		// Snaps away the overshoot of the last step.
		_uiPanelAlpha.alpha = 1f;
		_pauseBlockerPanelAlpha.alpha = 1f;
	}
	
	private IEnumerator FadeOut()
	{
		float lastFrameStart = Time.realtimeSinceStartup;
		while (_uiPanelAlpha.alpha > 0f)
		{
			float now = Time.realtimeSinceStartup;
			float delta = (now - lastFrameStart) * FadeSpeed;
			lastFrameStart = now;
			_uiPanelAlpha.alpha -= delta;
			_pauseBlockerPanelAlpha.alpha -= delta;
			yield return 1;
		}
		
		_uiPanelAlpha.alpha = 0f;
		_pauseBlockerPanelAlpha.alpha = 0f;
		if(!_isMultiplayer)
		{
			// The blocker is deactivated only after it has fully faded.
			pauseBlocker.SetActive(false);
		}
	}
	
	private void UpdatePauseBlockerDepth()
	{
		EB.Collections.Stack<ScreenManager.PopupInfo> popupStack = ScreenManager.Instance.GetPopupStack();
		float newDepth = _originalPauseScreenDepth;
		foreach(ScreenManager.PopupInfo popupInfo in popupStack)
		{
			if(_overlapScreens.Contains(popupInfo.name))
			{
				// Every overlapping popup pushes 50 units: a baseline of 0 with two tutorial
				// popups gives -100.
				newDepth -= 50f;
			}
		}
		
		if(!Mathf.Approximately(newDepth, pauseScreenDepth.localPosition.z))
		{
			// Written only on change; x and y are reset to 0.
			pauseScreenDepth.localPosition = new Vector3(0, 0, newDepth);
		}
	}
}
