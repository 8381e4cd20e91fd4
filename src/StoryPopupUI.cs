/*
 * Runs a story dialog popup. On opening it gathers the localization keys for the current stage and
 * story kind and loads that story's characters. It then shows one line at a time with a typewriter
 * effect. Each key decides whether the left speaker (slot 0) or the right speaker (slot 1) talks.
 * The speaking portrait fades to white and the other to grey through the CharInfo fades that
 * Update ticks. A portrait whose recipe changes plays its outro, is respawned and plays its intro
 * before its animation runs. Next or Escape advances through NextItem, which closes the popup
 * after the last line.
 */
using UnityEngine;
using Debug = UnityEngine.Debug;
using System.Collections;
using System.Collections.Generic;
using EB;
using Sparx = EB.Sparx;

public class StoryPopupUI : MonoBehaviour
{	
	/// <summary>
	/// Index of the line being shown. SetStory also uses it as the index into each character's
	/// animationForBots, and NextItem increments it.
	/// </summary>
	private int _currentStoryPopup;
	public UILabel _rightSpeakerLabel;
	public UILabel _leftSpeakerLabel;
	public Color playerTextColor;
	public Color otherTextColor;

	/// <summary>
	/// Per-side portrait state: the bone animation to tint and a colour fade from _c0 towards the
	/// target _c1, with _c as the colour currently applied.
	/// </summary>
	private class CharInfo
	{
		public SmoothMoves.BoneAnimation _smAnim;
		public float _scale;

		private Color _c0, _c1, _c;
		private float _ct;

		public CharInfo()
		{
			_c0 = _c1 = _c = Color.white;
			// Starting _ct at 100 marks the fade as already finished, so Update does nothing until
			// a new colour is set.
			_ct = 100.0f;
		}

		public Color Color
		{
			set
			{
				// Setting the same target again does not restart the fade. A new target fades from
				// the current colour, so a fade cut off midway carries on from where it was.
				if(value != _c1)
				{
					_c0 = _c;
					_c1 = value;
					_ct = 0.0f;
				}
			}
			get { return _c; }
		}

		/// <summary>
		/// Called every frame from the popup's Update. _ct grows by 0.05 per frame, so a fade takes
		/// about 20 frames (0, 0.05 … 0.95). While no animation is attached _ct does not advance,
		/// so a colour set before spawning fades in once _smAnim is assigned.
		/// </summary>
		public void Update()
		{
			if(_ct < 1.0f && _smAnim != null)
			{
				_c = Color.Lerp(_c0, _c1, _ct);
				_ct += 0.05f;
				_smAnim.SetMeshColor(_c);
			}
		}
	}

	public UILabel _popupLabel;
	public List<CacDisplay> _cacDisplayList = new List<CacDisplay>();
	public AudioEvent _audioPopupOpen;
	public AudioEvent _audioWhooshIn;
	public AudioEvent _audioWhooshOut;

	private TypewriterEffect _typewriter;

	private Division.Stage _stage;
	private CharacterDB.Recipe _LastLeftRecipe, _LastRightRecipe;
	private UILabel _nextButtonLabel;
	private GameObject _Nextbtn;

	private GameObject _rightLabelContainer, _leftLabelContainer;

	private AudioEmitter _audioEmitter;

	internal List<string> _popupListDialog = new List<string>();
	internal int _division = 0;
	private List<Division.StoryCharacters> _charList = new List<Division.StoryCharacters>();
	private int _currentSpeaker = -1;
	private bool isWorldStory = false;
	/// <summary>
	/// Slot 0 is the left side and slot 1 the right, matching _cacDisplayList indices and
	/// CurrentSpeaker values.
	/// </summary>
	private CharInfo[] _chars = new CharInfo[2];

	private GameObject _transitionBlocker;

	void Awake()
	{
		_transitionBlocker = GameObject.Find("transitionBlocker");

		_chars[0] = new CharInfo();
		_chars[1] = new CharInfo();

		_audioEmitter = GetComponent<AudioEmitter>();
	}

	/// <summary>
	/// Keeps only the keys Localizer has, ordered by letter A to H with left before right for each
	/// letter. Example: a world intro in division 1 for the stage at index 2 gives stageNumber 3,
	/// and letter A tests ID_W_L_STORY_SILVER_3A and then ID_W_R_STORY_SILVER_3A.
	/// </summary>
	private List<string> GetStrings()
	{
		List<string> localizeStringFile = new List<string>();

		string[] levelString = new string[]{"A", "B", "C", "D", "E", "F", "G", "H"};
		
		string storyType = string.Empty;
		string divString = string.Empty;

		// Division 0 maps to bronze, 1 to silver and any other value to gold.
		if(_division == 0)
		{
			divString = "BRONZE";
		}
		else if(_division == 1)
		{
			divString = "SILVER";
		}
		else
		{
			divString = "GOLD";
		}

		// The flags are tested in the order world intro, stage intro, win outro, and anything else
		// counts as a lose story. The world case also sets isWorldStory, which NextItem reads when
		// closing.
		if(StoryManager.Instance._isWorldIntro)
		{
			storyType = "W";
			isWorldStory = true;
		}
		else if(StoryManager.Instance._isStageIntro)
		{
			storyType = "IN";
		}
		else if(StoryManager.Instance._isWinOutro)
		{
			storyType = "WIN";
		}
		else
		{
			storyType = "LOSE";
		}

		// The stage's index within the division plus one, so the first stage is numbered 1.
		int stageNumber = ChampionshipData.Instance.GetDivision(_division).FindIndexForStage(StoryManager.Instance._CurrentStageData) + 1;

		foreach(string str in levelString)
		{
			string s = "ID_" + storyType + "_L_STORY_" + divString + "_" + stageNumber + str;
			
			if (Localizer.HasString(s))
			{
				localizeStringFile.Add("ID_" + storyType + "_L_STORY_" + divString + "_" + stageNumber + str);
			}
			
			s = "ID_" + storyType + "_R_STORY_" + divString + "_" + stageNumber + str;
			
			if (Localizer.HasString(s))
			{
				localizeStringFile.Add("ID_" + storyType + "_R_STORY_" + divString + "_" + stageNumber + str);
			}
		}
		
		return localizeStringFile;
	}

	/// <summary>
	/// GetStrings must run before CharactersSetup, because CharactersSetup clears the StoryManager
	/// flag that GetStrings reads to pick the story kind.
	/// </summary>
	private void OnOpenPopup()
	{
		_stage = StoryManager.Instance._CurrentStageData;
		_division = StoryManager.Instance._division;

		_popupListDialog = GetStrings();

		CharactersSetup();
		
		// With no lines, NextItem sees Count == 0 and closes the popup at once.
		if(_popupListDialog.Count == 0)
		{
			Debug.LogWarning("There are no string associated with the current level, however characters are defined");
			NextItem(gameObject);
			return;
		}

		_Nextbtn = EB.Util.GetObjectExactMatch(gameObject, "NextBtn");
		if(_Nextbtn != null)
		{
			ButtonScript butt = EB.Util.FindComponent<ButtonScript>(_Nextbtn);
			butt.onButtonClick += NextItem;
			_nextButtonLabel = EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(_Nextbtn, "LabelNext"));
		}	

		_leftLabelContainer = _leftSpeakerLabel.transform.parent.gameObject;
		_rightLabelContainer = _rightSpeakerLabel.transform.parent.gameObject;
		_leftLabelContainer.SetActive(false);
		_rightLabelContainer.SetActive(false);

		_audioEmitter.Play(_audioPopupOpen);
		StartCoroutine(SetStory());
	}

	/// <summary>
	/// Copies the characters of the active story kind into _charList and clears that kind's
	/// StoryManager flag. A world intro also fades the single-player controls and toggles user
	/// input.
	/// </summary>
	private void CharactersSetup()
	{
		if(StoryManager.Instance._isWorldIntro)
		{
			StoryManager.Instance._isWorldIntro = false;
			for(int i = 0 ; i < _stage.worldStory.storycharacters.Count; i ++)
			{
				_charList.Add(_stage.worldStory.storycharacters[i]);
			}

			SinglePlayerUI.FadeControls(false, true, true, 0.5f);
			SinglePlayerUI.UserInputToggle();
		}
		else if(StoryManager.Instance._isStageIntro)
		{
			StoryManager.Instance._isStageIntro = false;
			for(int i = 0 ; i < _stage.introStory.storycharacters.Count; i ++)
			{
				_charList.Add(_stage.introStory.storycharacters[i]);
			}
		}
		else if(StoryManager.Instance._isWinOutro)
		{
			StoryManager.Instance._isWinOutro = false;
			for(int i = 0 ; i < _stage.outroStory.win.storycharacters.Count; i ++)
			{
				_charList.Add(_stage.outroStory.win.storycharacters[i]);
			}
		}
		else
		{
			StoryManager.Instance._isLoseOutro = false;
			for(int i = 0 ; i < _stage.outroStory.lose.storycharacters.Count; i ++)
			{
				_charList.Add(_stage.outroStory.lose.storycharacters[i]);
			}
		}
	}

	private int CurrentSpeaker
	{
		get { return _currentSpeaker; }
		set 
		{
			_currentSpeaker = value;
		}
	}

	/// <summary>
	/// Hides Next at the start. WaitForText shows it again only after the text and portraits are
	/// ready.
	/// </summary>
	private IEnumerator SetStory()
	{
		_popupLabel.text = string.Empty;
		_Nextbtn.SetActive(false);

		if(_currentStoryPopup == _popupListDialog.Count - 1)
		{
			_nextButtonLabel.text = Localizer.GetString("ID_UI_COMMON_DONE");
		}

		// A key containing "_L_" belongs to the left speaker and any other key to the right. The
		// entry is then overwritten with the result of Localizer.Format, passing the local user's
		// name, and later reads of this entry get that result.
		CurrentSpeaker = _popupListDialog[_currentStoryPopup].Contains("_L_") ? 0 : 1;
		
		_popupListDialog[_currentStoryPopup] = Localizer.Format(_popupListDialog[_currentStoryPopup], new object[]{ Sparx.Hub.Instance.LoginManager.LocalUser.Name});

		if(CurrentSpeaker == 0)
		{
			_popupLabel.color = playerTextColor;

			_leftSpeakerLabel.color = playerTextColor;
			_rightSpeakerLabel.color = Color.white;
		}
		else
		{
			_popupLabel.color = otherTextColor;

			_rightSpeakerLabel.color = otherTextColor;
			_leftSpeakerLabel.color = Color.white;
		}

		// Only characters with a non-empty animation at this line index act. Their side picks the
		// display slot. A null _Speaker stands for the local player's recipe and name.
		for(int i = 0; i < _charList.Count; i ++)
		{
			if(_currentStoryPopup < _charList[i].animationForBots.Length && _charList[i].animationForBots[_currentStoryPopup] != string.Empty)
			{
				if(_charList[i].side == Division.StoryCharacters.speakerSide.Left)
				{
					// Copy of i captured by the transition callback below.
					int childNum = i;
					if(_charList[i]._Speaker != null)
					{
						_cacDisplayList[0].Recipe = _charList[i]._Speaker.GetComponent<CharacterPrefab>().ToRecipe();
					}
					else
					{
						_cacDisplayList[0].Recipe = CharacterManager.Instance.LocalPlayer.recipe;
					}
					
					// If this side's recipe differs from the one shown last, the old portrait
					// plays its outro. The callback hides the name label and starts SpawnBot, and
					// this coroutine waits frame by frame until that callback runs. With the same
					// recipe the animation plays on the existing portrait.
					if(!_cacDisplayList[0].Recipe.Equals(_LastLeftRecipe))
					{
						bool isPlaying = true;

						_audioEmitter.Play(_audioWhooshOut);
						EBUI_TransitionManager.Instance.RunOutroTransitions(_cacDisplayList[0].gameObject, SafeAction.Wrap(this, () => { 
							isPlaying = false;
							_leftLabelContainer.SetActive(false);
							StartCoroutine(SpawnBot(0, _charList[childNum].animationForBots[_currentStoryPopup]));
						} ));

						while(isPlaying)
						{
							yield return new WaitForEndOfFrame();
						}
					}
					else
					{
						StartCoroutine(PlayAnim(_charList[childNum].animationForBots[_currentStoryPopup], 0));
					}

					_LastLeftRecipe = _cacDisplayList[0].Recipe;

					_leftLabelContainer.SetActive(true);
					
					if(_charList[childNum]._Speaker != null)
					{
						_leftSpeakerLabel.text = _charList[childNum]._Speaker.GetComponent<CharacterPrefab>().Name;
					}
					else
					{
						_leftLabelContainer.SetActive(true);
						_leftSpeakerLabel.text = Sparx.Hub.Instance.LoginManager.LocalUser.Name;
					}
				}
				else if(_charList[i].side == Division.StoryCharacters.speakerSide.Right)
				{
					int childNum = i;
					if(_charList[i]._Speaker != null)
					{
						_cacDisplayList[1].Recipe = _charList[i]._Speaker.GetComponent<CharacterPrefab>().ToRecipe();
					}
					else
					{
						_cacDisplayList[1].Recipe = CharacterManager.Instance.LocalPlayer.recipe;
					}

					if(!_cacDisplayList[1].Recipe.Equals(_LastRightRecipe))
					{
						bool isPlaying = true;

						_audioEmitter.Play(_audioWhooshOut);
						EBUI_TransitionManager.Instance.RunOutroTransitions(_cacDisplayList[1].gameObject, SafeAction.Wrap(this, () => { 
							isPlaying = false;
							_rightLabelContainer.SetActive(false);
							StartCoroutine(SpawnBot(1, _charList[childNum].animationForBots[_currentStoryPopup]));
						} ));

						while(isPlaying)
						{
							yield return new WaitForEndOfFrame();
						}
					}
					else
					{
						StartCoroutine(PlayAnim(_charList[childNum].animationForBots[_currentStoryPopup], 1));
					}
					
					_LastRightRecipe = _cacDisplayList[1].Recipe;

					if(_charList[childNum]._Speaker != null)
					{
						_rightLabelContainer.SetActive(true);
						_rightSpeakerLabel.text = _charList[childNum]._Speaker.GetComponent<CharacterPrefab>().Name;
					}
					else
					{
						_rightLabelContainer.SetActive(true);
						_rightSpeakerLabel.text = Sparx.Hub.Instance.LoginManager.LocalUser.Name;
					}
				}
			}
		}

		// Tints here only once both portraits exist. Before that, SpawnBot sets each portrait's
		// colour when it spawns.
		if(CurrentSpeaker >= 0 && _chars[0]._smAnim != null && _chars[1]._smAnim != null)
		{
			_chars[CurrentSpeaker].Color = Color.white;
			_chars[1 - CurrentSpeaker].Color = Color.grey;
		}

		// A fresh TypewriterEffect replaces any previous one, so the reveal restarts at 150
		// characters per second for the new text.
		if(_typewriter != null)
		{
			Destroy(_typewriter);
		}

		_popupLabel.text = _popupListDialog[_currentStoryPopup];

		_typewriter = _popupLabel.gameObject.AddComponent<TypewriterEffect>();
		_typewriter.charsPerSecond = 150;

		yield return new WaitForEndOfFrame();
		StartCoroutine(WaitForText());
	}

	/// <summary>
	/// Skips the reveal by removing the typewriter and assigning the full text. It does nothing
	/// while the transition blocker's collider is enabled.
	/// </summary>
	private void OnFinishCurrent(GameObject caller)
	{
		if(_typewriter != null)
		{
			if (_transitionBlocker.collider.enabled)
			{
				return;
			}

			Destroy(_typewriter);
			_popupLabel.text = _popupListDialog[_currentStoryPopup];
		}
	}

	/// <summary>
	/// Next reappears once _typewriter compares equal to null (Destroy makes a Unity object do so)
	/// and at least one portrait has its bone animation.
	/// </summary>
	IEnumerator WaitForText()
	{
		while(_typewriter != null || (_chars[0]._smAnim == null && _chars[1]._smAnim == null))
		{
			yield return new WaitForEndOfFrame();
		}
		_Nextbtn.SetActive(true);
	}

	/// <summary>
	/// Waits a frame, then spawns the portrait. The spawn callback takes its bone animation, tints
	/// it by whether this slot is speaking, plays the whoosh-in sound, runs the intro transitions
	/// and then plays the line's animation.
	/// </summary>
	private IEnumerator SpawnBot(int index, string anim)
	{
		yield return new WaitForEndOfFrame();

		_cacDisplayList[index].SpawnPlayer( ()=>{
			_chars[index]._smAnim = _cacDisplayList[index].gameObject.GetComponentInChildren<SmoothMoves.BoneAnimation>();

			_chars[index].Color = index == CurrentSpeaker ? Color.white : Color.grey;

			_audioEmitter.Play(_audioWhooshIn);

			EBUI_TransitionManager.Instance.RunIntroTransitions(_cacDisplayList[index].gameObject, SafeAction.Wrap(this, ()=>
			{
				StartCoroutine(PlayAnim(anim, index));
			}));
		});
	}

	/// <summary>
	/// Waits until the slot's bone animation exists plus one more frame. A looping animation keeps
	/// playing, and any other returns to "bot_idle" after its length.
	/// </summary>
	private IEnumerator PlayAnim(string anim, int index)
	{
		while(_chars[index]._smAnim == null)
		{
			yield return new WaitForEndOfFrame();
		}

		yield return new WaitForEndOfFrame();
		_chars[index]._smAnim.Play(anim, PlayMode.StopAll);
		_chars[index]._smAnim.updateColors = true;

		if(_chars[index]._smAnim[anim].wrapMode == WrapMode.Loop)
			yield break;

		yield return new WaitForSeconds(_chars[index]._smAnim[anim].length);

		_chars[index]._smAnim.Play("bot_idle", PlayMode.StopAll);
	}

	/// <summary>
	/// After the last line, or when there are no lines, closes the popup. A world story then starts
	/// the championship cinematic, and any other story clears isStoryPlaying.
	/// </summary>
	private void NextItem( GameObject caller)
	{
		if(_currentStoryPopup == _popupListDialog.Count - 1 || _popupListDialog.Count == 0)
		{
			ScreenManager.Instance.ClosePopup(this.gameObject.name);
			if(isWorldStory)
			{
				StoryManager.Instance.RunCinematic(StoryManager.Instance._currentChampionShipPrefab);
			}
			else
			{
				StoryManager.Instance.isStoryPlaying = false;
			}
		}
		else
		{
			_currentStoryPopup++;
			StartCoroutine(SetStory());
		}
	}


	/// <summary>
	/// Resets both portraits' mesh colours to white, but only when both exist.
	/// </summary>
	private void OnClosePopup()
	{
		if(_chars[0]._smAnim != null && _chars[1]._smAnim != null)
		{
			_chars[0]._smAnim.SetMeshColor(Color.white);
			_chars[1]._smAnim.SetMeshColor(Color.white);
		}
	}

	void Update()
	{
		_chars[0].Update();
		_chars[1].Update();

		// Escape is ignored while a transition blocks input. When Next is visible it advances,
		// otherwise it skips the current reveal.
		if(Input.GetKeyDown(KeyCode.Escape) && !_transitionBlocker.collider.enabled)
		{
			if (_Nextbtn.activeSelf)
			{
				NextItem(null);
			}
			else
			{
				OnFinishCurrent(null);
			}
		}
	}
}
