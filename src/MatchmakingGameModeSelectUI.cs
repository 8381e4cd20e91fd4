/*
 * Drives the matchmaking screen where the player picks a game mode. OnOpenPopup wires the four
 * mode items and the back, private and random buttons, then marks the screen ready. Update waits
 * for the icon callbacks before it runs the intro transitions, and when they finish OnReady turns
 * input on. A mode click records selectedMode, then either passes it to the level-select popup
 * after the outro or builds find-or-create parameters and starts a search. The private-game and
 * search paths both go through CheckForNewContent first, which runs its callback only when the
 * server reports no new content.
 */
using UnityEngine;
using System.Collections;

public class MatchmakingGameModeSelectUI : MonoBehaviour
{
    /// <summary>
    /// Counts OnIconReady callbacks since the last OnOpenPopup; Update needs at least three before
    /// the intro runs.
    /// </summary>
    private int iconCount = 0;
    /// <summary>
    /// Set once the intro has started so Update does not start it again every frame; OnOpenPopup
    /// clears it so a reopened popup plays its intro again.
    /// </summary>
    private bool haveWeRunIntro;
	/// <summary>
	/// True only after OnOpenPopup has finished wiring all items and buttons, so the intro cannot
	/// start on a half-built screen.
	/// </summary>
	private bool isReady;
	/// <summary>
	/// Mode chosen by the last click; Any makes CreateParams pick a random mode and leave the
	/// search attributes unconstrained by mode.
	/// </summary>
	private GameAttributes.GameModeType selectedMode = GameAttributes.GameModeType.Any;
	/// <summary>
	/// Gate checked by the click handlers; Awake clears it and OnReady sets it, so clicks made
	/// during the intro are ignored. OnOpenPopup does not change it.
	/// </summary>
	private bool _enableInput = true;

    public void Awake()
    {	
		// Block input until the intro transitions have finished
		EnableInput(false);
	}
	
    public void OnOpenPopup ()
    {
		// Per-open state is reset first, since Update starts the intro based on these three
		// values.
		haveWeRunIntro = false;
		isReady = false;
        iconCount = 0;

        // The tournament manager may be missing or may have no active tournament; a banner is
        // touched only when both exist, and then shown only on the item whose mode matches the
        // tournament type.
        TournamentManager tm = EB.Sparx.Hub.Instance.GetManager<TournamentManager>();

        // Icon and title are set on every item whatever the tuning flags say, so each item's icon
        // reports back through OnIconReady; only the click handler and hiding the ComingSoon label
        // depend on a flag. Death match has no flag and is always clickable.
        GameModeItemScript deathMatch = EB.Util.GetObjectExactMatch(gameObject, "GameModeItem_A").GetComponent<GameModeItemScript >();
        deathMatch.SetIcon(GameAttributes.GameModeIcon[(int)(GameAttributes.GameModeType.DeathMatch)], OnIconReady);
        deathMatch.SetText(GameAttributes.GameModeTitle[(int)(GameAttributes.GameModeType.DeathMatch)]);
        UIEventListener.Get(deathMatch.gameObject).onClick += OnGameModeDeathMatch;
        if (tm != null && tm.Active != null)
        {   // Tournament overide
            EB.Util.GetObjectExactMatch(deathMatch.gameObject, "TournamentBanner").SetActive(
                tm.Active.tournamentType == GameAttributes.GameModeType.DeathMatch);
        }

		GameModeItemScript teamDeathMatch = EB.Util.GetObjectExactMatch(gameObject, "GameModeItem_B").GetComponent<GameModeItemScript >();
        teamDeathMatch.SetIcon(GameAttributes.GameModeIcon[(int)(GameAttributes.GameModeType.TeamDeathMatch)], OnIconReady);
        teamDeathMatch.SetText(GameAttributes.GameModeTitle[(int)(GameAttributes.GameModeType.TeamDeathMatch)]);
		// With the flag off, the item stays visible with its ComingSoon label and no click
		// handler, and its tournament banner is left as the prefab has it.
		if(Tuning.Instance.Matchmaking_EnableTeamDeathMatch)
		{
			UIEventListener.Get(teamDeathMatch.gameObject).onClick += OnGameModeTeamDeathMatch;
			GameObject label = EB.Util.GetObjectExactMatch(teamDeathMatch.gameObject, "ComingSoon");
			NGUITools.SetActive(label, false);

            if (tm != null && tm.Active != null)
            {
                // Tournament overide
                EB.Util.GetObjectExactMatch(teamDeathMatch.gameObject, "TournamentBanner").SetActive(
                    tm.Active.tournamentType == GameAttributes.GameModeType.TeamDeathMatch);
            }
			
		}
		
		GameModeItemScript killCount = EB.Util.GetObjectExactMatch(gameObject, "GameModeItem_C").GetComponent<GameModeItemScript >();
        killCount.SetIcon(GameAttributes.GameModeIcon[(int)(GameAttributes.GameModeType.KillCount)], OnIconReady);
        killCount.SetText(GameAttributes.GameModeTitle[(int)(GameAttributes.GameModeType.KillCount)]);
		if(Tuning.Instance.Matchmaking_EnableKillCount)
		{
			UIEventListener.Get(killCount.gameObject).onClick += OnGameModeKillCount;
			GameObject label = EB.Util.GetObjectExactMatch(killCount.gameObject, "ComingSoon");
			NGUITools.SetActive(label, false);

            if (tm != null && tm.Active != null)
            {
                // Tournament overide
                EB.Util.GetObjectExactMatch(killCount.gameObject, "TournamentBanner").SetActive(
                    tm.Active.tournamentType == GameAttributes.GameModeType.KillCount);
            }
		}
		
		GameModeItemScript suddenDeath = EB.Util.GetObjectExactMatch(gameObject, "GameModeItem_D").GetComponent<GameModeItemScript >();
        suddenDeath.SetIcon(GameAttributes.GameModeIcon[(int)(GameAttributes.GameModeType.SuddenDeath)], OnIconReady);
        suddenDeath.SetText(GameAttributes.GameModeTitle[(int)(GameAttributes.GameModeType.SuddenDeath)]);
		if(Tuning.Instance.Matchmaking_EnableSuddenDeath)
		{
			UIEventListener.Get(suddenDeath.gameObject).onClick += OnGameModeSuddenDeath;
			GameObject label = EB.Util.GetObjectExactMatch(suddenDeath.gameObject, "ComingSoon");
			NGUITools.SetActive(label, false);

            if (tm != null && tm.Active != null)
            {
                // Tournament overide
                EB.Util.GetObjectExactMatch(suddenDeath.gameObject, "TournamentBanner").SetActive(
                    tm.Active.tournamentType == GameAttributes.GameModeType.SuddenDeath);
            }
		}


        GameObject btnBack = EB.Util.GetObjectExactMatch(gameObject, "BackButton");
        ButtonScript btnScriptBack = btnBack.GetComponent<ButtonScript>();
        btnScriptBack.onButtonClick += OnBack;

        GameObject btnPriGame = EB.Util.GetObjectExactMatch(gameObject, "PrivateMatchButton");
        ButtonScript btnScriptPriGame = btnPriGame.GetComponent<ButtonScript>();
        btnScriptPriGame.onButtonClick += OnPrivateGame;
		
       GameObject btnRandom = EB.Util.GetObjectExactMatch(gameObject, "RandomButton");
		// When random is disabled, the button is hidden instead of wired.
		if(Tuning.Instance.Matchmaking_EnableRandom)
		{
	        ButtonScript btnScriptRandom = btnRandom.GetComponent<ButtonScript>();
	        btnScriptRandom.onButtonClick += OnRandomize;
		}
		else
		{
			NGUITools.SetActive(btnRandom, false);
		}

		// Set last so Update's intro check can pass only after everything above is wired.
		isReady = true;
    }

    /// <summary>
    /// Passed as the completion callback to every SetIcon call; each callback adds one, and only
    /// OnOpenPopup sets it back to zero.
    /// </summary>
    public void OnIconReady ()
    {
        ++iconCount;
    }
	
	public void OnReady ()
	{
        // Runs when the intro transitions finish. It removes the transition blocker and fires the
        // screen-opened sequence event, and only then accepts input.
        ScreenManager.Instance.EnableTransitionBlocker(false);

		//Activate the sequence graph object once screen has open.
		EB.Sequence.Component.Activate(this.gameObject, "MatchmakingGameModeSelectUI", typeof(SequenceEvent_OnScreenOpened));

		EnableInput(true);
	}
	
	/// <summary>
	/// Check to see if anything is ready, 
	/// then run the intro transitions.
	/// </summary>
    public void Update()
    {
		// Example: after OnOpenPopup with three icons reported, isReady is true and iconCount is
		// 3, so the intro starts once and haveWeRunIntro prevents a repeat; with only two icons it
		// waits for a later frame.
		if(haveWeRunIntro == false && isReady == true && iconCount >= 3)
		{
			// No level loading disclaimers allowed.  Use our native UI animations.
	        EBUI_TransitionManager.Instance.RunIntroTransitions(this.gameObject, EB.SafeAction.Wrap(this, OnReady));
			haveWeRunIntro = true;
		}
    }

    public void OnPrivateGame(GameObject button)
    {
		// Ignored until OnReady has enabled input. The private game popup opens only after the
		// content check passes, and its attributes come from CreateParamsPrivate.
		if (_enableInput)
		{
			// Check for the need for new content before allowing the UI to proceed.
	        CheckForNewContent(EB.SafeAction.Wrap(this, () =>
	        {
		        GameObject obj = ScreenManager.Instance.OpenPopup("PrivateGameUI", true, true, false);
		        PrivateGameUI privateGameUI = obj.GetComponent<PrivateGameUI>();
		        privateGameUI.Attributes = CreateParamsPrivate().ResetAttributes;
	        }));
		}
    }

    /// <summary>
    /// Builds private-game parameters: four players, default player and search attributes, and
    /// reset attributes with a random mode and level. Unlike CreateParams, the mode pool skips
    /// modes whose tuning flag is off, and the level is drawn from all of Setup.Instance.Levels
    /// without checking exclusions.
    /// </summary>
    private EB.Sparx.GameManager.FindOrCreateGameParams CreateParamsPrivate ()
    {
        EB.Sparx.GameManager.FindOrCreateGameParams retval = new EB.Sparx.GameManager.FindOrCreateGameParams();

        retval.MaxPlayers = 4;
        retval.PlayerAttributes = Misc.CreatePlayerAttributes ();
        retval.SearchAttributes = Misc.CreateDefaultSearchAttributes ();
        retval.ResetAttributes = Misc.CreateDefaultAttributes();
        // Writes to the shared HUD settings, not to retval: the chat and boosts visibility flags
        // combined with a bitwise OR.
        GameHUD._settings._eVisFlags = GameHUD.Settings.Visibility.kChat | GameHUD.Settings.Visibility.kBoosts;

        System.Collections.ArrayList gameModes = new System.Collections.ArrayList();
        foreach (GameAttributes.GameModeType gameMode in System.Enum.GetValues(typeof(GameAttributes.GameModeType)))
        {
            // Any and Tutorial are never candidates. For example, with only the KillCount flag
            // off, KillCount is skipped while DeathMatch, TeamDeathMatch and SuddenDeath stay in
            // the pool.
            if (gameMode != GameAttributes.GameModeType.Any && gameMode != GameAttributes.GameModeType.Tutorial)
            {
                if ( gameMode == GameAttributes.GameModeType.TeamDeathMatch &&
                    !Tuning.Instance.Matchmaking_EnableTeamDeathMatch)
                    continue;
                if ( gameMode == GameAttributes.GameModeType.KillCount &&
                    !Tuning.Instance.Matchmaking_EnableKillCount)
                    continue;
                if ( gameMode == GameAttributes.GameModeType.SuddenDeath &&
                    !Tuning.Instance.Matchmaking_EnableSuddenDeath)
                    continue;

                gameModes.Add (gameMode);
            }
        }

        // Unity's integer Random.Range excludes its upper bound, so the drawn index lies in
        // 0..Count-1 for a non-empty list.
        object randomMode = gameModes [UnityEngine.Random.Range (0, gameModes.Count)];
        GameAttributes.SetAttribute (GameAttributes.AttributeType.GameMode, randomMode, retval.ResetAttributes);

        string randomLevel = Setup.Instance.Levels [UnityEngine.Random.Range (0, Setup.Instance.Levels.Length)];
        GameAttributes.SetAttribute (GameAttributes.AttributeType.Level, randomLevel, retval.ResetAttributes);

        return retval;
    }

    /// <summary>
    /// Builds the search parameters for OnPlay from selectedMode. ResetAttributes describe the game
    /// that is created if no match is found; SearchAttributes get a mode only when one was chosen,
    /// and the level is set only in ResetAttributes.
    /// </summary>
    private EB.Sparx.GameManager.FindOrCreateGameParams CreateParams ()
    {
        EB.Sparx.GameManager.FindOrCreateGameParams retval = new EB.Sparx.GameManager.FindOrCreateGameParams();

        retval.MaxPlayers = 4;
        retval.PlayerAttributes = Misc.CreatePlayerAttributes ();
        retval.SearchAttributes = Misc.CreateDefaultSearchAttributes ();
        
        // Set of attributes used when a game is actually created.
        retval.ResetAttributes = Misc.CreateDefaultAttributes();

        GameHUD._settings._eVisFlags = GameHUD.Settings.Visibility.kChat | GameHUD.Settings.Visibility.kBoosts;

        // For Any, a random mode from every enum value except Any and Tutorial goes into the reset
        // attributes only, so matching is not limited by mode; the tuning flags are not consulted
        // here.
        if (selectedMode == GameAttributes.GameModeType.Any)
        {
            System.Collections.ArrayList gameModes = new System.Collections.ArrayList();
            foreach (GameAttributes.GameModeType gameMode in System.Enum.GetValues(typeof(GameAttributes.GameModeType)))
            {
                if (gameMode != GameAttributes.GameModeType.Any && gameMode != GameAttributes.GameModeType.Tutorial)
                {
                    gameModes.Add (gameMode);
                }
            }
			
			object randomMode = gameModes [UnityEngine.Random.Range (0, gameModes.Count)];
	        GameAttributes.SetAttribute (GameAttributes.AttributeType.GameMode, randomMode, retval.ResetAttributes);
        }
        else
        {
            // A chosen mode is written into both sets, so the search looks for games of that mode
            // and a newly created game uses it.
            GameAttributes.SetAttribute (GameAttributes.AttributeType.GameMode, selectedMode, retval.ResetAttributes);
            GameAttributes.SetAttribute (GameAttributes.AttributeType.GameMode, selectedMode, retval.SearchAttributes);
        }

        // Build a list of valid level to play, remove excluded levels.
        System.Collections.Generic.List<string> allLevels = new System.Collections.Generic.List<string>();
        // Excluded levels are filtered out before the random draw; for example, levels a, b and c
        // with b excluded leave a pool of two.
        foreach (string level in Setup.Instance.Levels)
        {
            if (!Setup.Instance.IsExcluded(level))
            {
                allLevels.Add(level);
            }
        }

        string randomLevel = allLevels [UnityEngine.Random.Range (0, allLevels.Count)];
        GameAttributes.SetAttribute (GameAttributes.AttributeType.Level, randomLevel, retval.ResetAttributes);
		
        return retval;
    }

    public void OnGotoPrevious()
    {
        // Closes the current popup; used as the completion of the back outro.
        ScreenManager.Instance.ClosePopup ();
    }
	
	public void OnGameModeKillCount(GameObject go)
	{
		// Each of the four mode handlers has the same shape. It ignores the click until input is
		// enabled and stores the mode. It then runs the outro and opens level select, or searches
		// at once when level select is turned off.
		if (_enableInput)
		{
	        selectedMode = GameAttributes.GameModeType.KillCount;

	        if (Tuning.Instance.Matchmaking_EnableLevelSelect)
	        {
	            // OnGotoLevelSelect reads selectedMode after the outro, so the value stored above
	            // is the one passed on.
	            EBUI_TransitionManager.Instance.RunOutroTransitions(gameObject, OnGotoLevelSelect);
	        }
	        else
	        {
	            OnPlay (go);
	        }
		}
	}
	
    public void OnGameModeDeathMatch(GameObject go)
    {
		if (_enableInput)
		{
	        selectedMode = GameAttributes.GameModeType.DeathMatch;

	        if (Tuning.Instance.Matchmaking_EnableLevelSelect)
	        {
	            EBUI_TransitionManager.Instance.RunOutroTransitions(gameObject, OnGotoLevelSelect);
	        }
	        else
	        {
	            OnPlay (go);
	        }
		}
    }
	
	public void OnGameModeTeamDeathMatch(GameObject go)
	{
		if (_enableInput)
		{
	        selectedMode = GameAttributes.GameModeType.TeamDeathMatch;

	        if (Tuning.Instance.Matchmaking_EnableLevelSelect)
	        {
	            EBUI_TransitionManager.Instance.RunOutroTransitions(gameObject, OnGotoLevelSelect);
	        }
	        else
	        {
	            OnPlay (go);
	        }
		}
	}
	
	public void OnGameModeSuddenDeath(GameObject go)
	{
		if (_enableInput)
		{
	        selectedMode = GameAttributes.GameModeType.SuddenDeath;

	        if (Tuning.Instance.Matchmaking_EnableLevelSelect)
	        {
	            EBUI_TransitionManager.Instance.RunOutroTransitions(gameObject, OnGotoLevelSelect);
	        }
	        else
	        {
	            OnPlay (go);
	        }
		}
	}
	
    public void OnGotoLevelSelect()
    {
        // Opens the level-select popup and passes it the stored mode; with Any, the level screen
        // picks a random mode itself.
        GameObject caller = ScreenManager.Instance.OpenPopup("MatchmakingLevelSelectUI", false, false, false);
        MatchmakingLevelSelectUI script = EB.Util.FindComponent<MatchmakingLevelSelectUI> (caller);
        script.SetGameMode (selectedMode);
    }

    public void OnBack(GameObject caller)
    {
		if (_enableInput)
		{
        	EBUI_TransitionManager.Instance.RunOutroTransitions(gameObject, OnGotoPrevious);
		}
    }

    public void OnRandomize(GameObject caller)
    {
		if (_enableInput)
		{
	        // Random always goes through level select, whatever the level-select flag says, with
	        // the mode left as Any.
	        selectedMode = GameAttributes.GameModeType.Any;
	        EBUI_TransitionManager.Instance.RunOutroTransitions(gameObject, OnGotoLevelSelect);
		}
    }
	/// <summary>
	///  Starts a new game.
	/// </summary>
	/// <param name="caller">
	/// A <see cref="GameObject"/>
	/// </param>
    public void OnPlay (GameObject caller)
    {
		// Parameters are built before the content check, so the mode and the random level are
		// fixed at the moment of the click.
		EB.Sparx.GameManager.FindOrCreateGameParams pars = CreateParams ();
		EB.Sparx.GameManager gm = EB.Sparx.Hub.Instance.GameManager;
		
		// Check with the server for new content first and
		// only allow the game to find us a match if the content is current.
        CheckForNewContent(EB.SafeAction.Wrap(this, () =>
        {
			// The searching blocker is shown only after the content check has closed its own
			// blocker.
			ScreenManager.Instance.BlockingUI("ID_UI_ONLINE_SEARCHING_TITLE", "ID_UI_ONLINE_SEARCHING_DESC");
			
            Telemetry.Event ("game_search", 1, null);
			gm.FindOrCreateGame (pars);
        }));
    }
	
	/// <summary>
	/// Checks with the server to see if there is any new downloadable content needed,
	/// then either opens a blocking prompt notifying the player that they need to download something
	/// or closes the blocking screen and executes the given callback.
	/// </summary>
	/// <param name='cb'>
	/// Callback to run after checking for new content.
	/// </param>
	private void CheckForNewContent (EB.Action cb)
	{
	    // This blocker stays up while the server check is in flight. It is closed on each reply
	    // path: directly when no content is needed, or from the dialog's callback otherwise.
	    ScreenManager.Instance.BlockingUI(string.Empty, "ID_UI_LOGIN_BLOCKING_DESC");
		EB.Sparx.ContentManager.CheckForNewContent(delegate(bool newContent)
		{
			// When new content is needed, cb is never invoked; the player only sees the dialog.
			if (newContent == true)
			{
	        	GameObject caller = ScreenManager.Instance.OpenPopup ("ConfirmationDialogUI", true, true, false);
	        	ConfirmationDialogUI script = EB.Util.FindComponent<ConfirmationDialogUI> (caller);
				script.SetParameters(
					true
					, "ID_UI_NEW_CONTENT_REQUIRED"
					, "ID_UI_NEW_CONTENT_TITLE"
					, "ID_UI_NEW_CONTENT_BUTTON"
					, string.Empty);
				
				script.callback = delegate(ConfirmationDialogUI.ButtonIds id)
				{
					// The left button quits the application outside the editor and only closes the
					// blocker inside it; any other button just closes the blocker.
					if(id == ConfirmationDialogUI.ButtonIds.Left)
					{
						// In Editor we want the blocking UI to go away so we
						// didn't lose our place with the Unity Editor.
						if (Application.isEditor == true)
						{
							ScreenManager.Instance.ClosePopup("BlockingUI");
						}
						else
						{
							Application.Quit();
						}
					}
					else
					{
						ScreenManager.Instance.ClosePopup("BlockingUI");
					}
				};//End callback
				return;
			}
			else
			{
	    		ScreenManager.Instance.ClosePopup("BlockingUI");
	        	cb();
			}
			
		});//End Callback
	}
	
	
	/// <summary>
	/// Enables or disables taking input from the player.
	/// </summary>
	/// <param name='enable'>
	/// If set to <c>true</c> enable.
	/// </param>
	private void EnableInput (bool enable)
	{
		_enableInput = enable;
	}

  	private void OnMultiplayerTutorial ()
    {
      // Starts a death match search directly, bypassing the input gate and level select; the item
      // object only fills OnPlay's caller argument, which OnPlay does not read.
      selectedMode = GameAttributes.GameModeType.DeathMatch;
      GameObject go = EB.Util.GetObjectExactMatch (gameObject, "GameModeItem_A");
      OnPlay (go);
    }		

}
