using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Shows up to one message per slot in HudChatMessageObjects, newest first. Messages expire after
/// Chat_MessageDuration and fade during the last Chat_MessageFadeTime seconds before that.
/// </summary>
public class HudChat : MonoBehaviour
{
    public GameObject[] HudChatMessageObjects;
    public GameObject InputButton;
    private HudChatMessage[] _hudChatMessages;
    
    public float messageOffset = -30;
    
    public float maxChatTextWidthInPixels = 220;
    
    // Private Properties
    private List<ChatMessageInfo> _chatMessageInfo;
    
    public void AddMessage(string playerName, string message, Color textColor)
    {
        ChatMessageInfo chatMessageInfo = new ChatMessageInfo(playerName, message, Time.time, textColor);
        _chatMessageInfo.Add(chatMessageInfo);
        
        // The oldest messages are dropped so the list never holds more entries than there are
        // slots.
        while (_chatMessageInfo.Count > HudChatMessageObjects.Length)
        {
            _chatMessageInfo.RemoveAt(0);
        }
        
        RefreshChatTextContents();
    }
    
    private void RefreshChatTextContents()
    {
        for (int i = 0; i < HudChatMessageObjects.Length; i++)
        {
            // In the GUI hierarchy itself, text4 is at the top, then down to text0 at the bottom.
            // The chatMessageInfo list, on the other hand, has the highest index for the most recent message.
            // So this method makes sure that the most recent messages are shown, and are shown
            // in the proper place in the list.
            
            // So in a nutshell: loop i goes from 0 to 4, while...
            // textIndex goes from 4 to 0
            int textIndex = HudChatMessageObjects.Length - i - 1;
            // listIndex goes from 4 to 0
            int listIndex = _chatMessageInfo.Count - i - 1;
            
            // Slots with no message are hidden. For example, with 5 slots and 2 messages, slot 4
            // gets list[1], slot 3 gets list[0], and slots 2 to 0 are disabled.
            if (listIndex >= 0 && listIndex < _chatMessageInfo.Count)
            {
                ChatMessageInfo info = _chatMessageInfo[listIndex];
                SetText(textIndex, info);
                
                ToggleEnableText(textIndex, true);
            }
            else
            {
                ToggleEnableText(textIndex, false);
            }
        }
    }
    
    void Start()
    {
        // AddMessage must not run before Start, because the list is created here.
        _chatMessageInfo = new List<ChatMessageInfo>();
        
        _hudChatMessages = new HudChatMessage[HudChatMessageObjects.Length];
        
        for (int i = 0; i < HudChatMessageObjects.Length; i++)
        {
            // Nudge all the labels up a bit so they're evenly spaced
            Vector3 originalPosition = HudChatMessageObjects[i].transform.localPosition;
            // Slot i moves by i * messageOffset. With the default of -30, slot 2 moves down by 60.
            HudChatMessageObjects[i].transform.localPosition =
            new Vector3 (originalPosition.x, originalPosition.y + i * messageOffset, originalPosition.z);

            _hudChatMessages[i] = new HudChatMessage(GetChatMessageLbl(HudChatMessageObjects[i]));
            ToggleEnableText(i, false);
        }
    }
    
    void Update()
    {
        // Get rid of any expired messages
        bool removedChatMessage = false;
        
        // Messages are appended with rising Time.time, so the list stays oldest first and removal
        // can stop at the first one that has not expired.
        while (_chatMessageInfo.Count > 0 && 
               Time.time - _chatMessageInfo[0].timestamp >= Tuning.Instance.Chat_MessageDuration)
        {
            _chatMessageInfo.RemoveAt(0);
            removedChatMessage = true;
        }
        
        if (removedChatMessage)
        {
            RefreshChatTextContents();
        }
        
        // Fade any messages that need to be faded out
        float fadeOutTimestamp = Time.time - Tuning.Instance.Chat_MessageDuration + Tuning.Instance.Chat_MessageFadeTime;
        for (int i = 0; i < _chatMessageInfo.Count; i++)
        {
            // In the GUI hierarchy itself, text4 is at the top, then down to text0 at the bottom.
            // The chatMessageInfo list, on the other hand, has the highest index for the most recent message.
            // So this method makes sure that the most recent messages are shown, and are shown
            // in the proper place in the list.
            
            // So in a nutshell: loop i goes from 0 to 4, while...
            // textIndex goes from 4 to 0
            int textIndex = HudChatMessageObjects.Length - i - 1;
            // listIndex goes from 4 to 0
            int listIndex = _chatMessageInfo.Count - i - 1;
            
            if (listIndex >= 0 && listIndex < _chatMessageInfo.Count)
            {
                ChatMessageInfo info = _chatMessageInfo[listIndex];
            
                if (info.timestamp < fadeOutTimestamp)
                {
                    // We need to fade out the color
                    float fadeOutRatio = 1 - ((fadeOutTimestamp - info.timestamp) / Tuning.Instance.Chat_MessageFadeTime);
                    SetChatColor(textIndex, info.textColor, fadeOutRatio);
                }
                else
                {
                    // We don't need to fade out the color
                    SetChatColor(textIndex, info.textColor, 1.0f);
                }
            }
        }
    }
    
    private void SetChatColor(int index, Color textColor, float fadeRatio)
    {
        if (index < 0 || index >= _hudChatMessages.Length)
            return;
        
        // RGB stays white, so only the alpha changes.
        Color newColor = new Color(1, 1, 1, fadeRatio);
        _hudChatMessages[index].Lbl.color = newColor;
    }
    
    private UILabel GetChatMessageLbl(GameObject gameObject)
    {
        return EB.Util.GetObject(gameObject, "ChatMessage", true).GetComponent<UILabel>();
    }
    
    private UILabel GetChatNameLbl(GameObject gameObject)
    {
        return EB.Util.GetObject(gameObject, "Name", true).GetComponent<UILabel>();
    }
    
    private void SetText(int index, ChatMessageInfo info)
    {
        if (index < 0 || index >= _hudChatMessages.Length)
            return;
        
        // The shortened text is computed once per message and cached on its info. The label
        // briefly holds the plain message so it can be measured.
        if (info.shortenedMessage == null)
        {
            info.shortenedMessage = info.message;
            
            _hudChatMessages[index].Lbl.text = info.shortenedMessage;
            Vector2 textSize = EB.UIUtils.GetLabelTextSize(_hudChatMessages[index].Lbl);
            if (textSize.x > maxChatTextWidthInPixels)
            {
                // Estimates the average character width. For example, 300 px over 30 characters is
                // 10 px each, so the 220 px limit keeps 22 - 3 = 19 characters plus "...".
                float oneCharPixels = textSize.x / info.shortenedMessage.Length;
                int maxCharIndex = Mathf.FloorToInt(maxChatTextWidthInPixels / oneCharPixels) - 3;
                info.shortenedMessage = info.shortenedMessage.Substring(0, maxCharIndex) + "...";
            }
        }
        
        // NGUI colour tags draw the name in the sender's colour and the message in white.
        _hudChatMessages[index].Lbl.text = string.Format("[{0}]{1}: [{2}]{3}", 
            NGUITools.EncodeColor(info.textColor),
            info.name,
            NGUITools.EncodeColor(Color.white),
            info.shortenedMessage);
    }
    
    private void ToggleEnableText(int index, bool enabled)
    {
        if (index < 0 || index >= _hudChatMessages.Length)
            return;

        _hudChatMessages[index].Lbl.enabled = enabled;
    }

    public void ShowInputButton(bool show)
    {
        NGUITools.SetActive(InputButton, show);
    }

    /// <summary>
    /// Affects only the message slots, not the input button.
    /// </summary>
    public void ToggleVisibility(bool bVisible)
    {
        foreach (var chatMessageObject in HudChatMessageObjects)
        {
            chatMessageObject.SetActive(bVisible);
        }
    }
    
    private class ChatMessageInfo
    {
        public ChatMessageInfo(string name, string message, float timestamp, Color textColor)
        {
            this.name = name;
            this.message = message;
            this.timestamp = timestamp;
            this.textColor = textColor;
        }
        
        public string name;
        public string message;
        public string shortenedMessage;
        public float timestamp;
        public Color textColor;
    }
    
    private struct HudChatMessage
    {
        public UILabel Lbl;
        
        public HudChatMessage(UILabel lbl)
        {
            Lbl = lbl;
        }
    }
}
