using UnityEngine;
using System;
using System.Collections.Generic;
using EB;

/// <summary>
/// Mission picker popup. Left and right step through CampaignData missions and wrap at both ends.
/// </summary>
public class CampaignUI : MonoBehaviour 
{
	#region Variables
	public float dragThreshold = 0f;
	
	private const int maxWeaponItems = 6;
	private int selectedMission = 0;
	private List <SinglePlayerPrefab> _missions;
	private bool _enableInput = false;
	
	// current level texture.
	private UITexture levelImage;
	private string currentLevelTexture = string.Empty;
	#endregion
	
		
	#region Unity Events
	private void OnOpenPopup ()
	{
		_enableInput = true;
		_missions = CampaignData.Instance.Missions;
		selectedMission = 0;
		
		// Select the last unlocked mission once the first-boot tutorial has been shown, otherwise the first.
		if (Profile.Instance.IsTutorialDone("firstboot_shown"))
		{
			// The scan stops at the first locked mission, so an unlocked mission after a gap is
			// never preselected.
			for (int i = 0; i < _missions.Count; i++)
			{
				if (UnlocksManager.Instance.IsUnlocked(_missions[i].name))
				{
					selectedMission = i;
				}
				else
				{
					break;
				}
			}
		}
		
		ScreenManager.Instance.AddPersistentScreen("StatusBar");
		ScreenManager.Instance.AddPersistentScreen("BackgroundUI");
		
		GameObject backButton = gameObject.GetObjectExactMatch("BackButton");
		backButton.GetComponent<ButtonScript>().onButtonClick += OnBack;
		
		GameObject playButton = gameObject.GetObjectExactMatch("PlayButton");
		playButton.GetComponent<ButtonScript>().onButtonClick += OnStart;
		
		GameObject buttonLeft = gameObject.GetObjectExactMatch("ButtonLeft");
		buttonLeft.GetComponent<ButtonScript>().onButtonClick += OnLeft;
		
		GameObject buttonRight = gameObject.GetObjectExactMatch("ButtonRight");
		buttonRight.GetComponent<ButtonScript>().onButtonClick += OnRight;
		
		levelImage = gameObject.GetObjectExactMatch("LevelImage").GetComponent<UITexture>();		
		
		if(CampaignData.Instance.IsCampaignPlus())
		{
			GameObject gameInfoObj = gameObject.GetObjectExactMatch("GameInfoPanel");
			GameObject labelObj = gameInfoObj.GetObjectExactMatch("Label");
			labelObj.GetComponent<UILabel>().text = "ID_UI_CAMPAIGN_TITLE_PLUS";
		}
			
		SetupMissionInfo();
		
		// This sets up the transitions in, and sends the event on completion.
		EBUI_TransitionManager.Instance.RunIntroTransitions(gameObject, () => { EB.Sequence.Component.Activate(gameObject, "CampaignUI", typeof(SequenceEvent_OnScreenOpened)); });
		
		// If this is the first time we are opening the campaign and they are online we should
		// disable be able to disable the campaign until the FirstBootTutorial is complete.

		if(Profile.Instance.IsTutorialDone("firstboot_shown") || EB.Sparx.Hub.Instance.State == EB.Sparx.HubState.OFFLINE)
		{
			playButton.collider.enabled = false;
		}
		else
		{

			GameObject micke = gameObject.GetObjectExactMatch("MickETexture");
			micke.SetActive(false);
			GameObject playButtonBackground = playButton.GetObjectExactMatch("Background");
			playButtonBackground.collider.enabled = false;
		}
		
	}
	
	#endregion
		
	#region Level Image
	private void LoadLevelTexture(string newLevelTexture)
	{
		ReleaseCurrentLevelTexture();
		// The path is stored before loading so OnTextureLoaded can drop thumbnails for missions
		// the player has already paged past.
		currentLevelTexture = newLevelTexture;
		
		TexturePoolManager.Instance.LoadTexture(newLevelTexture, this, OnTextureLoaded);
	}
	
	private void ReleaseCurrentLevelTexture()
	{
		if (currentLevelTexture != null) 
		{
			TexturePoolManager.Instance.ReleaseTexture(currentLevelTexture);
			currentLevelTexture = string.Empty;
		}
	}

	private void OnTextureLoaded(Texture2D t)
	{
		// The texture name is compared to the requested path, so a late thumbnail for an earlier
		// mission is ignored.
		if(t.name == currentLevelTexture)
		{
			levelImage.mainTexture = t;
			levelImage.GetComponent<TextureFade>().SetTexture(levelImage);
		}
	}
	#endregion
	
	#region Functions
	private void EnableInput(bool enable)
	{
		_enableInput = enable;
	}
	
	/// <summary>
	/// Initialise the display panel.
	/// </summary>
	private void SetupMissionInfo()
	{
		GameObject gameInfo = gameObject.GetObjectExactMatch("GameInfoPanel");
		EB.UIUtils.SetLabelContents(gameInfo, "MissionName", _missions[selectedMission].missionName);
		
		
		// localize the level name.
		EB.UIUtils.SetLabelContents(gameInfo, "LevelName", GetLocalizedLevelName(_missions[selectedMission].Level).ToUpper());
		UnityEngine.Debug.Log (string.Format ("MISSION NAME {0} LEVEL {1} LOCAL_LEVEL {2}", _missions[selectedMission].missionName, _missions[selectedMission].Level, GetLocalizedLevelName(_missions[selectedMission].Level).ToUpper()));
		
		GameObject infoPanel = gameObject.GetObjectExactMatch("WeaponsInfoPanel");
		EB.UIUtils.SetLabelContents(infoPanel, "Description", _missions[selectedMission].missionDialogDesc);
		EB.UIUtils.SetLabelContents(infoPanel, "Subtitle", _missions[selectedMission].missionSubtitle);
		
		// Chapter numbers are one-based and padded to two digits: index 0 shows "01", index 11
		// shows "12".
		int numberTemp = selectedMission+1;
		string chapterNo = numberTemp.ToString();
		
		if(numberTemp < 10)
		{
			chapterNo = "0" + chapterNo;
		}

		EB.UIUtils.SetLabelContents(gameInfo, "LevelNumber",  chapterNo);
		
		// reset play button if not available previously.
		GameObject playButton = gameObject.GetObjectExactMatch("PlayButton");
		
		GameObject lockedButton = gameObject.GetObjectExactMatch("Lock");
		
		// Hides the old thumbnail until the new one arrives.
		levelImage.GetComponent<TextureFade>().HideTexture();
		
		//Make sure we have a valid path (even if it is to the default image)
		string url = _missions[selectedMission].LevelTexture;
		// Without a LevelTexture, the level name is used, giving "levelthumb_ui/ui_<Level>".
		if(string.IsNullOrEmpty(url))
		
		{
			url = _missions[selectedMission].Level;
		}
		
		LoadLevelTexture("levelthumb_ui/ui_" + url);
		
		playButton.SetActive(true);
	}
	
	private string GetLocalizedLevelName(string level)
	{
		// The whole key is upper-cased, including the level name.
		string key = string.Format ("ID_GAME_ATTRIBUTE_LEVEL_{0}", level).ToUpper ();
		string localisedLevel = string.Empty;
		// Both branches return the out value, so a missing key yields whatever GetString leaves in
		// it.
		if(EB.Localizer.GetString(key, out localisedLevel))
		{
			return localisedLevel;			
		}
		return localisedLevel;
	}
	
	private void OnBack (GameObject caller)
	{
		if (_enableInput)
		{
			// All buttons are gated by _enableInput, which OnOpenPopup sets to true.
			EBUI_TransitionManager.Instance.RunOutroTransitions(gameObject, OnExitToPrevious);
		}
	}
	
	private void OnExitToPrevious()
	{	
		ScreenManager.Instance.ClosePopup();
	}
	
	private void OnExitToStart()
	{
		ScreenManager.Instance.FadeOut(delegate()
		{
			ScreenManager.Instance.ClearPersistentScreens();

			// The mission index is stored inside the fade callback, just before Play and after
			// persistent screens are cleared.
			CampaignData.Instance.CurrentMission = selectedMission;
			
			 _missions[selectedMission].Play();
		});
	}
	
	private void OnStart (GameObject caller)
	{
		if (_enableInput)
		{
			EBUI_TransitionManager.Instance.RunOutroTransitions(gameObject, OnExitToStart);
		}
	}
	
	// A different type of 'outro' is needed here, because we can be locked
	// out at a late stage into a mission, not in the intro (becoming premium)
	// so we need to handle different circumstances here.
	private void OnFirstBootTutorial(){
		
		EB.Debug.LogWarning("OnFirstBootTutorial");
		// If we are unlocked then we can go the 'Play' state automatically.
		if(UnlocksManager.Instance.IsUnlocked(_missions[selectedMission].name))
		{
			// The screen moves on only when the current mission is unlocked; otherwise it stays
			// open.
			EBUI_TransitionManager.Instance.RunOutroTransitions(gameObject, OnExitToStart);
		}
	}

	
	private void OnLeft (GameObject caller)
	{
		if (_enableInput)
		{
			selectedMission--;
			
			
			// Going left from the first mission wraps to the last.
			if (selectedMission < 0) 
			{
				selectedMission = _missions.Count-1;
			}
			SetupMissionInfo();
		}
	}
	
	private void OnRight (GameObject caller)
	{
		if (_enableInput)
		{
			selectedMission++;
			
			// Going right from the last mission wraps to the first.
			if (selectedMission >= _missions.Count) 
			{
				selectedMission = 0;
			}
			SetupMissionInfo();
		}
	}	
	#endregion
}
