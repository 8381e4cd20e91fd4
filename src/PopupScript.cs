using UnityEngine;

/// <summary>
/// Base popup. The Unity message methods are private and forward to virtual On* hooks, so
/// subclasses override the hooks.
/// </summary>
public class PopupScript : MonoBehaviour
{
	public delegate void onScreenClose(PopupScript ps);
	
	public event onScreenClose onClosed;
	
	public bool showCurrencyBar;
	public bool showCloseButton = true;
	
	[HideInInspector]
	public GameObject parentScreen;
	
	public void SetParentScreen(GameObject parentScreen)
	{
		this.parentScreen = parentScreen;
	}
	
	public void ClosePopup()
	{
        OnClose();
	}
	
	protected virtual void OnAwake()
	{
	}
	
	protected virtual void OnStart()
	{
		//set the currency bar state
		GameObject currency = EB.Util.GetObjectExactMatch(this.gameObject, "CurrencyBar");
		if (currency != null) {
			currency.SetActive(showCurrencyBar);
		}
		
		//if we want to hide the close button, do so now
		GameObject closeButton = EB.Util.GetObjectExactMatch(this.gameObject, "CloseButton");
		if (closeButton != null) {
			closeButton.SetActive(showCloseButton);
			//hook the closing function to the close button to call it by default
			ButtonScript buttonScript = EB.Util.FindComponent<ButtonScript>(closeButton);
			// Close is attached as the close button's default handler whenever Start runs.
			buttonScript.onButtonClick += Close;
		}
		
		GameObject title = EB.Util.GetObjectExactMatch(this.gameObject, "LabelPopupTitle");
		UILabel titleLabel = EB.Util.FindComponent<UILabel>(title);
		EB.UIUtils.ResizeLabelForText(titleLabel);
	}
	
	protected virtual void OnUpdate()
	{
	}
	
	// Message Handlers
	
	protected virtual void HandleOpenPopup()
	{
		// Without transition info, the completion hook runs immediately within this call.
		EBUI_TransitionInfo transitionInfo = gameObject.GetComponentInChildren<EBUI_TransitionInfo>();
		if( transitionInfo != null )
		{
			EBUI_TransitionManager.Instance.RunIntroTransitions(
				gameObject,
				EB.SafeAction.Wrap(this, OnTransitionInComplete));
		}
		else
		{
			OnTransitionInComplete();
		}
	}
	
	protected virtual void OnClose()
	{
		EBUI_TransitionInfo transitionInfo = gameObject.GetComponentInChildren<EBUI_TransitionInfo>();
		if( transitionInfo != null )
		{
			EBUI_TransitionManager.Instance.RunOutroTransitions(
				gameObject,
				EB.SafeAction.Wrap(this, OnTransitionOutComplete));
		}
		else
		{
			OnTransitionOutComplete();
		}
	}
	
	private void OnBack( GameObject caller )
	{
        OnClose();
	}
	
	protected virtual void OnTransitionInComplete()
	{
		//put per-popup code here for after popy's animated in
	}
	
	protected virtual void OnTransitionOutComplete()
	{
		//put per-popup code here for after popy's animated out
		string typeToString = this.GetType().ToString();
		if(typeToString != "PopupScript")
		{
			ScreenManager.Instance.ClosePopup(typeToString);
		}
		else
		{
			ScreenManager.Instance.ClosePopup();
		}
		
		// Listeners are notified only after ScreenManager has closed the popup.
		if(onClosed != null) onClosed(this);//trigger that popup is closed
	}
	
	//Mono functions
	
	//This makes sure the subclass won't overwrite the functionality of Start/Update/Awake without calling this
	void Start()
	{
		OnStart();
	}
	
	void Awake()
	{
		OnAwake();
	}
	
	
	// Update is called once per frame
	void Update ()
	{
  		OnUpdate();
	}
	
	void OnOpenPopup()
	{
		HandleOpenPopup();
	}
	
	protected virtual void Close( GameObject caller )
	{
		OnClose();
	}
	
	void UpdateLabelContents()
	{	
	}
}
