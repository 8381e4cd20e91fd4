/*
 * Receives messages from the native web view and passes load and URL events on to the parent
 * dialog, if one is set.
 */
using UnityEngine;
using EB;

public class WebViewCallbacks : MonoBehaviour
{

  public WebViewDialogUI parent;

  private void	OnLoad(string ignore)
  {
    UnityEngine.Debug.LogError("OnLoad");
		if (parent)
		{
			parent.OnLoad();
		}
	}

  private void OnUrl(string uri)
  {
      UnityEngine.Debug.LogError("OnUrl:"+uri);
		if (parent)
		{
			parent.OnUrl(uri);
		}
	}
}
