/*
 * Shows a seven-day reward track as a popup and lets the player collect one offer at a time.
 * OnAwake finds the child widgets, loads the player's head icon and sorts the "Week" anchors.
 * OnStart then creates seven DailyOffersUIItem slots and fills them from DailyOffersDB through
 * LoadDailyOffers. The slot to collect next comes from Profile.Instance.DailyOffersCollected.
 * OnCollect grants the current slot and moves the cursor forward, and Update switches the Collect
 * button between ready and countdown states each frame. On close, every item is told to release
 * its assets, and the textures this popup loaded are released too.
 */
using UnityEngine;
using System.Collections.Generic;
using SmoothMoves;

public class DailyOffersUI : PopupScript
{
	public GameObject		itemPrefab;
	public GameObject		cacGridItemPrefab;

	/// <summary>
	/// Index of the slot to collect next, counted inside the current set of seven (0–6). It reaches
	/// 7 only after the last slot of the final set has been collected.
	/// </summary>
	int						m_idxCurrentOffer;

	GameObject				m_itemHolder;

	GameObject				m_collectButton;
	GameObject				m_collectLabelObj;
	UISlicedSprite			m_collectBackground;
	GameObject				m_collectInLabelObj;
	GameObject				m_collectTimerLabelObj;
	UILabel					m_collectTimerLabel;

	GameObject				m_robotHead;

	UISlider				m_progressBar;
	/// <summary>
	/// Node1..Node7 in the scene map to indexes 0..6, so node i lines up with item i and with
	/// getXPos(i).
	/// </summary>
	UISprite[]				m_progressNodes = new UISprite[7];

	/// <summary>
	/// Every texture path this popup asks the pool for is recorded here, so that ReleaseResources
	/// can hand each one back when the popup closes.
	/// </summary>
	List<string>			m_texturePaths = new List<string>();
	/// <summary>
	/// Sorted by name in OnAwake, so that anchor i shows cacMetadata[i] and is labelled as week
	/// i+1.
	/// </summary>
	List<GameObject>		cacAnchors = new List<GameObject>();
	List<CharacterDB.MetaData> cacMetadata = new List<CharacterDB.MetaData>();

	DailyOffersUIItem[]		m_items = new DailyOffersUIItem[7];

	Color					m_collectBackgroundActiveColor = new Color(102.0f / 255.0f, 1f, 0.0f);
	Color					m_collectBackgroundInactiveColor = Color.red;
	Color					m_progressNodeActiveColor = new Color(0.4f, 1f, 0.0f);
	Color					m_progressNodeInactiveColor = new Color(0.214f, 0.214f, 0.214f);

	public TextureAtlas		headAtlas;
	public string			headTextureName;
	public Vector3			headScale;
	
	public TextureAtlas 	faceAtlas;
	public string			faceTextureName;
	public Vector3 			faceScale;
	
	public Vector3			faceOffset;		// added to existing position of eye/mouth objects
	
	/// <summary>
	/// Text is treated as a localization key when it begins with "ID_"; otherwise it is shown as
	/// written.
	/// </summary>
	public string			tutorText;

	protected override void OnAwake()
	{
		base.OnAwake();

		m_collectButton = EB.Util.GetObjectExactMatch(gameObject, "ButtonCollect");

		m_itemHolder = EB.Util.GetObjectExactMatch(gameObject, "ItemHolder");

		m_collectLabelObj = EB.Util.GetObjectExactMatch(m_collectButton, "Collect");
		m_collectBackground = EB.Util.GetObjectExactMatch(m_collectButton, "Background").GetComponent<UISlicedSprite>();
		m_collectInLabelObj = EB.Util.GetObjectExactMatch(m_collectButton, "CollectIn");
		m_collectTimerLabelObj = EB.Util.GetObjectExactMatch(m_collectButton, "CollectInTimer");
		m_collectTimerLabel = m_collectTimerLabelObj.GetComponent<UILabel>();

		m_robotHead = EB.Util.GetObjectExactMatch(gameObject, "RobotHead");

		m_progressBar = EB.Util.GetObjectExactMatch(gameObject, "ProgressBar").GetComponent<UISlider>();
		GameObject progressNodesObj = EB.Util.GetObjectExactMatch(gameObject, "ProgressNodes");
		// idx runs from 1 to 7 to match the object names, and is stored at idx-1.
		for(int idx = 1; idx < 8; ++idx)
		{
			string strNodeObj = "Node" + idx;
			m_progressNodes[(idx - 1)] = EB.Util.GetObjectExactMatch(progressNodesObj, strNodeObj).GetComponent<UISprite>();
		}

		UITexture headTexture = m_robotHead.GetComponent<UITexture>();
		
		// The icon shows the head part in the local player's current recipe, or the default head
		// if the recipe's part has no metadata.
		int currentTeamIdx = CharacterManager.Instance.LocalPlayer.recipe.GetPart(CharacterDB.Category.kHead);
		CharacterDB.MetaData headData = CharacterDB.GetMetaDataOrDefault(currentTeamIdx, CharacterDB.Category.kHead);
		if( headData != null )
		{
			string headTexturePath = "cac_ui_parts/" + headData.cacTexturePath;
			m_texturePaths.Add( headTexturePath );
			TexturePoolManager.Instance.LoadTexture( headTexturePath, 
				EB.SafeAction.Wrap<Texture2D>(this, (Texture2D t) => 
				{ 
					headTexture.mainTexture = t;
					headTexture.transform.localScale = new Vector3(64, 64, 1.0f);
				}));
		}
		
		ButtonScript collectScript = m_collectButton.GetComponent<ButtonScript>();
		collectScript.onButtonClick += OnCollect;
		
		// get the prefab cac items and hook 'em up: 
		GameObject cacParts = EB.Util.GetObjectExactMatch(gameObject, "RobotParts");
		cacAnchors.AddRange( EB.Util.GetObjects(cacParts, "Week") );
		// Uses string comparison of names, so anchor order follows name order (for example "Week1"
		// < "Week2" < "Week3").
		cacAnchors.Sort(CompareAnchors);
	}
	
	public static int CompareAnchors(GameObject a1, GameObject a2)
	{
		return a1.name.CompareTo(a2.name);
	}

	protected override void OnStart()
	{
		base.OnStart();

		// The items must exist before LoadDailyOffers runs, because it writes into m_items[0..6].
		for(int idx = 0; idx < 7; ++idx)
		{
			GameObject newItem = Instantiate(itemPrefab) as GameObject;
			newItem.transform.parent = m_itemHolder.transform;
			newItem.name = itemPrefab.name + (idx+1);
			newItem.transform.localPosition = new Vector3(getXPos(idx), 60.0f, -5.0f);
			newItem.transform.localScale = Vector3.one;

			m_items[idx] = newItem.GetComponent<DailyOffersUIItem>();
		}
		
		LoadDailyOffers();
		// LoadCacItems must come before RefreshCacState, because RefreshCacState walks the
		// cacMetadata list that LoadCacItems fills.
		LoadCacItems();
		RefreshCacState();

		ScreenManager.Instance.FadeOut(null);
	}
	
	private void ReleaseResources()
	{
		foreach (string texturePath in m_texturePaths) {
			TexturePoolManager.Instance.ReleaseTexture( texturePath );
		}
	}

	/// <summary>
	/// Each item gives back its reward texture and prefab before this popup releases its own
	/// textures. The profile is then marked as having seen the offers.
	/// </summary>
	protected override void OnTransitionOutComplete()
	{
		for(int idx = 0; idx < 7; ++idx)
		{
			DailyOffersUIItem item = m_items[idx];
			item.OnClose();
		}

		ReleaseResources();

		Profile.Instance.DailyOffersSeen = true;
		base.OnTransitionOutComplete();
	}

	float getXPos(int idx)
	{
		// Slots are 142 units apart and centred on zero: idx 0 gives -426, idx 3 gives 0 and idx 6
		// gives 426.
		float xPos = -426 + (idx * 142);

		return xPos;
	}

	void LoadDailyOffers()
	{
		// For example, 9 offers collected gives slot 2 of the set that starts at DB index 7, so
		// the items get entries 7..13.
		m_idxCurrentOffer = Profile.Instance.DailyOffersCollected % 7;
		int idxOfferStart = (Profile.Instance.DailyOffersCollected / 7) * 7;

		for(int idxThis = 0; idxThis < 7; ++idxThis)
		{
			// idxOfferStart moves forward one entry per slot, so the seven items show consecutive
			// DB entries.
			DailyOffer.MetaData offerData = DailyOffersDB.GetItemAt(idxOfferStart);
			m_items[idxThis].itemMetadata = offerData;
			m_items[idxThis].RefreshFromMetadata();
			
			idxOfferStart++;
		}

		UpdateUIElementPositioning();
	}
	
	void LoadTutorialBot()
	{
		// Both atlases are required; if either is missing, nothing is built.
		if( faceAtlas == null || headAtlas == null)
		{
			EB.Debug.LogError("no head or face atlas specified, no cookie for you sir!");
			return;
		}
	
		if( !string.IsNullOrEmpty(headTextureName) )
		{
			// The atlas material is copied before its shader is swapped, so the shared atlas
			// material is left unchanged.
			Material headMaterial = new Material( headAtlas.material );
			headMaterial.shader = Shader.Find("Unlit/Transparent Colored");
			
			UITexture headTex = EB.Util.GetObjectExactMatch(gameObject, "HeadTex").GetComponent<UITexture>();
			headTex.material = headMaterial;
			
			string headTextureGUID = headAtlas.GetTextureGUIDFromName( headTextureName );
			// A negative index means the name was not found in the atlas; the UVs and scale are
			// then left as they were.
			int headTextureIdx = headAtlas.GetTextureIndex( headTextureGUID );
			if( headTextureIdx >= 0 )
			{
				Rect uvRect = headAtlas.uvs[headTextureIdx];
				headTex.uvRect = uvRect;
				
				// adjust scaling
				if( headScale != Vector3.zero )
					headTex.transform.localScale = headScale;
			}
			else
			{
				EB.Debug.LogError(string.Format("could not find texture '{0}' in head atlas '{1}'", headTextureName, headAtlas.name));
			}
		}
		
		if( !string.IsNullOrEmpty(faceTextureName) )
		{
			string faceTextureGUID = faceAtlas.GetTextureGUIDFromName( faceTextureName );
			int faceTextureIdx = faceAtlas.GetTextureIndex( faceTextureGUID );
			if( faceTextureIdx >= 0 )
			{
				Material faceMaterial = new Material( faceAtlas.material );
				faceMaterial.shader = Shader.Find("Unlit/Transparent Colored");
				
				UITexture faceTex = EB.Util.GetObjectExactMatch(gameObject, "FaceTex").GetComponent<UITexture>();
				faceTex.material = faceMaterial;
				
				Rect uvRect = faceAtlas.uvs[faceTextureIdx];
				faceTex.uvRect = uvRect;
				
				if( faceScale != Vector3.zero )
					faceTex.transform.localScale = faceScale;
								
				// The offset is added to the current position, so each call moves the face
				// further.
				faceTex.transform.localPosition = faceTex.transform.localPosition + faceOffset;
			}
			else
			{
				EB.Debug.LogError(string.Format("could not find texture '{0}' in face atlas '{1}'", faceTextureName, faceAtlas.name));
			}
		}
		
		GameObject tutorBotObj = EB.Util.GetObjectExactMatch(gameObject, "TutorBot");
		
		UILabel tutorLabel = EB.Util.GetObjectExactMatch(tutorBotObj, "Advice").GetComponent<UILabel>();
		if( tutorText.StartsWith("ID_") )
			tutorLabel.text = EB.Localizer.GetString(tutorText);
		else
			tutorLabel.text = tutorText;

		tutorLabel = EB.Util.GetObjectExactMatch(tutorBotObj, "CollectHeader").GetComponent<UILabel>();
		// Builds a two-colour NGUI markup line of the form "[colour]collectible: [colour]parts
		// name".
		tutorLabel.text = string.Format("[{0}]{1}: [{2}]{3}", NGUITools.EncodeColor(new Color(0.35f, 1.0f, 0.0f, 1.0f)), EB.Localizer.GetString("ID_UI_DAILYOFFERS_COLLECTIBLE")
			, NGUITools.EncodeColor(new Color(0.93f, 204.0f / 255.0f, 0.0f, 1.0f)), EB.Localizer.GetString("ID_UI_DAILYOFFERS_PARTSNAME"));
		
	}

	void LoadCacItems()
	{
		// The three fixed parts are shown in order legs, torso, head, for weeks 1 to 3.
		cacMetadata.Add( CharacterDB.GetMetaData( EB.Hash.StringHash("mechbot_legs_1") ));
		cacMetadata.Add( CharacterDB.GetMetaData( EB.Hash.StringHash("mechbot_torso_1") ));
		cacMetadata.Add( CharacterDB.GetMetaData( EB.Hash.StringHash("mechbot_head_1") ));

		for(int idx = 0; idx < cacMetadata.Count; ++idx)
		{
			// Needs at least as many "Week" anchors as there are parts (three).
			GameObject cacAnchor = cacAnchors[idx];
			UILabel weekLabel = cacAnchor.FindComponent<UILabel>();
			UITexture cacTexture = cacAnchor.FindComponent<UITexture>();
			
			string cacTexturePath = "cac_ui_parts/" + cacMetadata[idx].cacTexturePath;
			m_texturePaths.Add(cacTexturePath);
			TexturePoolManager.Instance.LoadTexture(cacTexturePath, EB.SafeAction.Wrap<Texture2D>(this, (Texture2D t) =>
			                                     {
														cacTexture.mainTexture = t;
														cacTexture.transform.localScale = new Vector3(128.0f, 128.0f, 1.0f);
													}));			
		}
	}

	void UpdateUIElementPositioning()
	{
		// position Collect button
		Vector3 currentButtonPos = m_collectButton.transform.localPosition;
		// The Collect button sits over the slot to collect next.
		currentButtonPos.x = getXPos(m_idxCurrentOffer);
		m_collectButton.transform.localPosition = currentButtonPos;

		// activate/deactivate Robot Head guy
		if( m_idxCurrentOffer > 0 )
		{
			m_robotHead.SetActive(true);
			Vector3 currentHeadPos = m_robotHead.transform.localPosition;
			currentHeadPos.x = getXPos(m_idxCurrentOffer - 1);
			m_robotHead.transform.localPosition = currentHeadPos;
		}
		else
		{
			m_robotHead.SetActive(false);
		}

		// update progress bar stuff
		m_progressBar.sliderValue = (Mathf.Max(0, m_idxCurrentOffer - 1) / 6.0f);

		// update our progress node icons
		for(int idx = 0; idx < 7; ++idx)
		{
			// Nodes before the cursor are lit, so after three collections nodes 0–2 are green.
			m_progressNodes[idx].color = m_idxCurrentOffer > idx ? m_progressNodeActiveColor : m_progressNodeInactiveColor;
			
			// keep our wrench icon white
			if( idx == 6 )
				m_progressNodes[idx].color = Color.white;
		}
	}

	public void OnCollect(GameObject caller)
	{
		// Clicks made before DailyOffersNextTime has passed are ignored.
		if(IsCollectible() == true)
		{
			// The item's OnCollect grants the reward and increments the profile's collected count
			// before the cursor moves.
			m_items[m_idxCurrentOffer].OnCollect();
			m_items[m_idxCurrentOffer].SetCurrentTarget(false);

			// move forward to our next offer - if we are 7 now that means move onto the next set
			m_idxCurrentOffer++;
			// At 7 the set is finished; the next set is loaded from the new profile count, so 7 or
			// 14 collected resets the cursor to 0 of the next week.
			if(m_idxCurrentOffer < 7)
			{
				m_items[m_idxCurrentOffer].SetCurrentTarget(true);
				UpdateUIElementPositioning();
			}
			else
			{
				// When 21 or more offers have been collected, no further set is loaded; the track
				// stays full and the Collect button is hidden.
				if( Profile.Instance.DailyOffersCollected < 21 )
				{
					LoadDailyOffers();
					RefreshCacState();
				}
				else
				{
					// With the cursor at 7, the head moves to slot 6 and every node is lit.
					UpdateUIElementPositioning();
					m_collectButton.SetActive(false);
				}
			}	

			// The profile is saved after every successful collect, including one that loads a new
			// set.
			Profile.Instance.Save();
		}
	}
	
	void RefreshCacState()
	{
		for(int idx = 0; idx < cacMetadata.Count; ++idx)
		{
			GameObject cacAnchor = cacAnchors[idx];
			UITexture cacTexture = cacAnchor.FindComponent<UITexture>();
			UILabel weekLabel = cacAnchor.FindComponent<UILabel>();
			// Owned parts are greyed and labelled as collected; the others show their week number.
			if( cacMetadata[idx].IsOwned )
			{
				weekLabel.text = EB.Localizer.GetString("ID_UI_DAILYOFFERS_COLLECTED");
				cacTexture.color = new Color(0.35f, 0.35f, 0.35f, 1.0f);
			}
			else
			{
				weekLabel.text = EB.Localizer.Format("ID_UI_DAILYOFFERS_WEEK", (idx + 1));
				cacTexture.color = Color.white;
			}
		}
	}
	
	bool IsCollectible()
	{
		// Collectible once the stored next time is at or before now.
		return Profile.Instance.DailyOffersNextTime <= EB.Time.Now;
	}

	void Update()
	{
		if(IsCollectible() == false)
		{
			m_collectLabelObj.SetActive(false);
			m_collectInLabelObj.SetActive(true);
			m_collectTimerLabelObj.SetActive(true);
			m_collectBackground.color = m_collectBackgroundInactiveColor;

			// Shows the remaining time until the next collect.
			m_collectTimerLabel.text = EB.Localizer.FormatTime(Profile.Instance.DailyOffersNextTime - EB.Time.Now, true);
		}
		else
		{
			m_collectLabelObj.SetActive(true);
			m_collectInLabelObj.SetActive(false);
			m_collectTimerLabelObj.SetActive(false);
			m_collectBackground.color = m_collectBackgroundActiveColor;
		}
	}
}
