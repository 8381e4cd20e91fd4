/*
 * Shows the player's high score for the selected championship stage in a popup, in one of two
 * layouts chosen by whether a Facebook token and app friends exist. In the Facebook layout,
 * Refresh asks the leaderboards for the player's rank among friends and shows the new rank and its
 * change. It then asks for friends scoring below the player, and OnLeaderboardRead turns the ones
 * also in the cached leaderboard into up to three portraits while the background grows back to
 * full height. _highScore and _scoreMode are not set here and decide the score label's text.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using EB;
using EB.Sparx;

public class CampaignHighScoreUI : PopupScript
{
	/// <summary>
	/// Height taken off the background's full y scale while the friend row is hidden; e.g. a full y
	/// scale of 500 shrinks to 328 until friends are found.
	/// </summary>
	private const float _popupBackgroundDiff = 172f;
	/// <summary>
	/// Caps the portraits in the bottom row, even when more surpassed friends are passed in.
	/// </summary>
	private const int MAX_FRIENDS_SHOWN = 3;
	
	private UILabel _popupTitleLabel;
	private UILabel _stageLabel;
	
	private GameObject _popupBackground;
	private GameObject _topNoFB;
	private GameObject _topFB;
	private UITexture _playerPortrait;
	private GameObject _newRank;
	private UILabel _newRankLabel;
	private UISprite _newRankDeltaIcon;
	private UILabel _newRankDeltaLabel;
	private GameObject _loading;
	private GameObject _bottom;
	private GameObject _bottomFB;
	private GameObject _friendPortraitReference;
	/// <summary>
	/// Gap between neighbouring friend portraits, in the same local units as the portrait border's
	/// x scale.
	/// </summary>
	public float FBPortraitSpace = 10f;
	private UILabel _activeScoreLabel;
	
	
	private Vector3 _popupBackgroundFullSize;
	internal int _highScore;
	internal Scoring.ScoringMode _scoreMode;

	void Awake()
	{
		OnAwake();
		
		_popupTitleLabel = gameObject.GetObjectExactMatch("LabelPopupTitle").GetComponent<UILabel>();
		_stageLabel = gameObject.GetObjectExactMatch("StageLabel").GetComponent<UILabel>();

		_popupBackground = gameObject.GetObjectExactMatch("Background");
		
		GameObject oTop = gameObject.GetObjectExactMatch("Top");
		_topNoFB = oTop.GetObjectExactMatch("NoFB");
		 _topFB = oTop.GetObjectExactMatch("FB");
		_loading = _topFB.GetObjectExactMatch("Loading");
		_loading.SetActive(false);
		GameObject oPlayer = _topFB.GetObjectExactMatch("PortraitContainer");
		_playerPortrait = oPlayer.FindComponent<UITexture>();
		_newRank = _topFB.GetObjectExactMatch("NewRank");
		_newRankLabel = _newRank.GetObjectExactMatch("NewRankNumberLabel").GetComponent<UILabel>();
		_newRankDeltaIcon = _newRank.GetObjectExactMatch("RankDeltaIcon").GetComponent<UISprite>();
		_newRankDeltaLabel = _newRank.GetObjectExactMatch("RankDeltaLabel").GetComponent<UILabel>();
		
		_bottom = gameObject.GetObjectExactMatch("Bottom");
		_bottomFB = _bottom.GetObjectExactMatch("FB");
		_friendPortraitReference = _bottomFB.GetObjectExactMatch("PortraitReference");
		_friendPortraitReference.SetActive(false);
	}
	
	// Use this for initialization
	void Start () 
	{
		OnStart();
		
		// Captured once, before Refresh shrinks the background, so each later refresh subtracts
		// from the true full size and not from an already shrunk one.
		_popupBackgroundFullSize = _popupBackground.transform.localScale;
		
		Refresh();
	}
	
	public void Refresh()
	{
		bool fbActive = EB.Sparx.Hub.Instance.FacebookManager.HasAccessToken && EB.Sparx.Hub.Instance.FacebookManager.AppFriends.Length > 0;
		_topFB.SetActive(fbActive);
		_topNoFB.SetActive(!fbActive);
		_bottomFB.SetActive(fbActive);
		
		// Starts collapsed; only OnLeaderboardRead animates it back to full size, and only when
		// there are surpassed friends.
		_popupBackground.transform.localScale = _popupBackgroundFullSize - new Vector3(0f, _popupBackgroundDiff, 0f);
		
		_bottom.SetActive(false);
		_newRank.SetActive(false);
		

        int div = ChampionshipData.Instance.GetSelectedDivision();
        Division d = ChampionshipData.Instance.GetDivision(div);
        Division.Stage stage = ChampionshipData.Instance.GetSelectedStage();
        int stageIndex = d.FindIndexForStage(stage);
        // A stage not found in the selected division stops the refresh here, leaving the stage,
        // title and score labels untouched.
        if (stageIndex == -1)
        {
            EB.Debug.LogError("invalid stage for division!");
            return;
        }

        _stageLabel.text = EB.Localizer.GetString("ID_GAME_ATTRIBUTE_LEVEL_" + stage._level.ToUpper());
		if(fbActive)
		{
			_popupTitleLabel.text = "ID_UI_HIGHSCORE_TITLE_FB";
			_activeScoreLabel = _topFB.GetObjectExactMatch("NumScore").GetComponent<UILabel>();
			
			_loading.SetActive(true);
            // The callback runs later. _loading stays on until this callback or OnLeaderboardRead
            // reports an error, or until OnLeaderboardRead finishes.
            ChampionshipLeaderboards.Instance.GetUserPositionAmongFriends(div, stageIndex,
                    delegate(int userPos, int size, string error)
                    {
                        if (!string.IsNullOrEmpty(error))
                        {
                            EB.Debug.LogError("error reading user position: " + error);
                            _loading.SetActive(false);
                            return;
                        }

                        int prevRank = ChampionshipLeaderboards.Instance.CachedRank;
                        int newRank = userPos;

			            EB.Debug.Log("First Time: " + RewardsManager.Instance.ChampionshipFirstTimeAttempt + ", previous rank: " + prevRank + ", new rank: " + newRank);

                        // On a first attempt only the rank is shown; the delta icon and label are
                        // hidden.
                        if (RewardsManager.Instance.ChampionshipFirstTimeAttempt)
                        {
                            _newRank.SetActive(true);

                            // Positions are zero-based, so a userPos of 0 is shown as "#1".
                            _newRankLabel.text = "#" + (newRank + 1).ToString();
                            
                            _newRankDeltaIcon.enabled = false;
                            _newRankDeltaLabel.enabled = false;
                        }
                        else if (newRank != prevRank)
                        {
                            _newRankLabel.text = "#" + (newRank + 1).ToString();

                            // A cached rank of -1 hides the delta icon and label, leaving just the
                            // new rank.
                            _newRankDeltaIcon.enabled = (prevRank != -1);
                            _newRankDeltaLabel.enabled = (prevRank != -1);

                            if (prevRank != -1)
                            {
                                // A lower index is a better place: moving from 7 to 4 shows a
                                // green upright icon and "3", while moving from 4 to 7 shows a red
                                // icon flipped 180 degrees about x and "3".
                                if (newRank < prevRank)
                                {
                                    _newRankDeltaIcon.color = Color.green;
                                    _newRankDeltaIcon.transform.rotation = Quaternion.Euler(Vector3.zero);
                                }
                                else if (newRank > prevRank)
                                {
                                    _newRankDeltaIcon.color = Color.red;
                                    _newRankDeltaIcon.transform.rotation = Quaternion.Euler(new Vector3(180f, 0f, 0f));
                                }
                                _newRankDeltaLabel.text = Mathf.Abs(newRank - prevRank).ToString();
                            }

                            _newRank.SetActive(true);

                            // Each widget starts transparent and fades to full alpha over 0.2 s,
                            // keeping its colour.
                            UIWidget[] widgets = _newRank.GetComponentsInChildren<UIWidget>();
                            foreach (UIWidget w in widgets)
                            {
                                w.alpha = 0f;
                                TweenColor.Begin(w.gameObject, 0.2f, new Color(w.color.r, w.color.g, w.color.b, 1f));
                            }
                        }
                        else
                        {
                            _newRank.SetActive(false);
                        }

                        // This request is made inside the rank callback, so the friend row is
                        // built only after a successful rank read.
                        ChampionshipLeaderboards.Instance.GetFriendScoresBelowPlayer(div, stageIndex,
                            10, OnLeaderboardRead);
                    }
            );
			
			// The player's own portrait loads alongside the leaderboard requests; a null texture
			// keeps the current portrait.
			string playerImageUrl = EB.Sparx.FacebookUser.GetImageUrlForUser(
				EB.Sparx.Hub.Instance.FacebookManager.LocalUser.FacebookId, 
				100, 
				100);

			FacebookPortraitManager.Load(playerImageUrl, delegate(Texture2D loadedTex)
			{
				if (loadedTex != null)
				{
					_playerPortrait.mainTexture = loadedTex;
				}
			});

		}
		else
		{
			_popupTitleLabel.text = "ID_UI_HIGHSCORE_TITLE";
			_activeScoreLabel = _topNoFB.GetObjectExactMatch("NumScore").GetComponent<UILabel>();
		}
		
		// Kill mode formats the score as kills; every other mode formats it as points.
		if (_scoreMode == Scoring.ScoringMode.Kill)
		{
			_activeScoreLabel.text = EB.Localizer.Format("ID_UI_STAGEINFO_FORMAT_KILLS", _highScore);			
		}
		else
		{
			_activeScoreLabel.text = EB.Localizer.Format("ID_UI_STAGEINFO_FORMAT_POINTS", _highScore);			
		}
		
	}
	
	private void OnLeaderboardRead(ChampionshipLeaderboards.PlayerData[] belowPlayers, string error)
	{
		if (!string.IsNullOrEmpty(error))
		{
            EB.Debug.LogError("error reading leaderboards - " + error);
			_loading.SetActive(false);
			return;
		}
		
		List<ChampionshipLeaderboards.PlayerData> surpassedUsers = new List<ChampionshipLeaderboards.PlayerData>();
		
		// Keeps the cached leaderboard entries whose fbId matches one in belowPlayers, skipping
		// the local user; entries with a null fbId never match, and the order follows
		// CachedLeaderboardResults.
		if (belowPlayers != null && belowPlayers.Length > 0)
		{
			foreach (ChampionshipLeaderboards.PlayerData surpassedPlayerData in ChampionshipLeaderboards.Instance.CachedLeaderboardResults)
			{
				ChampionshipLeaderboards.PlayerData p = surpassedPlayerData;
				ChampionshipLeaderboards.PlayerData bp = Array.Find(belowPlayers, delegate(ChampionshipLeaderboards.PlayerData playerData)
				{
					return (playerData != null && playerData.fbId != null && p != null && p.fbId != null)
						? playerData.fbId.Equals(p.fbId)
						: false;
				});
				
				if (bp != null && bp.fbId != EB.Sparx.Hub.Instance.FacebookManager.LocalUser.FacebookId)
				{
					surpassedUsers.Add(bp);
				}
			}
		}

		if(surpassedUsers.Count > 0)
		{
			_bottom.SetActive(true);
			SetupFBFriendPortraits(surpassedUsers.ToArray());
			
			// Bottom widgets are hidden first and fade in only after the background has scaled
			// back to full size over 0.2 s, so the row never shows over a still-short background.
			UIWidget[] widgets = _bottom.GetComponentsInChildren<UIWidget>();
			foreach (UIWidget w in widgets)
			{
				w.alpha = 0f;
			}
			
			// popup resize

			AnimateScale.Do(_popupBackground, EZAnimation.ANIM_MODE.To, _popupBackgroundFullSize, EZAnimation.linear, 0.2f, 0f, null, delegate(EZAnimation anim)
			{

				foreach (UIWidget w in widgets)
				{
					TweenColor.Begin(w.gameObject, 0.2f, new Color(w.color.r, w.color.g, w.color.b, 1f));
				}
			});
		}
		else
		{
			// With no surpassed friends, stale portraits are cleared but the background stays
			// shrunk.
			ClearFBFriendPortraits();
		}
		
		_loading.SetActive(false);
	}
	
	private void SetupFBFriendPortraits(ChampionshipLeaderboards.PlayerData[] surpassedUsers)
	{
		// Portraits from an earlier read are destroyed first so that repeated refreshes do not
		// stack copies.
		ClearFBFriendPortraits();
		int num = Mathf.Min(MAX_FRIENDS_SHOWN, surpassedUsers.Length);
		if (num < 1)
		{
			return;
		}
		
		GameObject[] portraits = new GameObject[num];
		for (int i = 0; i < num; i++)
		{
			portraits[i] = LoadPortrait(i, surpassedUsers[i].fbId);
		}
		
		float scale = portraits[0].GetObjectExactMatch("Border").transform.localScale.x;
		// Portraits are centred on x = 0: with a border scale of 100, spacing of 10 and 3
		// portraits, totalWidth is 320 and currX starts at -110, so the centres fall at -110, 0
		// and 110.
		float totalWidth = scale * num + FBPortraitSpace * (num - 1);
		float dist = scale + FBPortraitSpace;
		
		// minus half scoot to left, half scoot to right
		float currX = ( scale - totalWidth ) / 2;
		for (int i = 0; i < num; i++)
		{
			Vector3 pos = portraits[i].transform.localPosition;
			pos.x = currX;
			portraits[i].transform.localPosition = pos;
			currX += dist;
		}
	}
	
	private void ClearFBFriendPortraits()
	{
		// Relies on the "FBFriendPortrait" name that LoadPortrait gives each clone.
		GameObject[] portraits = _bottomFB.GetObjects("FBFriendPortrait");
		foreach (GameObject portrait in portraits)
		{
			GameObject.Destroy(portrait);
		}
	}
	
	private GameObject LoadPortrait(int index, string fbId)
	{
		// Clones the hidden template under the same parent with its position and scale;
		// SetupFBFriendPortraits then sets x.
		GameObject portrait = (GameObject)GameObject.Instantiate(_friendPortraitReference);
		portrait.transform.parent = _friendPortraitReference.transform.parent;
		portrait.transform.localPosition = _friendPortraitReference.transform.localPosition;
		portrait.transform.localScale = _friendPortraitReference.transform.localScale;
		portrait.name = "FBFriendPortrait" + index;
		portrait.SetActive(true);
		
		string url = EB.Sparx.FacebookUser.GetImageUrlForUser(
				fbId, 
				75,
				75);
		
		// An empty URL leaves the portrait with the template's texture.
		if (!string.IsNullOrEmpty(url))
		{
			UITexture texture = portrait.FindComponent<UITexture>();
			TextureFade fader = portrait.FindComponent<TextureFade>();
			
			FacebookPortraitManager.Load(url, delegate(Texture2D tex)
			{
				if (tex != null)
				{
					texture.mainTexture = tex;
					fader.SetTexture(texture);
				}
			});
		}
		
		return portrait;
	}
}
