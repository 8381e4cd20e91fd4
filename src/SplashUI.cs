/*
 * Shows a localized splash logo. Start waits until the static Locale is set, then picks an image
 * path from it and downloads the image into the logoName child's UITexture. Assigning LogoT starts
 * a fade that Update runs by raising alpha from 0 to 1. For Japanese, a logoJapanese child gets a
 * second image and fades with the main logo.
 */
using UnityEngine;
using System.Collections;

public class SplashUI : MonoBehaviour
{
	public Material	TextureMat;

	private UITexture	_logoUITexture;
	private UITexture _logoJapaneseUITexture;

	private Transform	_logoT;
	private bool		_fadeIn;
	private float		_t;

	/// <summary>
	/// Static, so one assignment to Locale releases every instance's waiting Start.
	/// </summary>
	static EB.Language 	_locale;
	static bool			_localeSet;

	public static EB.Language Locale
	{
		get { return _locale;}
		set
		{
			_locale = value;
			_localeSet = true;
		}
	}

	// Use this for initialization
	IEnumerator Start ()
	{
		// Wait for the locale to be set…
		while(!_localeSet)
		{
			yield return new WaitForFixedUpdate();
		}

		EB.Debug.LogWarning("LOCALE " + Locale);
		// Assigning through the property resets _t to 0 and arms the fade in Update.
		LogoT = transform.FindChild("logoName");
		if(LogoT != null)
		{
			_logoUITexture = _logoT.GetComponent<UITexture>();
			EB.Debug.LogWarning("LogoUItex is " + _logoUITexture.mainTexture);

			// A locale suffix is added below and .png by LoadTexture, e.g. Korean gives
			// SplashText/blastron_korean.png under the ui base URL.
			string path = "SplashText/blastron_";

			// Select the correct localized image.
			switch (Locale)
			{
			 	case EB.Language.English:
			 		path += "english";
					break;
			 	case EB.Language.Korean:
			 		path +="korean";
			 		break;
			 	case EB.Language.ChineseSimplified:
			 		path +="chinese_simplified";
			 		break;
			 	case EB.Language.ChineseTraditional:
			 		path +="chinese_traditional";
			 		break;
			 	case EB.Language.Japanese:
					Transform logoJapanT = transform.FindChild("logoJapanese");
 					if(logoJapanT != null )	
					{	
						string japanesePath = path+"japanese";
						_logoJapaneseUITexture = logoJapanT.GetComponent<UITexture>();
						yield return StartCoroutine(LoadTexture(japanesePath, _logoJapaneseUITexture));
						logoJapanT.gameObject.SetActive(true);
					}
					// The main logo keeps the English image for Japanese, and the Japanese image
					// goes on the overlay.
					path += "english";
					break;
			 	default:
			 		path +="english";
			 		break;
			}

			// LoadTexture only starts the download, so this resumes at once and the logo is
			// activated before its texture arrives.
			yield return StartCoroutine(LoadTexture(path, _logoUITexture));
			LogoT.gameObject.SetActive(true);
		}
	}

	IEnumerator LoadTexture(string imagePath, UITexture texHolder)
	{
		string path = EB.Loader.GetBaseURL("ui") + imagePath+".png";
		StartCoroutine(DoLoadTexure(path, texHolder));
		yield break;
	}

	IEnumerator DoLoadTexure(string url, UITexture texHolder)
	{
		WWW www = new WWW(url);
		yield return www;
		StartCoroutine(OnTextureLoaded(www.texture, texHolder));
		yield break;
	}

	IEnumerator OnTextureLoaded(Texture2D t, UITexture texHolder)
	{
		// If the download yields no texture, the holder keeps its current texture.
		if(texHolder != null && t != null)
		{
			texHolder.mainTexture = t;
			texHolder.enabled = true;
		}
		yield break;
	}

	void ReleaseTexture(UITexture texHolder)
	{
		if(texHolder != null)
		{
			Destroy(texHolder.mainTexture);
			texHolder.mainTexture = null;
		}
	}

	// Update is called once per frame
	void Update ()
	{
		if(_fadeIn)
		{
			_logoUITexture.alpha = _t;
			if(_logoJapaneseUITexture != null)
			{
				_logoJapaneseUITexture.alpha = _t;
			}
			// Smoothed frame time makes the fade last about one second, e.g. roughly 60 frames at
			// 60 fps.
			_t += Time.smoothDeltaTime;
			if(_t >= 1.0f)
			{
				_fadeIn = false;
			}
		}
	}
	
	void OnDestroy()
	{
		if(TextureMat != null)
		{

			ReleaseTexture(_logoJapaneseUITexture);
			ReleaseTexture(_logoUITexture);
			// I think this is inside the resource materials, so we should Release it:		
			Resources.UnloadAsset(TextureMat.mainTexture);
		}
	}

	Transform LogoT
	{
		get 
		{
			return _logoT;
		}
		set
		{
			_logoT = value;
			_fadeIn = true;
			_t = 0.0f;
		}
	}
}
