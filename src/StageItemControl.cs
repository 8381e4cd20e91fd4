/*
 * Controls a single stage button on a championship division map. Refresh reads the unlock and star
 * state for the Division and Stage set from outside. It activates exactly one of Locked, Completed
 * or Current, numbers the stage, places the friend portrait and starts the texture loads. It then
 * caches the widgets now in use, so the Alpha setter can fade them when no enabled UIPanelAlpha is
 * present. The current-stage icon is taken from the texture pool and given back when it is
 * replaced or when the object is destroyed. A click is passed to the parent only when the item is
 * visible and unlocked.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class StageItemControl : MonoBehaviour
{
	public GameObject Completed;
	public GameObject Locked;
	public GameObject Current;
	public GameObject StarPanel;
	public GameObject FriendPortrait;
	public TerritoryControl Territory { get; set; }
	
	int _division = 0;
	public int Division
	{
		get { return _division; }
		set { _division = value; }
	}

	Division.Stage _stage;
	public Division.Stage Stage
	{
		get{ return _stage; }
		set{ _stage = value; }
	}

	[HideInInspector]
	public string FriendFacebookId;

	UIPanelAlpha _uiRootPanelAlpha;
	/// <summary>
	/// Starts at 255 and is replaced whenever Alpha is set. Until then it stays above the 0.1
	/// threshold in OnClick, so the item can be clicked before any fade is applied.
	/// </summary>
	float _alpha = 255f;

	UITexture _currentStageTextureHolder;
	UITexture _friendTextureHolder;
	TextureFade _currentStageFader;
	TextureFade _friendFader;

	private string _stageTexPath;
	Vector3 _friendPortraitOriginalPosition;

	List<UIWidget> _activeWidgets;
	GameObject _activeContents;


	public bool IsLocked
	{
		// Asks ChampionshipData on every read instead of caching, so the value follows any unlock
		// made since the last Refresh.
		get { return !ChampionshipData.Instance.IsStageUnlocked(_division, _stage); }
	}

	public float Alpha
	{
		set
		{
			_alpha = value;

			// A panel-wide alpha is used when an enabled UIPanelAlpha exists. Otherwise each
			// cached widget's colour alpha is set directly. That second path does nothing until
			// Refresh has filled _activeWidgets.
			if (_uiRootPanelAlpha && _uiRootPanelAlpha.enabled)
			{
				_uiRootPanelAlpha.alpha = _alpha * SinglePlayerUI.GlobalAlpha;
			}
			else if (_activeWidgets != null && _activeWidgets.Count > 0)
			{
				// For example, an _alpha of 0.5 and a GlobalAlpha of 0.8 set each widget's alpha
				// to 0.4.
				float alpha = _alpha * SinglePlayerUI.GlobalAlpha;

				for (int i = 0; i < _activeWidgets.Count; ++i)
				{
					UIWidget widget = _activeWidgets[i];
					Color c = widget.color;
					c.a = alpha;
					widget.color = c;
				}
			}
		}
	}

	void Awake()
	{
		// The component is optional. When it is missing, the Alpha setter uses the per-widget
		// path.
		_uiRootPanelAlpha = GetComponent<UIPanelAlpha>();

		_currentStageTextureHolder = Current.GetComponentInChildren<UITexture>();
		_currentStageFader = _currentStageTextureHolder.gameObject.AddComponent<TextureFade>();

		_friendTextureHolder = FriendPortrait.GetComponentInChildren<UITexture>();
		_friendFader = _friendTextureHolder.gameObject.AddComponent<TextureFade>();

		// Refresh always positions the portrait from this saved value, so repeated refreshes never
		// add the offset twice.
		_friendPortraitOriginalPosition = FriendPortrait.transform.localPosition;
	}

	void OnDestroy()
	{
		// Gives back the pool reference taken in Refresh for the current-stage icon.
		TexturePoolManager.Instance.ReleaseTexture(_stageTexPath);
	}

	void OnClick()
	{
		// Faded-out items ignore taps. DontRequireReceiver avoids an error when the parent has no
		// OnStageTouched handler.
		if (_alpha > 0.1f && ChampionshipData.Instance.IsStageUnlocked(_division, _stage))
		{
			transform.parent.SendMessage("OnStageTouched", _stage, SendMessageOptions.DontRequireReceiver);
		}
	}

	public void Refresh()
	{


		if (IsLocked)
		{
			Locked.SetActive(true);
			Completed.SetActive(false);
			Current.SetActive(false);
			_activeContents = Locked;
			FriendPortrait.transform.localPosition = _friendPortraitOriginalPosition;
		}
		else
		{
			// A negative star state sends the item to the Current display. A zero or positive
			// state counts as completed, and its value sets how many stars are filled.
			int sstate = ChampionshipData.StarState(Division, _stage); 
			if (sstate >= 0)
			{
				Completed.SetActive(true);
				Locked.SetActive(false);
				Current.SetActive(false);
				_activeContents = Completed;

				// Sorting by name gives the stars a fixed order, so stars[i] matches the index
				// check below.
				GameObject[] stars = EB.Util.GetObjects(StarPanel, "Sprite");
				System.Array.Sort<GameObject>(
					stars,
					delegate(GameObject g0, GameObject g1)
						{
							return g0.name.CompareTo(g1.name);
						}
				);

				for (int i = 0; i < stars.Length; ++i)
				{
					// Star i is full when sstate >= i. For example, sstate 1 fills the first two
					// stars and leaves the rest empty.
					stars[i].GetComponent<UISprite>().spriteName = (sstate >= i) ? "upgrade_star_full" : "upgrade_star_empty"; 
				}

				FriendPortrait.transform.localPosition = _friendPortraitOriginalPosition;
			}
			else
			{
				Current.SetActive(true);
				Completed.SetActive(false);
				Locked.SetActive(false);
				_activeContents = Current;

				// The previous icon is hidden and released before a new load, so the pool does not
				// keep references across repeated refreshes.
				if (!string.IsNullOrEmpty(_stageTexPath))
				{
					_currentStageFader.HideTexture();
					TexturePoolManager.Instance.ReleaseTexture(_stageTexPath);
					_currentStageTextureHolder.enabled = false;
				}
				
				// The path is built from the lowercased level name of the stage.
				_stageTexPath = "championship_stageicons/camp_"+_stage._level.ToLower()+".png";
				TexturePoolManager.Instance.LoadTexture(_stageTexPath, (Texture2D loadedTex) =>
                {
					if(loadedTex != null && _currentStageTextureHolder != null)
                    {
						_currentStageTextureHolder.enabled = true;
                        _currentStageTextureHolder.mainTexture = loadedTex;
						_currentStageFader.SetTexture(_currentStageTextureHolder);
                        _currentStageTextureHolder.shader = Shader.Find("Unlit/Transparent Colored");
                    }
                    else
                    {
                        // Clearing the path on failure means OnDestroy and the next Refresh do not
                        // release a texture that was never obtained.
                        EB.Debug.LogError("failed to load championship level icon " + _stageTexPath);
                        _stageTexPath = null;
                    }
                });

				// In the Current state the friend portrait is shifted 55 units right of its saved
				// position. The other states put it back at the saved position.
				FriendPortrait.transform.localPosition = _friendPortraitOriginalPosition + new Vector3(55f, 0, 0);
			}
		}

		Division division = ChampionshipData.Instance.GetDivision(_division);
		int index = division.FindIndexForStage(_stage);
		GameObject numText = EB.Util.GetObjectExactMatch(_activeContents, "Label");
		numText.GetComponent<UILabel>().text = (index + 1).ToString();

		// setup friend
		FriendPortrait.SetActive(false);
		_friendFader.HideTexture();

		if (FriendFacebookId != null)
		{
			// set friend portrait
			string imgUrl = EB.Sparx.FacebookUser.GetImageUrlForUser(FriendFacebookId, EB.Sparx.FacebookUser.ImageType.SQUARE);

			FacebookPortraitManager.Load(imgUrl, (Texture2D loadedTex) =>
			                             {
				if (loadedTex != null)
				{
                    // FriendPortrait can be destroyed before the download returns. The null check
                    // stops the callback from using it.
                    if (FriendPortrait != null)
                    {
						FriendPortrait.SetActive(true);
                        _friendTextureHolder.mainTexture = loadedTex;					
						_friendFader.SetTexture(_friendTextureHolder);
					
						_friendTextureHolder.shader = Shader.Find("Unlit/Transparent Colored");
					}
				}
			});
		}
		
		// The list is rebuilt on every Refresh from the contents now active plus the friend
		// portrait. Friend widgets are included even while hidden, so they already carry the
		// current alpha when the portrait appears.
		UIWidget[] activeWidgets = EB.Util.FindAllComponents<UIWidget>(_activeContents);
		UIWidget[] friendWidgets = EB.Util.FindAllComponents<UIWidget>(FriendPortrait);

		_activeWidgets = new List<UIWidget>(activeWidgets.Length + friendWidgets.Length);

		foreach (UIWidget widget in activeWidgets)
		{
			_activeWidgets.Add(widget);
		}

		foreach (UIWidget widget in friendWidgets)
		{
			_activeWidgets.Add(widget);
		}
	}
}
