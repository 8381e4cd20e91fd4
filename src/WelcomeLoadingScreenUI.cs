/*
 * Keeps the splash screen persistent and waits for the ad plugin before showing an interstitial
 * and fading out. CheckForContent repeatedly checks the expansion file until it is mounted, then
 * shows the loading text in upper case.
 */
using UnityEngine;
using System.Collections;

using EB;
using EB.Sparx;

public class WelcomeLoadingScreenUI : MonoBehaviour {
    
    void Awake() {
        ScreenManager.Instance.AddPersistentScreen("SplashUI");
    }

    IEnumerator Start() {
        // Yields one frame at a time until the plugin instance exists.
        while( ChartboostPlugin.Instance == null ) {
            yield return 1;
        }
        ChartboostPlugin.Instance.ShowInterstitial(string.Empty);
        ScreenManager.Instance.FadeOut(null);
    }

	public Coroutine CheckForContent(string baseUrl)
	{
		return StartCoroutine(DoCheckForContent(baseUrl));
	}
	
	void OnProgress(string text) 
	{
    UIUtils.SetLabelContents(gameObject, "LabelLoading", text.ToUpper() );
	}

	IEnumerator DoCheckForContent(string baseUrl)
	{
    EB.Debug.Log("check for content "+baseUrl);
		ObbManager manager = new ObbManager();
		while (!manager.IsMounted)
		{
			yield return manager.Check();
		}
		OnProgress("ID_UI_LOADING");
	}
}
