using UnityEngine;
using EB;
using Sequence = EB.Sequence;

/// <summary>
/// Dialog with one or two buttons. The pressed button is reported after the closing transition,
/// through callback or otherwise by SendMessage to parentScreen.
/// </summary>
public class ConfirmationDialogUI : PopupScript {
	public enum ButtonIds
	{
		Back,
		Left,
		Right,
	}

	public Action<ButtonIds> callback;
	
	private Vector3 originalLeftButtonPos;
	
	private ButtonIds _pressedButtonId;

	//---------------------------------------------------------------
	protected override void OnAwake()
	{
		base.OnAwake();
		showCurrencyBar = false;

		// Grab the left button pos now so dialogs with only one button can can
		// still have their layout defined in the scene.
		originalLeftButtonPos = EB.Util.GetObjectExactMatch(gameObject, "ButtonLeft").transform.localPosition;
	}

	private bool _enableInput = true;
 
    protected override void HandleOpenPopup()
    {
        base.HandleOpenPopup();
    }

	//---------------------------------------------------------------
	protected override void OnClose()
	{
		// A back or close request is ignored while input is disabled.
		if (_enableInput)
			CloseDialog(ButtonIds.Back);
	}

	//---------------------------------------------------------------
	private void OnLeft(GameObject caller)
	{
		if (_enableInput)
			CloseDialog(ButtonIds.Left);
	}

	//---------------------------------------------------------------
	private void OnRight(GameObject caller)
	{
		if (_enableInput)
			CloseDialog(ButtonIds.Right);
	}
	
	/// <summary>
	/// An empty rightButtonText gives a one-button layout with the left button centred at x 0.
	/// Passing text again restores the left button's scene position.
	/// </summary>
	public void SetParameters(bool showCloseButton, string description, string title, string leftButtonText, string rightButtonText)
	{
		this.showCloseButton = showCloseButton;
		GameObject leftButtonObj = EB.Util.GetObjectExactMatch(gameObject, "ButtonLeft");
		GameObject rightButtonObj = EB.Util.GetObjectExactMatch(gameObject, "ButtonRight");

		// Handle only having one button
		if(string.IsNullOrEmpty(rightButtonText))
		{
			rightButtonObj.SetActive(false);
			Vector3 temp = leftButtonObj.transform.localPosition;
			temp.x = 0;
			leftButtonObj.transform.localPosition = temp;
		}
		else
		{
			rightButtonObj.SetActive(true);

			// Reset the left button to the original position since it
			// has been adjusted.
			leftButtonObj.transform.localPosition = originalLeftButtonPos;
		}

		EB.UIUtils.SetLabelContents(gameObject, "LabelPopupTitle", title);
		EB.UIUtils.SetLabelContents(gameObject, "LabelDescription", description);
		EB.UIUtils.SetLabelContents(leftButtonObj, "LabelLeft", leftButtonText);
		EB.UIUtils.SetLabelContents(rightButtonObj, "LabelRight", rightButtonText);
	
		// Removing before adding keeps exactly one handler per button when SetParameters is called
		// more than once.
		EB.Util.FindComponent<ButtonScript>(leftButtonObj).onButtonClick -= OnLeft;
		EB.Util.FindComponent<ButtonScript>(leftButtonObj).onButtonClick += OnLeft;
		EB.Util.FindComponent<ButtonScript>(rightButtonObj).onButtonClick -= OnRight;
		EB.Util.FindComponent<ButtonScript>(rightButtonObj).onButtonClick += OnRight;
	}

	//---------------------------------------------------------------
	protected void CloseDialog(ButtonIds buttonID)
	{
		_pressedButtonId = buttonID;
		
		// Closing any dialog unpauses a paused level.
		if((LevelData.Instance != null) && LevelData.Instance.PauseGame)
        {
			LevelData.Instance.PauseGame = false;
		}
		
		base.OnClose();
	}
	
	protected override void OnTransitionInComplete()
	{
		Sequence.Component.Activate(gameObject, "ConfirmationDialogUI", typeof(SequenceEvent_OnScreenOpened));
		
		// base doesn't get called here so the TransitionBlocker is enabled. This is logically correct because we
		// don't want the player to be able to click a button in this screen (in case network code is firing off).
		if(ScreenManager.Instance.GetTransitionBlockerState())
		{
			// But just in case this didn't get turned off, turn it off.
			ScreenManager.Instance.EnableTransitionBlocker(false);
		}
	}
	
	protected override void OnTransitionOutComplete()
	{
		// Base completion runs first, then the stored button id is reported.
		base.OnTransitionOutComplete();

		// When callback is set, parentScreen receives no message.
		if(callback != null)
		{
			callback(_pressedButtonId);
		}
		// Fallback to the old way
		else if (parentScreen) 
		{
			parentScreen.SendMessage("OnConfirmationDialogUIClosed", _pressedButtonId, SendMessageOptions.DontRequireReceiver);
		}
	}
	
	private void EnableInput(bool enable)
	{
		_enableInput = enable;
	}

	private void OnFrontEndTutorial()
 	{
		CloseDialog(ButtonIds.Back);
	}
}
