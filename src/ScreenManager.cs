/*
 * A single UI manager keeps a stack of popups under one NGUI panel. Each new popup is pushed 50
 * units further along -z, and a shared fader/blocker is moved behind whichever popup asked for it.
 * Popups are found in the panel by exact name or loaded from "UI/<name>" assets, and closing one
 * destroys it and may unload its asset. Separate dictionaries hold persistent and overlay screens,
 * queued popups open one per frame only when the stack is empty, and a counter keeps the loading
 * screen up until each show call is matched by a hide. Instance is null until Awake runs, and
 * Awake builds the fader, transition blocker, foreground and nibbles objects.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB.Collections;

public class ScreenManager : MonoBehaviour
{
	/// <summary>
	/// Each popup is placed at -ZDepthPerLayer times the number of popups already open, so the
	/// third popup opened sits at z = -100.
	/// </summary>
	public const float ZDepthPerLayer = 50.0f;
	/// <summary>
	/// The fader sits this far behind the popup it darkens, so for a popup at -100 the blocker goes
	/// to -95.
	/// </summary>
	private const float ZDepthFader = 5.0f;
	
	private Dictionary<string, GameObject> _persistent;
	private Dictionary<string, GameObject> _overlays;
	
	/// <summary>
	/// Open popups. Peek() is the top one, and GetPopup, RemovePopup and DisplayPopupStack also
	/// index into it directly.
	/// </summary>
	private EB.Collections.Stack<PopupInfo> _popups = new EB.Collections.Stack<PopupInfo>();
	/// <summary>
	/// Names waiting to open; Update drains at most one per frame and only when no popup is open.
	/// </summary>
	private EB.Collections.Queue<PopupInfo> _queuedPopups = new EB.Collections.Queue<PopupInfo>();

	/// <summary>
	/// Counts ShowLoadingScreen calls not yet matched by HideLoadingScreen; the screen is destroyed
	/// when this reaches zero.
	/// </summary>
	private int		_loadingScreenRef;
	private GameObject	_loadingScreen;

	private GameObject uiPanel;
	/// <summary>
	/// Instance of the fader prefab with a click-catching collider; PositionBlocker moves it along
	/// z behind the relevant popup.
	/// </summary>
	private GameObject _blocker;
	private Fader fader; 
	/// <summary>
	/// Collider-only object; while its collider is enabled, ProcessInput does not send OnBack to
	/// the top popup.
	/// </summary>
	private GameObject _transitionblocker;
	
	private GameObject loginActivity;

	private Foreground foregroundBg;
	private GameObject nibbles;
	private UICamera cam;
	private Camera rootCam;
	private CameraClearFlags originalClearFlags;
	
	/// <summary>
	/// Once this becomes true, no shown code sets it back to false.
	/// </summary>
	private bool _OSBackButtonEnabled;
	private bool _TitleScreenCleared;
	
	private static ScreenManager _this = null;
	public static ScreenManager Instance
	{
		get
		{
			return _this;
		}
	}
	
	/// <summary>
	/// Width comes from the screen aspect ratio times the UIRoot manual height, so a 1024x768
	/// screen with manualHeight 768 gives (1024, 768).
	/// </summary>
	public Vector2 UiDimensions
	{
		get 
		{
			Camera cam = NGUITools.FindCameraForLayer(gameObject.layer);
			UIRoot root = NGUITools.FindInParents<UIRoot>(cam.gameObject);
		
			float aspectRatio = (float)Screen.width / (float)(Screen.height);
			return new Vector2(aspectRatio * root.manualHeight, root.manualHeight);
		}
	}
	
	void Awake()
	{
		// Set first because AddOverlayScreen further down goes through Instance.
		ScreenManager._this = this;
		
		_persistent = new Dictionary<string, GameObject>();
		_overlays = new Dictionary<string, GameObject>();
		
		uiPanel = EB.Util.GetObject(gameObject, "Panel");
		
		// Keeps the manager and its child UI alive across scene loads.
		DontDestroyOnLoad(this.gameObject);
		
		//
		// Fader
		//
		GameObject prefab2 = Resources.Load("UI/fader") as GameObject;
		_blocker = NGUITools.AddChild(uiPanel, prefab2);
		_blocker.transform.localPosition = Vector3.zero;
		// The collider is one unit in size, so this scale makes it cover a 2048-unit square and
		// catch clicks aimed behind the popups.
		_blocker.transform.localScale = new Vector3(2048f, 1f, 2048f);
		_blocker.transform.localEulerAngles = new Vector3(0f, 90f, 270f);
		
		fader = _blocker.GetComponent<Fader>();

		_blocker.layer = gameObject.layer;		
		BoxCollider c = _blocker.AddComponent<BoxCollider>();
		c.size = Vector3.one;
		c.center = Vector3.zero;
				
		// Passing false only disables the Fader component; the blocker object itself stays active.
		EnableBgFade (false);

		//
		// Transition Blocker
		//
		
		_transitionblocker = new GameObject("transitionBlocker");
		EB.Util.Parent(uiPanel, _transitionblocker);
		// -500 is the depth an eleventh stacked popup would reach (10 × 50).
		_transitionblocker.transform.localPosition = new Vector3(0f, 0f, -500f);
		_transitionblocker.layer = gameObject.layer;
		
		Vector2 dim = this.UiDimensions;

		BoxCollider c2 = _transitionblocker.AddComponent<BoxCollider>();
		// The collider is sized to the UI dimensions computed above.
		c2.size = new Vector3(dim.x, dim.y, 1f);
		c2.center = Vector3.zero;
		
		// Starts disabled; FadeIn and FadeOut turn it on, and EnableTransitionBlocker turns it off
		// again.
		_transitionblocker.collider.enabled = false;
		
		//predef overlays
		loginActivity = ScreenManager.Instance.AddOverlayScreen("LoginActivity");


		//
		// Foreground BG
		//
		
		GameObject rootNGUIGO = GameObject.Find("UI Root (2D)");
		// This camera is only used to toggle multi-touch, so EnableMultiTouch checks it for null.
		cam = EB.Util.GetObjectExactMatch(rootNGUIGO, "Camera").GetComponent<UICamera>();
		
		GameObject ngui = EB.Util.GetObjectExactMatch(this.gameObject, "Camera");
		rootCam = ngui.GetComponent<Camera>();
		// The clear flags are saved so ResetCameraClearFlags can restore them after
		// SetCameraClearFlags.
		originalClearFlags = rootCam.clearFlags;

		EB.Debug.Log("LOADING FOREGROUND!");
		GameObject prefab = Resources.Load("UI/ForegroundBg") as GameObject;
		GameObject tex2d = NGUITools.AddChild(uiPanel, prefab) as GameObject;
		// The foreground goes at -600 and the nibbles at -610, both past the transition blocker at
		// -500.
		tex2d.transform.localPosition = new Vector3(0f, 0f, -600f);
		tex2d.transform.localScale = new Vector3(2048f, 1f, 2048f);
		tex2d.transform.localEulerAngles = new Vector3(0f, 90f, 90f);
		
		tex2d.layer = gameObject.layer;		
		BoxCollider bg_col = tex2d.AddComponent<BoxCollider>();
		bg_col.size = new Vector3(dim.x, dim.y, 1f);
		bg_col.center = Vector3.zero;

		foregroundBg = tex2d.GetComponent<Foreground>();
		
		//Nibbles
		EB.Debug.Log("LOADING FOREGROUND!");
		GameObject prefab3 = Resources.Load("UI/Nibbles") as GameObject;
		nibbles = NGUITools.AddChild(uiPanel, prefab3) as GameObject;
		nibbles.transform.localPosition = new Vector3(0f, 0f, -610f);
		nibbles.layer = gameObject.layer;
		// The nibbles start hidden and multi-touch starts off.
		EnableNibbles(false);
		EnableMultiTouch(false);
	}

	public void EnableMultiTouch( bool enable )
	{
		if( cam != null )
		{
			cam.allowMultiTouch = enable;
		}
	}

	public void EnableNibbles( bool enable )
	{
		NGUITools.SetActive(nibbles , enable);
	}

	public void SetCameraClearFlags(CameraClearFlags ccf, Color color)
	{
		rootCam.clearFlags = ccf;
		rootCam.backgroundColor = color;
	}
	
	public void ResetCameraClearFlags()
	{
		rootCam.clearFlags = originalClearFlags;
	}
	
	IEnumerator Start()
	{
		// Moves the manager root to (1000, 1000, 1000) on its first Start.
		transform.position = new Vector3(1000f, 1000f, 1000f);
		
		DontDestroyOnLoad(this.gameObject);
		
		yield break;
	}
	
	public EB.Collections.Stack<PopupInfo> GetPopupStack()
	{
		return _popups;
	}

	/// <summary>
	/// The transition blocker is left enabled; callers must turn it off with
	/// EnableTransitionBlocker(false).
	/// </summary>
	public void FadeIn(Foreground.fadeInCallback fb)
	{
		EnableTransitionBlocker(true);
		foregroundBg.FadeIn(fb);
	}
	
	/// <summary>
	/// Also enables the transition blocker and hides the nibbles before fading the foreground.
	/// </summary>
	public void FadeOut(Foreground.fadeOutCallback fb = null)
	{
		EnableTransitionBlocker(true);
		EnableNibbles(false);
		foregroundBg.FadeOut(fb);
	}

	
	public void EnableBgFade(bool state)
	{
		EB.Debug.Log("ENABLING BG "+state);
		
		// Only a true value activates the blocker object; false just disables the fader, so the
		// collider stays in place.
		if( state == true )
		{
			NGUITools.SetActive(_blocker, state);
		}
	
		fader.Enable(state);
	}
	
	/// <summary>
	/// The first call finds or loads the screen, keeps it across scene loads and sends
	/// OnOpenScreen. Later calls with the same name return the stored object without resending it.
	/// </summary>
	public GameObject AddOverlayScreen(string name)
	{
		if( _overlays.ContainsKey(name) == false )
		{
			GameObject g = FindPopup(name);
			_overlays[name] = g;
			
			DontDestroyOnLoad(g);
			g.BroadcastMessage("OnOpenScreen", SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			EB.Debug.Log("SCREEN ALREADY OPEN ( OVERLAY ) "+name);
		}
		
		return _overlays[name];
	}
	
	public void RemoveOverlayScreen(string name)
	{
		EB.Debug.Log("REMOVING OVERLAY SCREN "+name);
		foreach( string key in _overlays.Keys )
		{
			EB.Debug.Log("KEYS = "+key);
			
			if( key == name )
			{
				GameObject go = _overlays[key];
				
				go.transform.parent = null;
				Destroy(go);
				
				// The break below is required: removing from the dictionary while its Keys are
				// being enumerated makes the next MoveNext throw.
				_overlays.Remove(key);
				
				if( !EB.Assets.Unload("UI/"+name))
				{
					EB.Debug.Log("COULD NOT FIND OVERLAYS SCREEN ASSET TO REMOVE!?!?"+name);
				}
				
				break;
			}
		}	
	}
	
	/// <summary>
	/// FindPopup runs even when the name is already stored, so the panel lookup is what gets
	/// returned; OnOpenScreen is sent only on the first add.
	/// </summary>
	public GameObject AddPersistentScreen(string name)
	{	
		GameObject g = FindPopup(name);

		if( _persistent.ContainsKey(name) == false )
		{
			_persistent[name] = g;
			g.BroadcastMessage("OnOpenScreen", SendMessageOptions.DontRequireReceiver);
		}
		else
		{
			EB.Debug.Log("SCREEN ALREADY OPEN ( PERSISTENT ) "+name);
		}

		return g;
	}
		
	public void RmvPersistentScreen(string name)
	{	
		EB.Debug.Log("REMOVING PERSISTENT SCREN "+name);
		EB.Debug.Log("PERSISTENT COUNT = "+_persistent.Count);
		foreach( string key in _persistent.Keys )
		{
			EB.Debug.Log("KEYS = "+key);
			
			if( key == name )
			{
				// RemovePersistentAsset changes the dictionary, so the loop must break immediately
				// afterwards.
				RemovePersistentAsset(key);
				break;
			}
		}	
	}
	
	
	/// <summary>
	/// s must be a stored key, because the dictionary indexer throws KeyNotFoundException
	/// otherwise.
	/// </summary>
	public void RemovePersistentAsset(string s)
	{
		GameObject go = _persistent[s];
		
		go.transform.parent = null;
		Destroy(go);
		
		_persistent.Remove(s);
		
		if( !EB.Assets.Unload("UI/"+s))
		{
			EB.Debug.Log("COULD NOT FIND PERSISTENT SCREEN ASSET TO REMOVE!?!?"+s);
		}
	}
	
	
	public void ClearPersistentScreens()
	{
		// The keys are copied first so that RemovePersistentAsset can modify _persistent without
		// breaking the enumeration.
		List<string> keys = new List<string>();
		foreach( string key in _persistent.Keys )
		{
			keys.Add(key);
		}
		
		for( int i = 0; i < keys.Count; i++ )
		{
			RemovePersistentAsset(keys[i]);
		}
		
		_persistent.Clear();
	}
	
	public GameObject GetPersistentScreen(string name)
	{
		GameObject ret = null;

		if( _persistent.TryGetValue(name, out ret) )
		{
			return ret;
		}

		return null;
	}

	
	public GameObject GetOverlayScreen(string name)
	{
		GameObject ret = null;

		if (_overlays.TryGetValue(name, out ret))
		{
			return ret;
		}
		
		return null;
	}

	public void Confirmation(bool showClose, string title, string desc, string buttonLeft, string buttonRight, EB.Action<ConfirmationDialogUI.ButtonIds> callback = null, bool showTransition = true)
	{
		GameObject go;
		// Both dialog prefabs open over the current popup with their own fader and receive
		// OnOpenPopup.
		if( showTransition )
		{
			go = OpenPopup("ConfirmationDialogUI", true, true, false, true);
		}
		else
		{
			go = OpenPopup("ConfirmationDialogTransitionlessUI", true, true, false, true);
		}
		ConfirmationDialogUI ui = EB.Util.FindComponent<ConfirmationDialogUI>(go);
		ui.SetParameters(showClose, desc, title, buttonLeft, buttonRight);
		ui.callback = callback;
	}
	
	public void BlockingUI(string title, string text)
	{
		BlockingUI ui = OpenPopup ("BlockingUI", true, true, false,true).GetComponent<BlockingUI>();
		ui.SetText(title,text);
	}
	
	/// <summary>
	/// Returns null when the prefab is missing. The clone is renamed to the prefab name, dropping
	/// Unity's "(Clone)" suffix, so later exact-name lookups in FindPopup find it.
	/// </summary>
	private GameObject AddPopup(GameObject prefab)
	{
		if (prefab == null) 
		{
			return null;
		}
	
		GameObject go = GameObject.Instantiate(prefab) as GameObject;
	
		go.transform.parent = uiPanel.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localScale = Vector3.one;
		go.name = prefab.name;

		DontDestroyOnLoad(go);		

		return go;
	}
	
	public bool CanOpenQueuePopup()
	{
		if( _popups.Count > 0 )
		{
			return false;
		}
		
		return true;
	}
	
	/// <summary>
	/// Update later opens this entry with OpenPopup's default arguments, so only the name is read.
	/// </summary>
	public PopupInfo QueuePopup(string name)
	{
		PopupInfo info = new PopupInfo();
		info.name = name;
		
		_queuedPopups.Enqueue(info);
		
		return info;
	}
	
	/// <summary>
	/// An existing panel child with this exact name is reused, so opening a name already on the
	/// stack pushes a second entry that shares the same object.
	/// </summary>
	public GameObject FindPopup(string name)
	{
		if( uiPanel != null )
		{	
			GameObject g = EB.Util.GetObjectExactMatch(uiPanel, name);
			if( g == null )
			{
				GameObject prefab = EB.Assets.Load("UI/"+name) as GameObject;
				g = AddPopup(prefab);
			}
			
			return g;
		}
		
		return null;
	}
		
	/// <summary>
	/// Removes the first matching entry from anywhere in the stack without refocusing,
	/// repositioning the blocker or changing the fader.
	/// </summary>
	public bool RemovePopup(string name)
	{	
		for (int i = 0; i < _popups.Count; i++)
		{
			if (name == _popups[i].name) 
			{
				DestroyPopup(_popups[i]);
				_popups.RemoveAt(i);
				return true;
			}
		}
		return false;
	}
	
	public void ShowError(string text, EB.Action callback)
	{
		// The error UI opens over the current popup with a fader. The game is unpaused, the
		// foreground fades out (which enables the transition blocker), and every loading-screen
		// reference is dropped.
		GameObject go = OpenPopup("ErrorUI", true, true,false, true);
		if (go != null)
		{
			if (LevelData.Instance != null && LevelData.Instance.PauseGame)
				LevelData.Instance.PauseGame = false;
			go.GetComponent<ErrorUI>().ShowError(text, callback);
			ScreenManager.Instance.FadeOut(null);
			ForceHideLoadingScreen();
		}
	}
	
	public GameObject OpenPopup(string name, bool showPrevious = false, bool showFader = false, bool showPreviousFader = false, bool callOpenPopup = true)
	{
		EB.Debug.Log("OPEN POPUP "+name);
		GameObject go = FindPopup(name);
		if( go != null )
		{	
			// With showPrevious false, the old top gets OnHover(false) and is relayered if active;
			// ClosePopup later treats a layer-0 popup as one that must be reopened.
			if( showPrevious == false && _popups.Count > 0 )
			{
				GameObject previousPopup = _popups.Peek().popupObj;
				if( previousPopup != null )
				{
					previousPopup.BroadcastMessage("OnHover", false, SendMessageOptions.DontRequireReceiver);
					
					//move to a pause layer!
					if( previousPopup.active == true )
						EB.Util.SetLayerRecursive(previousPopup, 0, LayerMask.NameToLayer("GUI"));
				}
			}
			
			Vector3 pos = go.transform.localPosition;
			// Uses the count before the push, so the first popup sits at z 0 and the second at
			// -50.
			pos.z = -ScreenManager.ZDepthPerLayer * _popups.Count;
			go.transform.localPosition = pos;
		
			PopupInfo info = new PopupInfo();
			info.name = name;
			info.popupObj = go;
			info.fader = showFader;
			info.showPrevious = showPrevious;
			info.faderPrevious = showPreviousFader;
			_popups.Push(info);
			// Runs after the push so that it reads the new top's fader flags.
			PositionBlocker();

			// The fader is only switched on here; ClosePopup and CloseAllPopups switch it off.
			if( showFader )
				EnableBgFade(true);

			
			Camera cam = NGUITools.FindCameraForLayer(gameObject.layer);
			// Make sure all uiAnchor's have been set up
			UIAnchor [] anchors = go.GetComponentsInChildren<UIAnchor>();

			foreach (UIAnchor anchor in anchors)
			{
				anchor.uiCamera = cam;
			}
			
			UIStretch [] stretches = go.GetComponentsInChildren<UIStretch>();
			
			foreach (UIStretch stretch in stretches)
			{
				stretch.uiCamera = cam;
			}

			// Reopening from ClosePopup passes false, so OnOpenPopup is skipped, but OnFocusPopup
			// is always sent.
			if (callOpenPopup)
			{
				go.BroadcastMessage("OnOpenPopup", SendMessageOptions.DontRequireReceiver);
			}
			
			go.BroadcastMessage("OnFocusPopup", SendMessageOptions.DontRequireReceiver);

		}
		else
		{
			EB.Debug.LogError("Failed to open popup " + name);
		}
		
		return go;
	}
	
	public bool GetTransitionBlockerState()
	{
		return _transitionblocker.collider.enabled;
	}
	
	public void EnableTransitionBlocker(bool bEnable)
	{
		_transitionblocker.collider.enabled = bEnable;
	}
	
	/// <summary>
	/// With 3 popups and a top that has fader set, depth is -100 and the blocker goes to -95. If
	/// only faderPrevious is set, depth is -50 and the blocker goes to -45, behind the second
	/// popup. In any other case, including an empty stack, the blocker stays where it was.
	/// </summary>
	private void PositionBlocker()
	{
		if( _popups.Count > 0 )
		{
			if( _popups.Peek().fader == true )
			{
				float depth = -ScreenManager.ZDepthPerLayer * (_popups.Count - 1);
				_blocker.transform.localPosition = new Vector3(0f, 0f, depth + ZDepthFader);
			}
			else if( _popups.Count > 1 )
			{
				if( _popups.Peek().faderPrevious == true )
				{
					float depth = -ScreenManager.ZDepthPerLayer * (_popups.Count - 2);
					_blocker.transform.localPosition = new Vector3(0f, 0f, depth + ZDepthFader);
				}	
			}
		}
	}
	
	
	
	/// <summary>
	/// Screens that have any enabled collider are put 5 units past the blocker's z, the opposite
	/// side from the popup it fades.
	/// </summary>
	private void PositionPersistentScreens()
	{
		foreach( GameObject go in _persistent.Values )
		{
			if( HasActiveCollider(go) )
			{
				go.transform.localPosition = new Vector3(go.transform.localPosition.x, go.transform.localPosition.y, _blocker.transform.localPosition.z-ZDepthFader);
			}
		}
	}
	
	private bool HasActiveCollider(GameObject gameObject)
	{
		Collider[] cols = gameObject.GetComponentsInChildren<Collider>();
		foreach( Collider c in cols )
		{
			if( c.enabled == true )
			{
				return true;
			}
		}
		
		return false;
	}
	
	public bool PopupOpen
	{
		get { return _popups.Count > 0; }
	}
	
	/// <summary>
	/// Does nothing unless the hub state is Complete. The stoken is written into the caller's own
	/// query table, and the URL is the endpoint URL, then uri, then "?" and the stringified query.
	/// </summary>
	public void OpenWebView(string uri, Hashtable query)
	{		
		if( EB.Sparx.Hub.Instance.State == EB.Sparx.HubState.Complete )
		{
			// Just encode the user's current stoken along.
			query["stoken"] = EB.Sparx.Hub.Instance.ApiEndPoint.GetData("stoken");
			
			string url = EB.Sparx.Hub.Instance.ApiEndPoint.Url + uri + "?" + EB.QueryString.Stringify(query);
			
			Application.OpenURL(url);
		}		
	}
	
	
	private void DestroyPopup(PopupInfo info)
	{
		GameObject popup = info.popupObj;
		if ( popup != null ) 
		{
			popup.BroadcastMessage("OnClosePopup", SendMessageOptions.DontRequireReceiver);
			popup.transform.parent = null;
			GameObject.Destroy(popup);
		}
		
		// The asset is unloaded only when no stack entry with this name remains.
		if( GetPopup(info.name) == null )
			EB.Assets.Unload("UI/"+info.name);
	}
	
	/// <summary>
	/// After popping, a new top on layer 0 was hidden by OpenPopup. It is popped and reopened so it
	/// regains its depth, blocker position and OnFocusPopup; any other top just gets OnFocusPopup.
	/// The fader then follows the new top's fader flag.
	/// </summary>
	public void ClosePopup()
	{
		// only remove the popup if it exists
		if (_popups.Count > 0)
		{
			DestroyPopup(_popups.Pop());
		}
		
		if( _popups.Count > 0 )
		{
			PopupInfo info = _popups.Peek();
			if( info.popupObj.layer == 0 )
			{
				_popups.Pop();
				EB.Util.SetLayerRecursive(info.popupObj, gameObject.layer, 0);
				OpenPopup(info.name, info.showPrevious, info.fader, false);
			}
			else
			{
				info.popupObj.BroadcastMessage("OnFocusPopup", SendMessageOptions.DontRequireReceiver);
			}
		}

		PositionBlocker();		
		
		if( _popups.Count > 0 )
		{
			EnableBgFade(_popups.Peek().fader);
		}
		else
		{
			EnableBgFade(false);
		}
	}
	
	/// <summary>
	/// If the name is not on the stack, everything is closed and it is opened fresh with default
	/// arguments. Otherwise popups are closed from the top until it is on top.
	/// </summary>
	public void PopTo(string name)
	{
		if( GetPopup(name) == null )
		{
			CloseAllPopups();
			OpenPopup(name);
			return;
		}
		
		while( _popups.Count > 0 )
		{
			if( name == _popups.Peek().name )
			{
				return;
			}
			
			ClosePopup();
		}
	}
	
	/// <summary>
	/// PositionBlocker with an empty stack leaves the blocker where it last was.
	/// </summary>
	public void CloseAllPopups()
	{
		while (_popups.Count > 0)
		{
			DestroyPopup(_popups.Pop());
		}
		
		EnableBgFade(false);

		PositionBlocker();
	}

	/// <summary>
	/// Returns the object of the first entry whose name matches.
	/// </summary>
	public GameObject GetPopup(string name)
	{
		for( int i = 0; i < _popups.Count; i++ )
		{
			if( _popups[i].name == name ) 
			{
				return _popups[i].popupObj;
			}
		}
		
		return null;
	}

	/// <summary>
	/// Closes popups from the top down to and including the named one; an unknown name changes
	/// nothing.
	/// </summary>
	public void ClosePopup(string name)
	{
		if( GetPopup(name) == null )
		{
			return;
		}
				
		while( _popups.Count > 0 )
		{
			PopupInfo info = _popups.Peek();
			ClosePopup();
			if( info.name == name && _popups.Count > 0 )
			{
				PopupInfo temp = _popups.Peek();
				if( temp.popupObj && temp.popupObj.layer == 0 )
				{
					EB.Util.SetLayerRecursive(temp.popupObj, gameObject.layer);
					OpenPopup(temp.name, temp.showPrevious, temp.fader, false );
				}
				break;
			}
		}
	}
	
	/// <summary>
	/// Queued popups open one after another, each one waiting until every open popup has closed.
	/// </summary>
	void Update()
	{
		if( _queuedPopups.Count > 0 && CanOpenQueuePopup() )
		{
			PopupInfo info = _queuedPopups.Dequeue();
			OpenPopup(info.name);
		}
		
		ProcessInput();
	}
	
	void OnDrawGizmos()
	{
		// Needs a UIRoot on this object and draws a 4:3 box of its manual height in the editor.
		int height = GetComponent<UIRoot>().manualHeight;
		float width = height*4f/3f;
		Gizmos.DrawWireCube(transform.position, new Vector3( width, height, 0.1f) );
	}
	
	public bool IsLoadingScreenUp
	{
		get
		{
			return _loadingScreen != null;  
		}
	}
	
	/// <summary>
	/// One stack entry. fader puts the blocker behind this popup, faderPrevious puts it behind the
	/// popup below, and showPrevious false hides the popup below while this one is open.
	/// </summary>
	public class PopupInfo
	{
		public string name;
		public GameObject popupObj;
		public bool fader;
		public bool faderPrevious;
		public bool showPrevious;
		
		public override string ToString()
		{
			return string.Format ("{0} {1} {2}", name, showPrevious, fader);
		}
	}
	
	/// <summary>
	/// Each call adds a reference, but the screen is created only while none is up, so the name is
	/// ignored until it is hidden. Two shows and one hide leave the screen up.
	/// </summary>
	public GameObject ShowLoadingScreen(string loadScreen = null)
	{
		string loadscreen = "LoadingScreenUI";
		if (!string.IsNullOrEmpty(loadScreen))
		{
			loadscreen = loadScreen;
		}
		
		_loadingScreenRef++;
		
		if( _loadingScreen == null )
		{
			_loadingScreen = FindPopup(loadscreen);
		}
		
		return _loadingScreen;
	}
	
	/// <summary>
	/// Calls HideLoadingScreen until the count is zero; if the count is already zero, nothing
	/// happens.
	/// </summary>
	public void ForceHideLoadingScreen()
	{
		while( _loadingScreenRef > 0 )
		{
			HideLoadingScreen();
		}
	}
	
	public void HideLoadingScreen()
	{
		// When the count reaches zero, the screen is destroyed, the count is clamped at 0 and the
		// top popup gets OnLoadingScreenClosed.
		_loadingScreenRef--;
		if( _loadingScreenRef <= 0 )
		{
			GameObject.Destroy(_loadingScreen);
			_loadingScreen = null;
			_loadingScreenRef = 0;
			
			if (_popups.Count > 0)
			{
				PopupInfo popupInfo = _popups.Peek();
				if (popupInfo != null)
				{
					popupInfo.popupObj.BroadcastMessage("OnLoadingScreenClosed", SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}
		
	public void DisplayPopupStack()
	{
		// Logs the frame number and then each entry's index, name, showPrevious and fader.
		string stack = string.Format ("[{0}] PopupStack changed to:\n", Time.frameCount);
		for (int i = 0; i < _popups.Count; i++) {
			stack += string.Format ("[{0,2}] ", i);
			stack += _popups[i].ToString () + "\n";
		}
		Debug.Log (stack);
	}
	
	private void ProcessInput()
	{	
		// Unity reports the Android back button as Escape.
		if( Input.GetKeyDown(KeyCode.Escape) )
		{
			if( _OSBackButtonEnabled == false && Profile.Instance != null && EB.Sparx.Hub.Instance != null )
			{
				// The flag latches to true once the title screen is cleared and either the "mp"
				// tutorial is done or the hub state is NotTried.
				_OSBackButtonEnabled = _TitleScreenCleared && (Profile.Instance.IsTutorialDone("mp") || EB.Sparx.Hub.Instance.State == EB.Sparx.HubState.NotTried);
			}
			
			if( _OSBackButtonEnabled == true )
			{
				bool handled = false;
				// While the transition blocker is on, the top popup gets no OnBack and the key
				// falls through to GameHUD.
				if( _transitionblocker.collider.enabled == false )
				{
					if( _popups.Count > 0 ) 
					{
						PopupInfo popupInfo = _popups.Peek();
						if( popupInfo != null )
						{
							popupInfo.popupObj.BroadcastMessage("OnBack", gameObject, SendMessageOptions.DontRequireReceiver);
							handled = true;
						}
					}
				}
			
				if( !handled && GameHUD.Instance != null ) 
				{
					GameHUD.Instance.gameObject.BroadcastMessage("OnBack", gameObject, SendMessageOptions.DontRequireReceiver);
				}
			}
		}
	}
	
	public void SetOSBackButtonEnabled()
	{
		_OSBackButtonEnabled = true;
	}
	
	public void SetTitleScreenCleared()
	{
		_TitleScreenCleared = true;
	}
}
