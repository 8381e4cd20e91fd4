/*
 * Runs the slide-out chat panel, reached through the Instance singleton. AddMessage adds a
 * ChatItem under the grid for each message and, while the panel is hidden, counts messages from
 * unmuted users for the chat button badge. The chat button and clicks on "MainScreen" go through
 * TransitionScreen. It moves "Movable" by one background width and enables or disables the panels
 * and colliders. Showing the panel also hides the HUD's own chat and resets the unread count.
 */
using UnityEngine;
using System.Collections.Generic;
using EB;

public class ChatUI : MonoBehaviour {
	
	public GameObject _chatHistory;
    public GameObject _chatHistoryPanel;
	public GameObject _chatMessageHandler;
    public GameObject _phoneInputContainer;
	
	public Collider[] _colliders;
	
	public GameObject _chatItemPrefab;
    /// <summary>
    /// Every added ChatItem is kept here so a mute change can refresh all rows.
    /// </summary>
    [System.NonSerialized]
    private List<ChatItem> _chatList = new List<ChatItem>();
	
	private UIPanel[] _allPanels;
	private UIGrid grid;
	
	private bool _isShown = false;
	
	private UIInput _phoneChatInput;
	
	private GameObject _chatButton;
	private UIPanel _chatButtonPanel;
    private GameObject _unreadChatCount;
    private int _nChatsUnread;
	private float _widgetSize;
	
	private GameObject _movable;
	private GameObject _closeCatcher;

	// singleton
	private static ChatUI _instance = null;
	public static ChatUI Instance {
		get {
			return _instance;
		}
	}

	void Awake() {
		_instance = this;
		
		_chatHistory = EB.Util.GetObjectExactMatch(gameObject, "ChatHistory");
        _chatHistoryPanel = EB.Util.GetObjectExactMatch(_chatHistory, "SwipablePanel");
		_phoneInputContainer = EB.Util.GetObjectExactMatch(gameObject, "PhoneChatInput");
		_allPanels = EB.Util.FindAllComponents<UIPanel>(gameObject);
		grid = EB.Util.FindComponent<UIGrid>(gameObject);
		_phoneChatInput = EB.Util.FindComponent<UIInput>(EB.Util.GetObjectExactMatch(_phoneInputContainer, "PhoneChatInput"));
		// The send button submits whatever the phone input holds at that moment.
		EB.Util.GetObjectExactMatch(_phoneInputContainer, "SendButton").GetComponent<ButtonScript>().onButtonClick += delegate { OnSubmit(_phoneChatInput.text); };
		
		_chatButton = EB.Util.GetObjectExactMatch(gameObject, "ChatButton");
		ButtonScript button = _chatButton.GetComponent<ButtonScript>();
		button.onButtonClick += OnChatButtonClicked;
		_chatButtonPanel = EB.Util.FindComponent<UIPanel>(_chatButton);
        _unreadChatCount = EB.Util.GetObjectExactMatch(_chatButton, "Unread");

        _movable = EB.Util.GetObjectExactMatch(gameObject, "Movable");
		
		_closeCatcher = EB.Util.GetObjectExactMatch(gameObject, "MainScreen");
		UIEventListener listener = UIEventListener.Get(_closeCatcher);
		listener.onClick += OnChatButtonClicked;
    }
	
	// Use this for initialization
	public void Start () {
		GameObject backgroundFill = EB.Util.GetObjectExactMatch(gameObject, "BackgroundFill");
		// The background fill's x scale is the distance the panel slides on each show or hide.
		_widgetSize = backgroundFill.transform.localScale.x;
		
		// Shifts the panel left by that width and disables its panels while _isShown is still
		// false, so it starts hidden.
		MoveOntoScreen(false, true);
	}

	public void OnChatButtonClicked(GameObject caller) {
        // Clicks are ignored while the HUD is hidden; opening also closes any open HUD subscreen.
        if (!GameHUD.Instance.Visible) {
            return;
        }
		if(_isShown) {
			TransitionScreen(false);
		} else { 
            GameHUD.Instance.ToggleSubscreen(HUDSubscreenManager.Subscreen.None);
			TransitionScreen(true);
		}
	}
	
	public void TransitionScreen(bool bShouldShow) {
		// MoveOntoScreen moves relative to the current position, so this guard keeps shows and
		// hides alternating; with a width of 300, a hide from x 0 goes to -300 and the next show
		// returns to 0, while a second hide would reach -600.
		if(_isShown == bShouldShow) {
			return;
		}
		
		_isShown = bShouldShow;
		MoveOntoScreen(_isShown);
	}
	
	public void MoveOntoScreen(bool bOnScreen, bool skipTransitions = false) {
		Vector3 newPos = _movable.transform.localPosition;
		
		if(bOnScreen) {
			newPos.x += _widgetSize;
			this.Show();
			
			_movable.transform.localPosition = newPos;
		} else {
			newPos.x -= _widgetSize;
			
			this.Hide();
			_movable.transform.localPosition = newPos;
		}
	}
	
	public bool isShown() {
		return _isShown;
	}
	
	private void ToggleChatButton(bool bOnScreen) {
		_nChatsUnread = 0;
		RefreshButtonCount();
	}

    private void RefreshButtonCount() {
        // The badge object is switched only when its state must change; the count label is
        // rewritten every time, reading 0 after a reset.
        if (_nChatsUnread > 0 && !_unreadChatCount.activeSelf) {
            _unreadChatCount.SetActive(true);
        }

        if (_nChatsUnread == 0 && _unreadChatCount.activeSelf) {
            _unreadChatCount.SetActive(false);
        }

        GameObject textObj = EB.Util.GetObjectExactMatch(_unreadChatCount, "Unread_Count");
        UILabel nChatsLabel = textObj.GetComponent<UILabel>();
        nChatsLabel.text = _nChatsUnread.ToString();
    }
	
	public void AddMessage(string texturePath, string name, string msg, bool isLocalPlayer, Color textColor, EB.Sparx.Id userId) {
        GameObject itemObj = NGUITools.AddChild(grid.gameObject, _chatItemPrefab);
        // Names carry the arrival index padded to four digits, e.g. the eighth message becomes
        // ChatItem0007.
        itemObj.name = string.Format("ChatItem{0:D4}", _chatList.Count);
        ChatItem chatItem = itemObj.GetComponent<ChatItem>();
        chatItem.SetData(texturePath, name, msg, textColor, userId);
        _chatList.Add(chatItem);

        grid.Reposition();

        // Messages from muted users, and any message arriving while the panel is open, leave the
        // badge unchanged.
        if(!_isShown && !Profile.Instance.UserMuted(userId.Value)) {
			_nChatsUnread++;
            RefreshButtonCount();
        }
    }

    public void OnTextChange(string message) {
        if (_phoneChatInput != null) {
			_phoneChatInput.text = message;
		}
    }

	private void OnSubmit(string inputString) {
        // SendMessage calls a "SendChatMessage" method on the handler object's components; the
        // input is cleared afterwards.
        _chatMessageHandler.SendMessage("SendChatMessage", inputString);
        OnTextChange(string.Empty);
    }
	
	private void Show() {
		GameHUD.Instance.ToggleHudChatVisibility(false);
		
		foreach(UIPanel panel in _allPanels) {
			panel.enabled = true;
		}
		
		foreach(Collider c in _colliders) {
			c.enabled = true;
		}
		
		ToggleChatItemColliders(true);
		grid.Reposition();
		ToggleChatButton(true);
	}
	
	private void Hide() {
		GameHUD.Instance.ToggleHudChatVisibility(true);
		
		foreach(UIPanel panel in _allPanels) {
			panel.enabled = false;
		}
		
		// The chat button's own panel is turned back on right after the loop disabled it, so the
		// button stays usable while the chat is hidden.
		_chatButtonPanel.enabled = true;
		
		foreach(Collider c in _colliders) {
			c.enabled = false;
		}
		
		ToggleChatItemColliders(false);
		ToggleChatButton(false);
	}
	
	/// <summary>
	/// NGUI doesn't handle a hud element having colliders because its parent isn't visible
	/// Add handling here to properly activate/deactivate them.
	/// </summary>
	/// <param name='bEnabled'>
	/// Whether or not to activate/deactivate the colliders
	/// </param>
	private void ToggleChatItemColliders(bool bEnabled) {
		// The colliders are looked up on every call, so rows added since the last toggle are
		// included.
		Collider[] colliders = EB.Util.FindAllComponents<Collider>(grid.gameObject);
		foreach(Collider c in colliders) {
			c.enabled = bEnabled;
		}
	}

    public void SetChatItemsMuteStatus() {
        foreach (ChatItem chatItem in _chatList) {
            chatItem.Refresh();
        }
    }
}
