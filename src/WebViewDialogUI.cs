using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using EB;
using EB.Sparx;

public class WebViewDialogUI : PopupScript
{
	private GameObject _callbacks;
	static private Dictionary<string, int> sl;

  protected override void OnAwake()
  {
    base.OnAwake();
    // A separate root object, not a child of this dialog. OnDestroy removes it along with the
    // dialog.
    this._callbacks = new GameObject("webview_callbacks", new Type[] { typeof(WebViewCallbacks) });
    this._callbacks.GetComponent<WebViewCallbacks>().parent = this;
  }

  private void CloseWebView()
  {
		// Asks the current activity to close the native popup; failure is only logged. Every close
		// path calls this, whether or not a page was opened.
		AndroidJavaClass jcUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		if (null != jcUnityPlayer)
		{
			AndroidJavaObject joUnityPlayer = jcUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			if (null != joUnityPlayer)
			{
				bool opened = joUnityPlayer.Call<bool>("WebViewPopupClose");
					if (opened)
					{
						EB.Debug.Log("!*!*!*WebViewClose: Success");
					}
					else
					{
						EB.Debug.LogError("!*!*!*WebViewClose Failed - WebViewClose returned false. Check FacebookIAP stream for more info");
					}
			}
			else
			{
				EB.Debug.LogError("!*!*!*WebViewClose Init: Failed - Could not get the currentActivity");
			}
		}
		else
		{
			EB.Debug.LogError("!*!*!*WebViewClose Init: Failed - com.unity3d.player.UnityPlayer lookup failed");
		}

  }

	// if app is paused, WebView needs to close
  private void OnApplicationPause(bool pause)
  {
		if (pause)
		{
			OnClose();
		}
	}

	// If we destroy dialog, WebView needs to close
	private void OnDestroy()
	{
		// The native view is closed before the callbacks object is removed.
		CloseWebView();
		if (this._callbacks != null)
		{
			Destroy(this._callbacks);
		}
	}

	//  Not really hover, but used to click close button on WebView

  private void OnHover()
  {
	  CloseWebView();
  }

  protected override void OnClose()
  {
	  base.OnClose();
	  // base.OnClose runs first, then the native view is closed.
	  CloseWebView();
  }

  public void OpenUrl(string title, string uri, System.Collections.Hashtable query)
  {
    UIRoot parent = NGUITools.FindInParents<UIRoot>(gameObject);
    Transform t = EB.Util.GetObject(gameObject, "InnerBackground", true).transform;
    Vector3 scale = t.localScale;
    Vector3 pos = t.localPosition;
    float height = parent.manualHeight;
    // The UI root keeps a fixed height, so the width in UI units follows the screen's aspect
    // ratio.
    float width = height * ((float)Screen.width / (float)Screen.height);

    // Convert ui size and position to go from 0 - 1 (opengl style)
    Vector2 size = new Vector2(scale.x / width, scale.y / height);
    // The background's scale serves as its size in UI units. With manualHeight 640 on a 960x640
    // screen, a 480x320 background at the origin gives size (0.5, 0.5) and position (0.25, 0.25).
    Vector2 position = new Vector2((0.5f - (size.x * 0.5f)) - (pos.x / width), (0.5f - (size.y * 0.5f)) - (pos.y / height));

    // A table passed in is written to and gains stoken, width and height.
    query = query != null ? query : new System.Collections.Hashtable();
    query["stoken"] = Hub.Instance.ApiEndPoint.GetData("stoken");
    query["width"] = size.x;
    query["height"] = size.y;

    // uri is appended straight onto the endpoint URL.
    string url = Hub.Instance.ApiEndPoint.Url + uri + "?" + QueryString.Stringify(query);

    // If we were passed in a title, set the popup ui title to it.
    if (!String.IsNullOrEmpty(title))
    {
      UIUtils.SetLabelContents(gameObject, "LabelPopupTitle", title);
    }

    // See if we can get access to the plugin code (some devices don't support this functionality)
    AndroidJavaClass jcUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
    if (null != jcUnityPlayer)
    {
      AndroidJavaObject joUnityPlayer = jcUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
      if (null != joUnityPlayer)
      {
        // The plugin needs a url to go to, the size of the corners of the app, and the size and position of the web view popup widget
        bool opened = joUnityPlayer.Call<bool>("WebViewPopup", url, 1024, position.x, position.y, size.x, size.y);
        if(opened)
        {
          UnityEngine.Debug.Log("!*!*!*WebViewPopup: Success");
        }
        else
        {
           UnityEngine.Debug.LogError("!*!*!*WebViewPopup Failed - WebViewPopup returned false. Check FacebookIAP stream for more info");
        }
      }
      else
      {
	      UnityEngine.Debug.LogError("!*!*!*WebViewPopup Init: Failed - Could not get the currentActivity");
      }
    }
    else
    {
      UnityEngine.Debug.LogError("!*!*!*WebViewPopup Init: Failed - com.unity3d.player.UnityPlayer lookup failed");
    }
  }


	/// <summary>
	/// Takes a position and size already in 0 to 1 units, and uses url as is, with no endpoint,
	/// token or title.
	/// </summary>
	public static void TestOpenUrl(string title, string url, Vector2 pt, Vector2 size)
	{
		// See if we can get access to the plugin code (some devices don't support this functionality)
		AndroidJavaClass jcUnityPlayer = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
		if (null != jcUnityPlayer)
		{
			AndroidJavaObject joUnityPlayer = jcUnityPlayer.GetStatic<AndroidJavaObject>("currentActivity");
			if (null != joUnityPlayer)
			{
				// The plugin needs a url to go to, the size of the corners of the app, and the size and position of the web view popup widget
				bool opened = joUnityPlayer.Call<bool>("WebViewPopup", url, 1024, pt.x, pt.y, size.x, size.y);
				if (opened)
				{
					UnityEngine.Debug.Log("!*!*!*WebViewPopup: Success");
				}
				else
				{
					UnityEngine.Debug.LogError("!*!*!*WebViewPopup Failed - WebViewPopup returned false. Check FacebookIAP stream for more info");
				}
			}
			else
			{
				UnityEngine.Debug.LogError("!*!*!*WebViewPopup Init: Failed - Could not get the currentActivity");
			}
		}
		else
		{
			UnityEngine.Debug.LogError("!*!*!*WebViewPopup Init: Failed - com.unity3d.player.UnityPlayer lookup failed");
		}
	}

  public void OnLoad()
  {
    UnityEngine.Debug.LogError("OnLoad");
    // Once the page has loaded, this dialog's hierarchy moves to the "loading_nibbles" layer.
    Util.SetLayerRecursive(this.gameObject, "loading_nibbles", 0);
  }

  public void OnUrl(string url)
  {
      UnityEngine.Debug.LogError("OnUrl:"+url);
      EB.Uri uri = new EB.Uri(url);
      string path = uri.Path;
      Hashtable query = EB.QueryString.Parse(uri.Query);

      // The current popup closes for any path, including ones not matched below.
      ScreenManager.Instance.ClosePopup();
      // Paths match case-insensitively. Missing query values fall back to an empty name and 0, so
      // prev and fader default to off.
      switch (path.ToLower())
      {
        case "/popup":
          {
            string name = EB.Dot.String("name", query, string.Empty);
            int fader = EB.Dot.Integer("fader", query, 0);
            int prev = EB.Dot.Integer("prev", query, 0);
            ScreenManager.Instance.OpenPopup(name, (prev != 0), (fader != 0));
            break;
          }
        case "/parts":
          {
            GameObject go = ScreenManager.Instance.OpenPopup("MyRobotUI", false, false);
            MyRobotUI com = go.GetComponent<MyRobotUI>();
            com.showOwned = false;
            break;
          }
        case "/weapons":
          {
            GameObject go = ScreenManager.Instance.OpenPopup("StoreWeaponUI", false, false);
            StoreWeaponUI com = Util.FindComponent<StoreWeaponUI>(go);
            com.startInStore = true;
            break;
          }
        case "/boosts":
          {
            // Opens the same popup as /weapons but leaves startInStore unset.
            GameObject go = ScreenManager.Instance.OpenPopup("StoreWeaponUI", false, false);
            break;
          }
        case "/web":
          {
            int page = EB.Dot.Integer("page", query, 0);
            HomeUI.OpenWebPage((HomeUI.PageType)page, false);
            break;
          }
      }
  }
}
