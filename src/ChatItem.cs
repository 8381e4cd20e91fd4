/*
 * Shows one chat row. SetData stores the sender id, reads the mute state, fills in the name,
 * colour and message, and loads the portrait when a path is given. The mute button is hidden on
 * the local player's own messages. For anyone else it flips the sender's mute in Profile, then
 * asks ChatUI to refresh every row, so all messages from that user change together.
 */
using UnityEngine;
using EB;

public class ChatItem : MonoBehaviour {
	
	private UILabel _chatTextLabel;
    private UISprite _muteIcon;
    private GameObject _muteButton;

    private EB.Sparx.Id _userId;

    private bool _muted;
	
	void Awake() {
        _muteButton = EB.Util.GetObjectExactMatch(gameObject, "MuteButton");
        _chatTextLabel = EB.Util.GetObjectExactMatch(gameObject, "ChatText").GetComponent<UILabel>();
        _muteIcon = EB.Util.GetObjectExactMatch(_muteButton, "MuteIcon").GetComponent<UISprite>();
        ButtonScript button = _muteButton.GetComponent<ButtonScript>();
        button.onButtonClick += OnMuteClicked;
    }
	
    public void SetData(string texturePath, string playerName, string message, Color textColor, EB.Sparx.Id userId) {
        _userId = userId;
        _muted = Profile.Instance.UserMuted(_userId.Value);
        Refresh();

        UILabel nameLabel = EB.Util.GetObjectExactMatch(gameObject, "NameLabel").GetComponent<UILabel>();
        nameLabel.text = playerName;
		nameLabel.color = textColor;
		_chatTextLabel.text = message;

        // Get connected players texture
        if (!string.IsNullOrEmpty(texturePath)) {
            TexturePoolManager.Instance.LoadTexture(
                texturePath,
                SafeAction.Wrap<Texture2D>(this, (texture) => {
                    UITexture tex = EB.Util.GetObjectExactMatch(gameObject, "Portrait").GetComponent<UITexture>();
                    tex.mainTexture = texture;
                }));
		}

        // Only other players' rows get the button; OnMuteClicked repeats the same check.
        _muteButton.SetActive(_userId != EB.Sparx.Hub.Instance.GameManager.Game.LocalPlayer.UserId);
	}

    private void OnMuteClicked(GameObject caller) {
        if (_userId == EB.Sparx.Hub.Instance.GameManager.Game.LocalPlayer.UserId) {
            return;
        }
        // Passes the inverse of the cached flag, so each click toggles; Refresh then re-reads the
        // stored value.
        Profile.Instance.MuteUser(_userId, !_muted);
        Refresh();
        ChatUI.Instance.SetChatItemsMuteStatus();
    }

    public void Refresh() {
        _muted = Profile.Instance.UserMuted(_userId.Value);
        // A muted row keeps its text, but the label's password mode masks it.
        _chatTextLabel.password = _muted;
        _muteIcon.spriteName = _muted ? "chat_cancel_icon" : "chat_block_icon";
    }
}
