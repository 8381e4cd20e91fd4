/*
 * Runs the level-select popup that follows mode selection. Awake wires the back, private-match and
 * random buttons and a TableHelperUI. Update waits until the popup has opened and the item factory
 * has reported completion, then registers every level item with the table once and selects the
 * first. Picking an item, or pressing the random button, builds find-or-create parameters from the
 * SetGameMode mode and the selected index, then starts a search after a one-second delay.
 */
using UnityEngine;
using System.Collections;

public class MatchmakingLevelSelectUI : MonoBehaviour
{
	private MatchmakingLevelSelectUiItem[] levelSelectUiItems;
	private TableHelperUI tableHelper;
	private MatchmakingLevelSelectUiItem selectedItem;
	private bool popupLoaded;
	private bool itemsReady;
	private bool areWeReady;
	/// <summary>
	/// Set by the random button and cleared on each open; while true, CreateParams ignores the
	/// selected item.
	/// </summary>
	private bool pickRandomLevel;
    /// <summary>
    /// Set through SetGameMode; Any makes CreateParams pick a random mode.
    /// </summary>
    private GameAttributes.GameModeType selectedGameModeId = GameAttributes.GameModeType.Any;
	
    public void Awake ()
    {
		tableHelper = gameObject.AddComponent<TableHelperUI> ();
		tableHelper.SetDelta (2);
		
        GameObject btnBack = EB.Util.GetObjectExactMatch(gameObject, "BackButton");
        ButtonScript btnScriptBack = btnBack.GetComponent<ButtonScript>();
        btnScriptBack.onButtonClick += OnBack;

        GameObject btnPriGame = EB.Util.GetObjectExactMatch(gameObject, "PrivateMatchButton");
        ButtonScript btnScriptPriGame = btnPriGame.GetComponent<ButtonScript>();
        btnScriptPriGame.onButtonClick += OnPrivateGame;

        GameObject btnRandom = EB.Util.GetObjectExactMatch(gameObject, "RandomButton");
        ButtonScript btnScriptRandom = btnRandom.GetComponent<ButtonScript>();
        btnScriptRandom.onButtonClick += OnPickRandomLevel;

        tableHelper.onItemSelected += OnItemSelected;
		
		selectedItem = null;
    }

	public void OnOpenPopup ()
	{
		selectedItem = null;

		// One of the two conditions Update waits for; the other, itemsReady, comes from the
		// factory's OnLevelSelectItemCreationComplete message.
		popupLoaded = true;
		
		pickRandomLevel = false;
		
        EBUI_TransitionManager.Instance.RunIntroTransitions(gameObject, EB.SafeAction.Wrap(this,OnReady));


	}
	
	public void OnReady ()
	{

	}
	
    public void SetGameMode (GameAttributes.GameModeType selectedGameModeId)
    {
		this.selectedGameModeId = selectedGameModeId;
    }
	
	public void Update ()
	{
		// The table is populated only once per component; later opens reuse it.
		if (areWeReady == true)
		{
			return;
		}
		
		if (popupLoaded == true && itemsReady == true)
		{
			areWeReady = true;
			levelSelectUiItems = EB.Util.FindAllComponents<MatchmakingLevelSelectUiItem> (gameObject);
			for (int i = 0; i < levelSelectUiItems.Length; ++i)
			{
				tableHelper.AddItem (levelSelectUiItems[i].gameObject);
			}
			
			SetSelectedItem (levelSelectUiItems[0]);
			tableHelper.Reset ();
		}
	}
	
    private EB.Sparx.GameManager.FindOrCreateGameParams CreateParams ()
    {
        EB.Sparx.GameManager.FindOrCreateGameParams retval = new EB.Sparx.GameManager.FindOrCreateGameParams();

        retval.MaxPlayers = 4;
        retval.PlayerAttributes = Misc.CreatePlayerAttributes ();
        retval.SearchAttributes = Misc.CreateDefaultSearchAttributes ();
        
        // Set of attributes used when a game is actually created.
        retval.ResetAttributes = Misc.CreateDefaultAttributes();

        GameHUD._settings._eVisFlags = GameHUD.Settings.Visibility.kChat | GameHUD.Settings.Visibility.kBoosts;


        // Same mode rule as on the mode screen: Any becomes a random pick in the reset attributes
        // only, while a chosen mode also constrains the search.
        if (selectedGameModeId == GameAttributes.GameModeType.Any)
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
            GameAttributes.SetAttribute (GameAttributes.AttributeType.GameMode, selectedGameModeId, retval.ResetAttributes);
            GameAttributes.SetAttribute (GameAttributes.AttributeType.GameMode, selectedGameModeId, retval.SearchAttributes);
        }

        // Build a list of valid level to play, remove excluded levels.
        int itemIndex = GetSelectedIndex();
        System.Collections.Generic.List<string> allLevels = new System.Collections.Generic.List<string>();
        foreach (string level in Setup.Instance.Levels)
        {
            if (!Setup.Instance.IsExcluded(level))
            {
                allLevels.Add(level);
            }
        }

        // A negative index means the items have not been gathered or none matches the selection.
        // The factory builds its cells from the same filtered walk of Setup.Instance.Levels, so
        // index i is read as the i-th non-excluded level. A chosen level goes into both sets, so
        // the search matches only that level.
        if (pickRandomLevel == true || itemIndex < 0)
        {
            string randomLevel = allLevels [UnityEngine.Random.Range (0, allLevels.Count)];
            GameAttributes.SetAttribute (GameAttributes.AttributeType.Level, randomLevel, retval.ResetAttributes);
        }
        else
        {
            string theChoosenOne = allLevels[itemIndex];
            GameAttributes.SetAttribute (GameAttributes.AttributeType.Level, theChoosenOne, retval.ResetAttributes);
            GameAttributes.SetAttribute (GameAttributes.AttributeType.Level, theChoosenOne, retval.SearchAttributes);
        }

        return retval;
    }


    public void OnPlay (GameObject caller)
    {

		EB.Sparx.GameManager.FindOrCreateGameParams pars = CreateParams ();
		EB.Sparx.GameManager gm = EB.Sparx.Hub.Instance.GameManager;

		// The blocker UI seems to go away too quickly
		// so wait a second to let the other UI transitions run.
        BlockingUI ui = ScreenManager.Instance.OpenPopup("BlockingUI", true, true, false).GetComponent<BlockingUI>();
        ui.SetText("ID_UI_ONLINE_SEARCHING_TITLE", "ID_UI_ONLINE_SEARCHING_DESC");
		
		// Parameters were built above at click time; only the telemetry event and the search wait
		// for the 1000 ms timeout, while the blocker appears immediately.
		EB.Coroutines.SetTimeout(delegate
		{
            Telemetry.Event ("game_search", 1, null);
			gm.FindOrCreateGame (pars);
			
		}, 1000);//End Coroutine

    }
	
	public void OnPrivateGame(GameObject button)
	{
        GameObject privateGameUIObject = ScreenManager.Instance.OpenPopup("PrivateGameUI", true, true, false);
        PrivateGameUI privateGameUI = privateGameUIObject.GetComponent<PrivateGameUI>();
        // Uses the current selection and the random flag, so the private game gets the selected
        // level unless random was pressed.
        privateGameUI.Attributes = CreateParams().ResetAttributes;
	}
	
    public void OnGotoPrevious()
    {
        ScreenManager.Instance.ClosePopup ();
    }

    public void OnBack(GameObject caller)
    {

        EBUI_TransitionManager.Instance.RunOutroTransitions(gameObject, OnGotoPrevious);
    }
	
	public void OnLevelSelectLeft (GameObject caller)
	{
		tableHelper.OnScrollLeft ();
	}
	
	public void OnLevelSelectRight (GameObject caller)
	{
		tableHelper.OnScrollRight ();
	}
	
	public int GetSelectedIndex ()
	{
		// Returns the selected item's position in levelSelectUiItems, or -1 before Update has
		// gathered the items or when nothing matches.
		if (levelSelectUiItems == null)
		{
			return -1;
		}
		for (int i = 0; i < levelSelectUiItems.Length; ++i)
		{
			if (selectedItem == levelSelectUiItems[i])
			{
				return i;
			}
		}
		return -1;
	}
	
	public void SetSelectedItem (MatchmakingLevelSelectUiItem item)
	{
		// Reselecting the current item leaves its border on; item must be non-null.
		if (selectedItem != null &&
			selectedItem != item)
		{
			selectedItem.EnableBorder (false);
		}
		
		selectedItem = item;
		selectedItem.EnableBorder (true);
	}
	
	public void OnItemSelected (GameObject go)
	{
		// Selecting an item both highlights it and starts the search at once; objects not among
		// the gathered items are ignored.
		foreach (MatchmakingLevelSelectUiItem item in levelSelectUiItems)
		{
			if (item.gameObject == go)
			{
				SetSelectedItem (item);
				OnPlay (go);
				break;
			}
		}
	}
	
	public void OnLevelSelectItemCreationComplete (GameObject caller)
	{
		itemsReady = true;
	}
	
	public void OnPickRandomLevel (GameObject caller)
	{
		// The flag stays set until the next OnOpenPopup, so later plays from this open also use a
		// random level.
		pickRandomLevel = true;
		OnPlay (null);
	}

}
