using UnityEngine;
using System;

/// <summary>
/// Android keyboard bridge. The native side reports back by sending messages to this object's name,
/// and the results are forwarded to _callbackGameObject.
/// </summary>
public class KeyboardUI : MonoBehaviour {
	//the object which will be sent the callbacks
	public GameObject _callbackGameObject;
	public string _callbackSendMessageFunctionName;	
	public string _callbackTextChangeMethodName;
	public string _callbackKeyboardHiddenFunctionName;
	
	//the native keyboards we support
	public KeyboardType _keyboardType;
	

	/// <summary>
	/// Values are cast to int and passed to the native side, so the order of this enum must not
	/// change.
	/// </summary>
	public enum KeyboardType {
		UIKeyboardTypeDefault,          // Default type for the current input method.
		UIKeyboardTypeASCIICapable,     // Displays a keyboard which can enter ASCII characters, non-ASCII keyboards remain active
		UIKeyboardTypeNumbersAndPunctuation,    // Numbers and assorted punctuation.
		UIKeyboardTypeURL,              // A type optimized for URL entry (shows . / .com prominently).
		UIKeyboardTypeNumberPad,              // A number pad (0-9). Suitable for PIN entry.
		UIKeyboardTypePhonePad,               // A phone pad (1-9, *, 0, #, with letters under the numbers).
		UIKeyboardTypeNamePhonePad,           // A type optimized for entering a person's name or phone number.
		UIKeyboardTypeEmailAddress,           // A type optimized for multiple email address entry (shows space @ . prominently).
	}

	// IOS ONLY //
	
    public enum IOSReturnKeyType {
        UIReturnKeyDefault=0,                   // Return key that just goes to the next line.
        UIReturnKeyGo,                
        UIReturnKeyGoogle,                      // Key labeled “Search” with the Google logo.
        UIReturnKeyJoin,                        // Key labeled “Join”.
        UIReturnKeyNext,                        // Key that takes the user to the next text field in a form.
        UIReturnKeyRoute,                       // Key labeled “Route”.
        UIReturnKeySearch,                      // Key labeled “Search”.
        UIReturnKeySend,                        // Key labeled “Send”.
        UIReturnKeyYahoo,                       // Key labeled “Yahoo!” with the Yahoo! logo.
        UIReturnKeyDone,                        // Key labeled “Done”
        UIReturnKeyEmergencyCall,               // Key that starts a call to emergency services, labeled “Call.”
	}
	
	public IOSReturnKeyType _iosReturnKeyType = IOSReturnKeyType.UIReturnKeySend;

	//the different types of keyboard return types
	//ANDROID ONLY//
	public enum AndroidReturnKeyType {
		Unspecified=0,      // "Enter" key
		None=1,             // "Enter" key
		Go=2,               // "Go"
		Search=3,           // "Search"
		Send=4,             // "Send"
		Next=5,             // "Next"
		Done=6,             // "Done"
		Previous=7          // "Previous"
	}
	
	public AndroidReturnKeyType _androidReturnKeyType = AndroidReturnKeyType.Send;	
	
	public int _maxStringLength = 20;

	//ANDROID ONLY//
	AndroidJavaClass _androidClass;


	void Awake()
	{
		_androidClass = new AndroidJavaClass( "com.lanvelix.keyboard.KeyboardActivity" );
		// The keyboard is identified by transform.name, so the object's name must be unique for
		// callbacks to arrive. Keyboard type and return key are read only here; changing them
		// after Awake has no effect.
		_androidClass.CallStatic( "initializeEBKeyboard", transform.name, "OnKeyboardSendClicked", "OnKeyboardHidden", (int)_keyboardType, (int)_androidReturnKeyType );
	}
	

	public void DisplayKeyboard()
	{
		_androidClass.CallStatic( "displayEBKeyboard" );
	}

	
	public void HideKeyboard()
	{
	}
	
	public void OnKeyboardTextChangeClicked(String message)
	{
		// With no target, callbacks are dropped. A target lacking the named method is not an
		// error, because of DontRequireReceiver.
		if (_callbackGameObject == null) return;
		_callbackGameObject.SendMessage(_callbackTextChangeMethodName, message, SendMessageOptions.DontRequireReceiver);
	}

	//called when our keyboard return button is hit
	public void OnKeyboardSendClicked( string message )
	{
		if (_callbackGameObject == null) return;
		_callbackGameObject.SendMessage(_callbackSendMessageFunctionName, message, SendMessageOptions.DontRequireReceiver);
	}

	public void OnKeyboardHidden( string message )
	{
		if (_callbackGameObject == null) return;
		_callbackGameObject.SendMessage(_callbackKeyboardHiddenFunctionName, message, SendMessageOptions.DontRequireReceiver);
	}

	public void GetKeyboardArea(out CGRect area)
	{
		area =  new CGRect();
	}
	
	public struct CGRect
	{
		public float OriginX;
		public float OriginY;
		public float Width;
		public float Height;
	}
}
