/*
 * Plays a timed slideshow of cinematic panels with subtitles, then closes itself. Each
 * CinematicParams entry is one step: Refresh loads that entry's image from the "championship" base
 * URL, schedules a fade-out of the panel and sets the localized subtitle. Update moves
 * _currentImage on once durationToNext seconds have passed since the step began. Exit runs after
 * the last entry, on Escape or on a click, and the goToNext flag lets it act only once: it fades
 * the screen, then stops coroutines and closes the popup.
 */
using UnityEngine;
using Time = UnityEngine.Time;
using System;
using System.Collections;
using System.Collections.Generic;
using EB;

public class CampaignFirstCinematic : MonoBehaviour {
	
	[System.Serializable]
	public class CinematicParams {
		public GameObject   Panel;
		public string       AssetName;
		public string       Label;
		public float		durationToNext;
		public float		durationToFade;
	}
	
	public List<CinematicParams>	_parameters = new List<CinematicParams>();
	
	private float					timer;
	private int						_currentImage;
	private UITexture				image;
	private TextureFade				fader;
	private UILabel					Label;
	private string					imagePath;
	
	private bool					goToNext = true;
	
	#region Unity Events
	private void Awake ()
	{
		Label = gameObject.GetObjectExactMatch("Label_Subtitle1").GetComponent<UILabel>();
		Label.text = string.Empty;
		
		if(ScreenManager.Instance.GetPopup("ConfirmationDialogUI") != null)
		{
			ScreenManager.Instance.ClosePopup("ConfirmationDialogUI");
		}
	}
	
	private void OnOpenPopup()
	{
		// With no entries there is nothing to show, so the popup exits at once rather than letting
		// Refresh index an empty list.
		if(_parameters.Count > 0)
		{
			Refresh();
			ScreenManager.Instance.FadeOut(null);
		}
		else
		{
			Exit ();
		}
	}
	#endregion

	#region Functions
	private void Refresh()
	{
		timer = Time.time;
				
		if(_parameters[_currentImage].AssetName != string.Empty )
		{
			image = _parameters[_currentImage].Panel.FindComponent<UITexture>();
			fader = _parameters[_currentImage].Panel.FindComponent<TextureFade>();
			
			imagePath = "cinematics/" + _parameters[_currentImage].AssetName;
			
			// Clears whatever texture this step's panel still holds before the new download fills
			// it.
			ReleaseTexture();
			
			// The fade starts now but waits durationToFade seconds; e.g. with 3 for fade and 5 for
			// next, the image starts fading at about 3 s. At 2 alpha per second, a full fade takes
			// about half a second, so the image is gone before the step ends at 5 s.
			StartCoroutine(FadeOut(_parameters[_currentImage].durationToFade, image));
			
			LoadTexture(imagePath);
		}

		if(_parameters[_currentImage].Label != string.Empty )
		{
			Label.text = EB.Localizer.GetString(_parameters[_currentImage].Label);
		}
	}
	
	private IEnumerator FadeOut(float time, UITexture tex) 
	{
		yield return new WaitForSeconds(time);
		
		while(tex.alpha > 0)
		{
			tex.alpha -= 2.0f * Time.deltaTime;
			
			yield return null;
		}
		
		tex.alpha = 0f;
		
		if(tex != null) 
		{
			Destroy(tex.mainTexture);
			tex.mainTexture = null;
			tex.enabled = false;
		}
	}
	
	private void LoadTexture(string imagePath)
	{
		string url = EB.Loader.GetBaseURL("championship") + imagePath + ".jpg";
		
		StartCoroutine(DoLoadTexure(url));
	}
	
    private IEnumerator DoLoadTexure(string url)
    {
        WWW resource = new WWW(url);
        yield return resource;
		
		OnTextureLoaded(resource.texture);
	}

	public void OnTextureLoaded(Texture2D t)
    {
        if(image != null && t != null)
        {
            image.mainTexture = t;
            image.enabled = true;
			fader.SetTexture(image);
        }
    }
	
	private void ReleaseTexture()
	{
		if(image != null)
		{
			Destroy (image.mainTexture);
			image.mainTexture = null;
			image.enabled = false;
		}
	}
	
	private void Update ()
	{
		if(goToNext)
		{
			if(Time.time - timer >= _parameters[_currentImage].durationToNext)
			{
				_currentImage++;
						
				if(_currentImage >= _parameters.Count)
				{					
					Exit();
				}
				else
				{
					Refresh();
				}
			}
		}
		
		if(Input.GetKeyDown(KeyCode.Escape))
		{
			Exit ();
		}
	}
	
	private void OnClick()
	{
		Exit ();
	}
	
	private void Exit()
	{
		if (goToNext)
		{
			goToNext = false;
			
			ScreenManager.Instance.FadeIn(
				delegate
				{
					StopAllCoroutines();
				
					StoryManager.Instance.isStoryPlaying = false;
					
					ScreenManager.Instance.ClosePopup();
				});
		}
	}
	#endregion
}
