/*
 * Runs the main store menu, which links to four destinations: the loot screen, weapons, currency
 * and parts. OnOpenPopup wires up the buttons and starts the intro transition. When the intro
 * completes, it either launches the parts-store tutorial sequence or fires the screen-opened
 * sequence event. Each button runs an outro transition and then opens its destination from the
 * callback. _isTransitioning and _enableInput keep a second press from starting another
 * transition.
 */
using UnityEngine;
using EB;
using Sequence = EB.Sequence;

public class StoreUI : MonoBehaviour 
{
	/// <summary>
	/// When null, going back only closes this popup.
	/// </summary>
	private string _exitDestinationScreen;
	private bool _enableInput = true;
	
	/// <summary>
	/// Cleared only in OnTransitionInComplete, so after an outro starts, the buttons stay blocked
	/// for this instance.
	/// </summary>
	private bool _isTransitioning;
	
	
	public void OnOpenPopup()
	{
		GameObject backButton = EB.Util.GetObjectExactMatch(gameObject, "BackButton");
		ButtonScript backButtonScript = backButton.GetComponent<ButtonScript>();
		backButtonScript.onButtonClick += OnBack;
		
		GameObject lootinatorButton = EB.Util.GetObjectExactMatch(gameObject, "LootinatorButton");
		MenuButtonScript lootinatorButtonScript = lootinatorButton.GetComponent<MenuButtonScript>();
		lootinatorButtonScript.onButtonClick += OnLootinator;
		GameObject weaponButton = EB.Util.GetObjectExactMatch(gameObject, "WeaponButton");
		MenuButtonScript weaponButtonScript = weaponButton.GetComponent<MenuButtonScript>();
		weaponButtonScript.onButtonClick += OnWeapons;
		
		GameObject currencyButton = EB.Util.GetObjectExactMatch(gameObject, "CurrencyButton");
		MenuButtonScript currencyButtonScript = currencyButton.GetComponent<MenuButtonScript>();
		currencyButtonScript.onButtonClick += OnCurrency;
		GameObject partsButton = EB.Util.GetObjectExactMatch(gameObject, "PartsButton");
		MenuButtonScript partsButtonScript = partsButton.GetComponent<MenuButtonScript>();
		partsButtonScript.onButtonClick += OnParts;
		
		_isTransitioning = true;
		// The buttons stay blocked until this intro calls OnTransitionInComplete.
		EBUI_TransitionManager.Instance.RunIntroTransitions(gameObject, EB.SafeAction.Wrap(this, new EB.Action(OnTransitionInComplete)));
		
		// fade out the foreground
		ScreenManager.Instance.FadeOut();
	}
	
	void OnTransitionInComplete()
	{
		// The tutorial prefab is spawned only during the intro and only when none of the three
		// parts tutorials is done; otherwise the opened event fires.
		if (_isTransitioning && false == Profile.Instance.IsTutorialDone("sequence_tutorial_parts_storeintro") && false == Profile.Instance.IsTutorialDone("sequence_tutorial_parts_myrobotintro") && false == Profile.Instance.IsTutorialDone("sequence_tutorial_parts"))
		{
			Object obj = EB.Assets.Load("Prefab_Sequences/sequence_tutorial_parts_storeintro");
			Object.Instantiate(obj);
		}
		else
			Sequence.Component.Activate(gameObject, "StoreUI", typeof(SequenceEvent_OnScreenOpened));
		_isTransitioning = false;
	}	
	
	private void OnWeapons(GameObject g)
	{
		if(_enableInput && !_isTransitioning)
		{
			_isTransitioning = true;
			EBUI_TransitionManager.Instance.RunOutroTransitions(gameObject, OnExitToWeapons);
		}
	}
	
	public void OnExitToWeapons()
	{
		GameObject temp = ScreenManager.Instance.OpenPopup("StoreWeaponUI");
		// Bypass the IntroConversation and jump straight to store
		StoreWeaponUI storeUI = EB.Util.FindComponent<StoreWeaponUI>(temp);
		storeUI.startInStore = true;
	}
	
	private void OnMembership(GameObject g)
	{
		if(_enableInput)
		{
			EB.Debug.Log("OnMembership is not yet implemented", this);
		}
	}
	
	private void OnLootinator(GameObject g)
	{
		if(_enableInput && !_isTransitioning)
		{
			_isTransitioning = true;
			EBUI_TransitionManager.Instance.RunOutroTransitions(gameObject, OnExitToLootinator);
		}
	}
	
	public void OnExitToLootinator()
	{
		ScreenManager.Instance.OpenPopup("GachaUI");
	}
	
	public void OnExitToPrevious()
	{
		ScreenManager.Instance.ClosePopup();
		
		if(_exitDestinationScreen != null)
		{
			// SinglePlayerUI opens after a fade-in; any other screen opens at once.
			if(_exitDestinationScreen == "SinglePlayerUI")
			{
				// Return to main menu with a fadein transition
				ScreenManager.Instance.FadeIn( delegate() {
					ScreenManager.Instance.OpenPopup(_exitDestinationScreen);
				});
			}
			else
			{
				ScreenManager.Instance.OpenPopup(_exitDestinationScreen);
			}
		
		}
	}
	
	public void SetReturnScreen(string returnScreen)
	{
		_exitDestinationScreen = returnScreen;
	}
	
	private void OnBack(GameObject g)
	{
		if(_enableInput && !_isTransitioning)
		{
			_isTransitioning = true;
			EBUI_TransitionManager.Instance.RunOutroTransitions(gameObject, OnExitToPrevious);
		}
	}
	
	private void OnCurrency(GameObject g)
	{
		// Currency and parts need a logged-in hub; a failed check leaves _isTransitioning
		// unchanged, so the player can tap again.
		if(_enableInput && !_isTransitioning && RequireLogin()) {
			_isTransitioning = true;
			EBUI_TransitionManager.Instance.RunOutroTransitions(gameObject, OnExitToCurrency);
		}
	}
	
	public void OnExitToCurrency()
	{
		GameObject temp = ScreenManager.Instance.OpenPopup("StoreCurrencyUI", false, true);
		StoreCurrencyUI storeUI = EB.Util.FindComponent<StoreCurrencyUI>(temp);
		storeUI.currencyType = CurrencyType.Hard;
	}

	private bool RequireLogin() {
		EB.Sparx.HubState login_state = EB.Sparx.Hub.Instance.State;
		
		// LoggedIn passes. LoginNotAttempted starts a login and still returns false. Every other
		// state returns false.
		switch(login_state)
		{
		case EB.Sparx.HubState.LoggedIn:
			return true;
		case EB.Sparx.HubState.LoginNotAttempted:
			Setup.Instance.Login(false);
			return false;
		}
		
		return false;
	}
	
	private void OnParts(GameObject g)
	{
		if(_enableInput && !_isTransitioning && RequireLogin()) {
			_isTransitioning = true;
			EBUI_TransitionManager.Instance.RunOutroTransitions(gameObject, OnExitToParts);
		}
	}
	
	public void OnExitToParts()
	{
		// Opens the robot screen after the fade, with showOwned set to false.
		ScreenManager.Instance.FadeIn( delegate() {
			GameObject myRobot = ScreenManager.Instance.OpenPopup("MyRobotUI");
			MyRobotUI myRobotUI = myRobot.GetComponent<MyRobotUI>();
			myRobotUI.showOwned = false;
		});
	}
	
	
	// Toggles touch input for this UI - useful when player did not explicitly
	// choose to interact with UI, i.e. conditions changed around them
	//
	private void EnableInput(bool enable)
	{
		// Only the flag changes; an ongoing transition still blocks the buttons.
		_enableInput = enable;
	}
	
	//Called from tutorial sequence - exit to parts page
	private void OnFrontEndTutorial()
	{
		//Run the exit transition and advance the tutorial
		if(RequireLogin()) {
			// Runs the parts exit without checking _enableInput or _isTransitioning, and does not
			// set _isTransitioning.
			EBUI_TransitionManager.Instance.RunOutroTransitions(gameObject, OnExitToParts);
		}
	}
}
