/*
 * Drives the story popups and cinematics around championship stages, shared through the static
 * Instance set in Awake. StartStory records the stage and division, reads the stage's high score
 * and loads the division's ChampionshipPrefab. If the stage has no recorded kills or points, it
 * opens the world story popup when one exists, otherwise it hands over to RunCinematic. IntroStory
 * and OutroStory act only in championship mode and only on such a first attempt: they set the
 * internal _is flags for the story in question and open the popup. isStoryPlaying reports whether
 * any of these is showing.
 */
using System.Collections.Generic;
using UnityEngine;
using EB.Sparx;

public class StoryManager : MonoBehaviour
{
	public static StoryManager				Instance { get; private set; }

	public bool								isStoryPlaying;
	public Division.Stage					_CurrentStageData;	//save the current stage data for usage later
	internal bool							_isWorldIntro;
	internal bool							_isStageIntro;
	internal bool							_isWinOutro;
	internal bool							_isLoseOutro;
	private int								_stageKills;
	private int								_stagePoints;
	internal int							_division;
	private string							prefabPath;
	internal ChampionshipPrefab				_currentChampionShipPrefab;

	private void Awake()
	{
		Instance = this;
	}

	public void StartStory(Division.Stage stageData, int division)
	{
		_CurrentStageData = stageData;

		//setting the current data to be used later
		ChampionshipData.Instance.GetHighScore(division, _CurrentStageData, out _stagePoints, out _stageKills);	//check the highscore

		_currentChampionShipPrefab = currentChampionShipPrefab(division, stageData);
		_division = division;
		// Zero kills and zero points in the high score are taken to mean the stage has not been
		// played yet.
		if(_stageKills == 0 && _stagePoints == 0 && _CurrentStageData.worldStory.storycharacters.Count > 0)	//if it is the first time playing the story for division
		{
			isStoryPlaying = true;
			_isWorldIntro = true;
			ScreenManager.Instance.OpenPopup("StoryPopupUI", true, false, false, true); //pop up first page of the dialog
		}
		else
		{
			RunCinematic(_currentChampionShipPrefab);
		}
	}
    
	public void RunCinematic(ChampionshipPrefab prefab)
	{
		// Length is read from _currentChampionShipPrefab, which StartStory sets before calling
		// this method, while the cinematic list is copied from the prefab argument.
		if(_currentChampionShipPrefab.Cinematic.Length > 0 && _stageKills == 0 && _stagePoints == 0)
		{
			isStoryPlaying = true;
			CampaignCinematicItem._items = new List<CampaignCinematic>(prefab.Cinematic);
			ScreenManager.Instance.OpenPopup("CampaignCinematicUI", false, false, false, true); //pop up first page of the dialog
		}
		else
		{
			isStoryPlaying = false;
		}
	}

	public void IntroStory()
	{
		if(GameAttributes.GetChampionshipMode(GameAttributes.GetValue(GameAttributes.AttributeType.Championship)) == GameAttributes.ChampionshipType.kOff)
			return;

		// Needs a stage with a level set and a non-empty intro story.
		if(_CurrentStageData._level != null && _stageKills == 0 && _stagePoints == 0 && _CurrentStageData.introStory.storycharacters.Count > 0)	//if the story is playing, still good to check
		{
			_isStageIntro = true;
			isStoryPlaying = true;
			ScreenManager.Instance.OpenPopup("StoryPopupUI", true, false, false, true); //pop up first page of the dialog
		}
	}

	public void OutroStory()
	{
		if(GameAttributes.GetChampionshipMode(GameAttributes.GetValue(GameAttributes.AttributeType.Championship)) == GameAttributes.ChampionshipType.kOff)
			return;

		bool bShowOutroStory = false;
		if(_CurrentStageData._level != null && _stageKills == 0 && _stagePoints == 0)//if the story is playing, still good to check
		{
			GameAttributes.GameModeType gameMode 		= GameAttributes.GetGameMode(GameAttributes.GetValue(GameAttributes.AttributeType.GameMode));
			// Team deathmatch judges a win by the local player's team rank, other modes by the
			// player's own rank. A first place with no win story falls through to the lose story
			// if one exists.
			if (gameMode != GameAttributes.GameModeType.TeamDeathMatch)
			{
				if (Scoring.Instance.GetRankByPlayer(Hub.Instance.GameManager.Game.LocalPlayer.PlayerId) == 1 && _CurrentStageData.outroStory.win.storycharacters.Count > 0) 
				{
					_isWinOutro = true;
					isStoryPlaying = true;
					bShowOutroStory = true;
				}
				else if (_CurrentStageData.outroStory.lose.storycharacters.Count > 0)
				{
					 bShowOutroStory = true;
					 isStoryPlaying = true;
					_isLoseOutro = true;
				}
			}
			else
			{
				if (Scoring.Instance.GetRankByTeam(Scoring.Instance.GetTeamId(Hub.Instance.GameManager.Game.LocalPlayer.PlayerId)) == 1 && _CurrentStageData.outroStory.win.storycharacters.Count > 0) 
				{
					_isWinOutro = true;
					isStoryPlaying = true;
					bShowOutroStory = true;
				}
				else if (_CurrentStageData.outroStory.lose.storycharacters.Count > 0)
				{
					 isStoryPlaying = true;
					_isLoseOutro = true;
					bShowOutroStory = true;
				}
			}
		}		
		if(bShowOutroStory)
		{
			ScreenManager.Instance.OpenPopup("StoryPopupUI", true, false, false, true); 
		}
	}
	
	private ChampionshipPrefab currentChampionShipPrefab(int div, Division.Stage stage)
	{
		// Divisions 0, 1 and 2 map to the bronze, silver and gold folders. Any other value is
		// logged as an error, leaves prefabPath from the previous call (null on the first call)
		// and still attempts the load.
		switch(div)
		{		
		case 0:
			prefabPath = "prefabs/Div_01_Bronze/";
			break;
		case 1:
			prefabPath = "prefabs/Div_02_Silver/";
			break;
		case 2:
			prefabPath = "prefabs/Div_03_Gold/";
			break;
		default:
			EB.Debug.LogError("invalid division specified: " + div + ", cannot load prefab '" + stage._championshipPrefab + "' for stage " + stage._level);
			break;
		}
		GameObject championshipPrefab = EB.Assets.Load(prefabPath + stage._championshipPrefab) as GameObject;   
        // Returns null when the asset is missing or is not a GameObject; a GameObject without the
        // component also yields null.
        if (null != championshipPrefab)
		{
			return championshipPrefab.GetComponent<ChampionshipPrefab>();
		}
		return null;
	}
}
