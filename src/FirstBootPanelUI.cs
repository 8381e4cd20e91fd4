using UnityEngine;

using SmoothMoves;

public class FirstBootPanelUI : PopupScript
{
	public EB.Action callback;
	public TextureAtlas headAtlas;
	public TextureAtlas faceAtlas;
	private TextureAtlas loadedFaceAtlas;

	protected override void OnAwake ()
	{
		// The face atlas comes from the prefab of default part 0. loadedFaceAtlas stays null when
		// that prefab has no CharacterData.
		CharacterDB.MetaData part = CharacterDB.GetDefaultPart(0);
		
		GameObject bodyPartPrefab = (EB.Assets.Load(part.assetPrefabPath) as GameObject);
		CharacterData cdata = bodyPartPrefab.GetComponent<CharacterData>();
		if(cdata != null)
		{
			loadedFaceAtlas = cdata.FaceAtlas;
		}
		
		base.OnAwake();
	}
	
	public void SetParameters (string description,string ButtonText,string headTexture,string faceTexture,bool showOk,Vector3 position,EBUI_Transition.TransitionTypes intro,EBUI_Transition.TransitionTypes outro)
	{
		GameObject panel = EB.Util.GetObjectExactMatch(gameObject,"Panel");
		// Vector3.zero means the panel keeps its prefab position.
		if(position != Vector3.zero)
		{
			panel.transform.localPosition = position;
		}
		GameObject popupTransition = EB.Util.GetObjectExactMatch(gameObject,"PopupTransition");
		
		EBUI_TransitionInfo transition = popupTransition.GetComponent<EBUI_TransitionInfo>();
		if(transition != null)
		{
			transition.transition_intro.transitionType = intro;
			transition.transition_outro.transitionType = outro;
		}
		
		GameObject okButton = EB.Util.GetObjectExactMatch(gameObject,"ButtonOK");
		EB.UIUtils.SetLabelContents(gameObject,"LabelDescription",description);
		
		if(showOk)
	    {
			NGUITools.SetActive(okButton, true);
	        EB.UIUtils.SetLabelContents(okButton, "LabelOk", ButtonText);
			// Every call adds OnOk to the button again.
			EB.Util.FindComponent<ButtonScript>(okButton).onButtonClick += OnOk;
	    }
	    else
	    {
			// Without an OK button, the panel's BoxCollider is also switched off when present.
			NGUITools.SetActive(okButton, false);
			if(panel != null)
			{
				BoxCollider boxCollider = panel.GetComponent<BoxCollider>();
				if(boxCollider != null)
				{
					boxCollider.enabled = false;
				}
			}
	    }
		// A null or empty name leaves this texture untouched.
		if(!string.IsNullOrEmpty(headTexture))
		{
			// The atlas material is copied, so changing the shader here leaves the shared atlas
			// material as it was.
			Material headmaterial = new Material(headAtlas.material);
			headmaterial.shader = Shader.Find("Unlit/Transparent Colored");
			UITexture itemTexture = EB.Util.GetObjectExactMatch(gameObject,"Texture").GetComponent<UITexture>();
			itemTexture.material = headmaterial;
			
			string textureGUID = headAtlas.GetTextureGUIDFromName(headTexture);			
			
			// The UV rect is found in two steps: texture name to GUID, then GUID to the index into
			// uvs.
			int tindex 		   = headAtlas.GetTextureIndex(textureGUID);
			Rect targetUVRect  = headAtlas.uvs[tindex];;							
			itemTexture.uvRect = targetUVRect;
		}
		
		if(!string.IsNullOrEmpty(faceTexture))
		{
			// This relies on loadedFaceAtlas having been set in OnAwake.
			Material facematerial = new Material(loadedFaceAtlas.material);
			facematerial.shader = Shader.Find("Unlit/Transparent Colored");
			UITexture itemTexture = EB.Util.GetObjectExactMatch(gameObject,"Texture2").GetComponent<UITexture>();
			itemTexture.material = facematerial;
			
			string textureGUID = loadedFaceAtlas.GetTextureGUIDFromName(faceTexture);			
			
			int tindex 		   = loadedFaceAtlas.GetTextureIndex(textureGUID);
			Rect targetUVRect  = loadedFaceAtlas.uvs[tindex];;				
			itemTexture.uvRect = targetUVRect;
		}
	}
	
	protected void OnOk(GameObject caller)
	{
		OnClose ();
	}
	
	/// <summary>
	/// Empty override: the base open behaviour does not run for this popup.
	/// </summary>
	protected override void HandleOpenPopup()
	{	
	}
	
	void	DoOpenPopup()
	{
		EBUI_TransitionManager.Instance.RunIntroTransitions(gameObject, EB.SafeAction.Wrap(this, OnTransitionInComplete));
	}
	
	// background brightness, tutorial box stuff
    protected override void OnTransitionInComplete ()
    {
		base.OnTransitionInComplete ();
		// The opened sequence event fires after the base transition-in handling.
		EB.Sequence.Component.Activate(gameObject, "FirstBootPanelUI", typeof(SequenceEvent_OnScreenOpened));
	}	
	
	// background brightness, tutorial box stuff
    protected override void OnTransitionOutComplete ()
    {
		base.OnTransitionOutComplete ();
		
		// A callback takes precedence. The parent screen is told only when there is none, and it
		// need not handle the message.
		if(callback != null)
		{
			callback();
		}
		else if(parentScreen)
		{
			parentScreen.SendMessage("OnConfirmationDialogUIClosed", SendMessageOptions.DontRequireReceiver);
		}
		
		// The closed sequence event fires last, after the callback or the parent message.
		EB.Sequence.Component.Activate(gameObject, "FirstBootPanelUI", typeof(SequenceEvent_OnScreenClosed));
	}
}
