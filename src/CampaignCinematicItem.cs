/*
 * Plays the story moments in the static _items list as a popup. Refresh loads the current moment's
 * image from a URL and starts AdvancePanel, which widens the panel's clip window one step at a
 * time while showing each step's localized text. Update moves to the next moment once the sum of
 * its step durations has passed. It closes the popup after the last moment, or at once on Escape
 * or a click. On close, a first-campaign run reopens the single-player popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[System.Serializable]
public class CampaignCinematic
{
	public string ImageAssetName;
	/// <summary>
	/// Each entry is one reveal step, with its hold time and optional text.
	/// </summary>
	public ImgParameters[] ImageParams=new ImgParameters[0];
	/// <summary>
	/// Refresh sets this to the sum of the step durations, and Update waits that long before
	/// advancing.
	/// </summary>
	internal float duration;
	[System.Serializable]
	public class ImgParameters
	{
		public float Duration;
		public string label;
		public bool isSubtitle;
	}
}

public class CampaignCinematicItem:MonoBehaviour
{
	UILabel label1;
	UILabel label2;
	UITexture image=null;
	UIPanel panel;
	public  static bool isFirstCampaignCinematic=false;
	
	int _CurrentStoryMoment=0;
	string imagePath;
	
	float timer = 0.0f;
	
	Vector4 origPanel;
	
	TextureFade fader;
	
	public static List<CampaignCinematic> _items = new List<CampaignCinematic>();
	
	void Awake()
	{
		// Disables the audio sources on SinglePlayerUI while the cinematic plays, and records the
		// panel's original clip range for the reveal.
		GameObject ChampionshipUI = GameObject.Find("SinglePlayerUI");
		
		if(ChampionshipUI != null)
		{
			AudioSource[] audios = ChampionshipUI.GetComponents<AudioSource>();
			
			foreach(AudioSource a in audios)
				a.enabled = false;
		}
		
		panel = EB.Util.GetObjectExactMatch(gameObject, "TextureHolder").GetComponent<UIPanel>();
		origPanel = panel.clipRange;
		
		fader = GetComponentInChildren<TextureFade>();
		
		image = EB.Util.GetObjectExactMatch(gameObject, "Image").GetComponent<UITexture>();
		label1 = EB.Util.GetObjectExactMatch(gameObject, "Label_Subtitle1").GetComponent<UILabel>();
		label2 = EB.Util.GetObjectExactMatch(gameObject, "Label_Subtitle2").GetComponent<UILabel>();
		label1.text = "";
		label2.text = "";
	}
	
	void OnOpenPopup()
	{
		Refresh();
	}
	
	IEnumerator AdvancePanel(float index)
	{
		label1.text = "";
		label2.text = "";
		
		while(true)
		{
			// A moment with no steps ends the coroutine at once.
			if(_items[_CurrentStoryMoment].ImageParams.Length>0)
			{
				if(_items[_CurrentStoryMoment].ImageParams[(int)index-1].label!="")
				{
					// Non-subtitle text goes to the first label and subtitles to the second; an
					// empty label keeps the previous text.
					if(!_items[_CurrentStoryMoment].ImageParams[(int)index-1].isSubtitle)
					{
						label1.text = EB.Localizer.GetString(_items[_CurrentStoryMoment].ImageParams[(int)index-1].label);
					}
					else
					{
						label2.text = EB.Localizer.GetString(_items[_CurrentStoryMoment].ImageParams[(int)index-1].label);
					}
				}
				// Index n of count steps reveals n/count of the width, and x moves left by half
				// the hidden width. With an original width of 800 and 4 steps, step 1 gives width
				// 200 and x -300.
				float percentage = index/ _items[_CurrentStoryMoment].ImageParams.Length;
				
				Vector4 clipRange = panel.clipRange;
				float newSize = origPanel.z * percentage;
				clipRange.z = newSize;
				clipRange.x = (newSize - origPanel.z) / 2;
				panel.clipRange = clipRange;
				
				yield return new WaitForSeconds(_items[_CurrentStoryMoment].ImageParams[(int)index-1].Duration);
				
				index++;
			
				
				
			}else
				yield break;
		}
	}
	
	void Update()
	{
		if(Time.time-timer >=_items[_CurrentStoryMoment].duration )
		{
			_CurrentStoryMoment++;
			if(_CurrentStoryMoment >= _items.Count)
			{
				Exit();
			}
			else 
			{
				Refresh();
			}
		}
		
		if( Input.GetKeyDown(KeyCode.Escape) )
		{
			Exit();
		}
	}
		
	void Refresh()
	{
		// Stopping by name matches the name-based StartCoroutine below; Unity only stops
		// coroutines by string when they were started with a string.
		StopCoroutine("AdvancePanel");
		timer = Time.time;
	
		// Only moments with an image name get a new texture, a recomputed duration and a restarted
		// reveal.
		if(_items[_CurrentStoryMoment].ImageAssetName != "")
		{
			ReleaseTexture();
		
			float maxDur=0;
	
			for(int i=0; i<_items[_CurrentStoryMoment].ImageParams.Length; i++)
			{
				maxDur+=_items[_CurrentStoryMoment].ImageParams[i].Duration;
			}
		
			_items[_CurrentStoryMoment].duration=maxDur;
	
			imagePath = "cinematics/"+_items[_CurrentStoryMoment].ImageAssetName;
			LoadTexture(imagePath);
			
			StartCoroutine("AdvancePanel", 1);			
		}
	}
	
	void LoadTexture(string imagePath)
	{
        // Add platform based root path to the bare bones path given by the designers
        string url = EB.Loader.GetBaseURL("championship") + imagePath + ".jpg";

        StartCoroutine(DoLoadTexure(url));
    }
        
	IEnumerator DoLoadTexure(string url)
	{
		// Create a new WWW instance
		UnityEngine.WWW www = new UnityEngine.WWW(url);

		// Wait for operation to complete
		yield return www;
  
        OnTextureLoaded(www.texture);
    }
	
	public void OnTextureLoaded(Texture2D t)
	{
		if (image != null && t != null)
		{
			image.mainTexture = t;
			image.enabled = true;
			// Only the first moment's texture is handed to the fader.
			if (_CurrentStoryMoment == 0)
			{
				fader.SetTexture(image);
			}
		}
	}
	
	void ReleaseTexture()
	{
		if (image != null)
		{
			// The previous moment's texture is destroyed before the next one is downloaded.
			Destroy(image.mainTexture);
			image.mainTexture = null;
			image.enabled = false;
		}
	}
	
	void OnClick()
	{
		Exit();
	}
	
	void Exit()
	{
		StopAllCoroutines();

		StoryManager.Instance.isStoryPlaying=false;
		
		ScreenManager.Instance.ClosePopup();
	}
	
	void OnClosePopup()
	{	
		if(isFirstCampaignCinematic)
		{
			
			isFirstCampaignCinematic = false;
			EB.Debug.Log("WOOOT!!!!");
			
			ScreenManager.Instance.OpenPopup("SinglePlayerUI", false, false, false, true);
		}	
	}
}
