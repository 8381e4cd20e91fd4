/*
 * Drives the level-up popup. On awake it fills the name and level labels, finds the grid and the
 * padlock animation, and adds a table helper that shows one item at a time. On start it lays out
 * up to four rewards for the level. On the first update it fills the grid with items the player
 * has not yet unlocked. Inventory reward icons load asynchronously and fill, in load order, the
 * texture slots collected during setup. Closing hands the back-to-lobby timer and a completion
 * flag to an open results popup before the base close runs, and both transitions fire sequence
 * events.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;

using EB.Sparx;

public class LevelUpUI : PopupScript
{
    /// <summary>
    /// Texture slots for inventory rewards, in the order their loads were requested;
    /// OnTextureLoaded walks this list with currentTextureIndex.
    /// </summary>
    private List<UITexture> weaponRewardsTextures = new List<UITexture>();
	
	/// <summary>
	/// Only read in Close, where it is copied to the results popup.
	/// </summary>
	public float BackToLobbyTimer { get; set; }
	
	bool isSP { get { return GameAttributes.GetMode(GameAttributes.GetValue(GameAttributes.AttributeType.Mode)) == GameAttributes.ModeType.SP; } }
	/// <summary>
	/// The panel's slots are Reward0 to Reward3; rewards beyond the fourth are not shown.
	/// </summary>
	const int maxRewards = 4;
	/// <summary>
	/// Guards the one-time grid fill in OnUpdate.
	/// </summary>
	bool initializedUiElements = false;
	UITexture image;
	int currentTextureIndex = 0;
	int unlockIndex = 0;
	
	public GameObject itemPrefab;

	TableHelperUI tableHelper;
	UIGrid grid;
	
	/// <summary>
	/// Set when a scroll press starts and cleared in OnUpdate once the mouse button is up, which
	/// also recenters the table.
	/// </summary>
	bool dragging;

    // lock animation
    SmoothMoves.BoneAnimation   boneAnim;
    ParticleSystem              unlockFx;
    bool                        isPlayingAnim = false;

	/// <summary>
	/// While true, OnUpdate returns without doing anything.
	/// </summary>
	bool _transitioningOut;
	
    protected override void OnAwake()
    {
        EB.UIUtils.SetLabelContents(gameObject, "LabelName", Hub.Instance.LoginManager.LocalUser.Name);
		string level = EB.Localizer.Format("ID_UI_LEVELUP_LEVEL", Profile.Instance.Level); 
        EB.UIUtils.SetLabelContents(gameObject, "LabelLevel", level);
		
		unlockIndex = 0;
		
		grid = EB.Util.GetObjectExactMatch(gameObject, "Grid").GetComponent<UIGrid>();
		
		tableHelper = gameObject.AddComponent<TableHelperUI>();
		tableHelper.SetMaxVisibleItems(1);
		tableHelper.SetDelta(1);

        // lock animation
        GameObject lockObj = EB.Util.GetObjectExactMatch(gameObject, "padlock_item");
        boneAnim = lockObj.GetComponentInChildren<SmoothMoves.BoneAnimation>();

        GameObject fxLock = EB.Util.GetObjectExactMatch(gameObject, "fx_padlock");
        unlockFx = fxLock.GetComponent<ParticleSystem>();
		
        isPlayingAnim = false;
		// OnClose ignores close requests while input is disabled.
		InputEnabled = true;
    }

    protected override void OnStart()
    {
        ScreenManager.Instance.AddPersistentScreen("BackgroundUI");
        base.OnStart();
		GameObject obj = EB.Util.GetObjectExactMatch(gameObject, "UnlocksPanel");
		SetupRewards(obj);
    }
	
    protected override void OnTransitionInComplete()
    {
        if (boneAnim != null)
        {
            // The padlock clip and the unlock particles start only after the popup has finished
            // transitioning in; each is skipped if its component was not found.
            boneAnim.Play("padlock_open_clamp");
            isPlayingAnim = true;
        }
		
		if(unlockFx != null) {
			unlockFx.Play();
		}

        EB.Sequence.Component.Activate(gameObject, "LevelUpUI", typeof(SequenceEvent_OnScreenOpened));

    }

	void OnTimerExpired()
	{
    	Game tmpGame = Hub.Instance.GameManager.Game;
	    // Only the host ends the game; every other client just closes the popup.
	    if (tmpGame != null && tmpGame.IsHost)
		{
			tmpGame.End();
		}
		
		ScreenManager.Instance.ClosePopup("LevelUpUI");
	}	
	
	protected override void OnUpdate()
	{
		if( _transitioningOut )
			return;
		
		if(dragging)
		{
			// Releasing the mouse button ends the drag and centers the table on the current item.
			if(!Input.GetMouseButton(0))
			{
				tableHelper.CenterOnCurrentItem();
				dragging = false;
			}
		}
		
		// The grid is filled on the first update rather than in awake or start, and only once.
		if(!initializedUiElements) {
			initializedUiElements = true;
			UpdateUnlockedItems();
			tableHelper.Reset();
		}

        // lock animation
        if (isPlayingAnim == true && boneAnim.isPlaying == false)
        {
            // The flag clears once the padlock clip stops playing.
            isPlayingAnim = false;
        }
	}
	
	public void OnScrollDrag(GameObject caller, bool pressed) {
		if(pressed)
		{
			dragging = true;
		}
	}
	
	//Callbacks
    protected override void OnClose()
    {
        // Close requests are dropped while input is disabled.
        if (InputEnabled == false) { return; }

        Close();     
    }	
	
	void Close()
	{
		// If we are coming from the ResultsUI, we need to set some variables here.
		GameObject obj = ScreenManager.Instance.GetPopup("ResultsUI");
		if(obj != null)
		{
			ResultsUI results = obj.GetComponent<ResultsUI>();
			if(results != null)
			{
				results.BackToLobbyTimer = BackToLobbyTimer;
        		results.LevelUpComplete = true;
    		}
		}
        // The base close runs after the results popup has been updated.
        base.OnClose();
	}

	void UpdateUnlockedItems()
	{
		tableHelper.Clear();
		
		// Of the items returned for the profile level, only those not yet unlocked and not hidden
		// become grid entries.
		List<InventoryDB.MetaData> allItemsUpToMyLevel = InventoryDB.GetUnlockedItems( Profile.Instance.Level );
		int i = 0;
		int newUnlocks = 0;
		for(int ndx=0; ndx<allItemsUpToMyLevel.Count; ndx++)
		{
			if( UnlocksManager.Instance.IsUnlocked(allItemsUpToMyLevel[ndx].name) == false && allItemsUpToMyLevel[ndx].IsHidden == false )
			{
				// Each entry is parented to the grid, and the drag-panel contents let it respond
				// to scroll drags.
				GameObject go = NGUITools.AddChild(grid.gameObject, itemPrefab);
				go.AddComponent<UIDragPanelContents>();
				
				// UPDATE LABELS
				LevelUpUnlockUiItem item = EB.Util.FindComponent<LevelUpUnlockUiItem>(go);
				tableHelper.AddItem(go);			
				
				InventoryDB.MetaData metaData = allItemsUpToMyLevel[ndx];
                
				item.SetItemName( metaData.friendlyName );
				item.SetTexturePath( metaData.uiTexturePath );
				newUnlocks++;
			}
			i++;
		}
		
		EB.Debug.Log("LevelUpUI > UpdateUnlockedItems > newUnlocks: "+newUnlocks);
		
		// With no new unlocks, the bottom transition section is hidden.
		if(newUnlocks < 1) {
			GameObject TransitionBottom = EB.Util.GetObjectExactMatch(gameObject, "PopupTransitionBottom");
			TransitionBottom.SetActive(false);
		}

		tableHelper.Reset();
	}
	
	void SetupRewards(GameObject panel)
	{
		int rewardTier = Profile.Instance.Level;

		// Rewards come from Levels[level - 2], floored at 0: level 5 reads index 3, while levels 1
		// and 2 both read index 0.
		int index = Mathf.Max(0, rewardTier - 2);
		
		Tuning.LevelInfo lvlInfo = Tuning.Instance.Levels[index];
		
		List<Tuning.LevelReward> levelList = new List<Tuning.LevelReward>(lvlInfo.Rewards);
		
		// this is to get rid of entries of type None in the Rewards list
		levelList.RemoveAll( delegate(Tuning.LevelReward obj) { return obj.type == Tuning.LevelRewardType.None; } );

		Tuning.LevelReward[] rewardsArray = levelList.ToArray();

		int i = 0;
		// i carries past this loop and ends as min(4, reward count); that value then decides which
		// dividers and slots get hidden.
		for(; i < Mathf.Min(maxRewards, rewardsArray.Length); i++) {
			GameObject obj = EB.Util.GetObjectExactMatch(panel, "Reward"+i);
			// A missing RewardN object is skipped but still counts toward i.
			if((bool)obj) {
				Tuning.LevelReward reward = rewardsArray[i];
				EB.UIUtils.SetLabelContents(obj, "Label", reward.quantity);
			
				switch(reward.type) {
				case Tuning.LevelRewardType.HardCurrency:
					UISprite hardCurrencySprite = EB.Util.GetObjectExactMatch(obj, "Sprite").GetComponent<UISprite>();
					hardCurrencySprite.spriteName = "currency_hard";
					break;
				case Tuning.LevelRewardType.SoftCurrency:
					UISprite softCurrencySprite = EB.Util.GetObjectExactMatch(obj, "Sprite").GetComponent<UISprite>();
					softCurrencySprite.spriteName = "currency_soft";
					break;
				case Tuning.LevelRewardType.SkillPoints:
					UISprite skillPointSprite = EB.Util.GetObjectExactMatch(obj, "Sprite").GetComponent<UISprite>();
					skillPointSprite.spriteName = "skill_points_token";
					break;
				case Tuning.LevelRewardType.Inventory:
					
					// first turn off the appropriate icon
					UISprite invSprite = EB.Util.GetObjectExactMatch(obj, "Sprite").GetComponent<UISprite>();
					invSprite.gameObject.SetActive(false);
                    GameObject labelObj = EB.Util.GetObjectExactMatch(obj, "Label");

                    // then center the label for the given object
                    Vector3 labelPos = labelObj.transform.localPosition;
                    // For inventory rewards the currency icon is hidden and the label is moved to
                    // x = 70 with a centered pivot.
                    labelPos.x = 70;
                    labelObj.transform.localPosition = labelPos;

                    UILabel rewardLabel = labelObj.GetComponent<UILabel>();
                    rewardLabel.pivot = UIWidget.Pivot.Center;
                        
					// The item is looked up by the hash of its trimmed reward name. On a match,
					// the slot's texture is queued and its load requested; otherwise an error is
					// logged and the slot gets no image.
					InventoryDB.MetaData md = InventoryDB.GetMetaData(EB.Hash.StringHash(reward.name.Trim()));
					// Holds the most recent inventory slot's texture; OnTextureLoaded only runs
					// when it is non-null.
					image = obj.GetComponentInChildren<UITexture>();
					if( md != null ) {
                        weaponRewardsTextures.Add(image);
                        TexturePoolManager.Instance.LoadTexture(md.uiTexturePath, OnTextureLoaded);
                    }
					else{
						EB.Debug.LogError(string.Format("BAD: Hashing with {0} did not result in a match in InventoryDB - IGNORING!", reward.name));
					}
					break;
				default:
					break;
				}
			}
		}
		
		// Dividers exist only on a panel named RewardPanel: with 3 rewards divider3 is hidden, and
		// with 1 reward dividers 1 to 3 are all hidden.
		if(panel.name == "RewardPanel")
		{
			if( i < 4 )
			{
				GameObject obj = EB.Util.GetObjectExactMatch(panel, "divider3");
				obj.SetActive(false);
			}

			if( i < 3 )
			{
				GameObject obj = EB.Util.GetObjectExactMatch(panel, "divider2");
				obj.SetActive(false);			
			}
			
			if( i < 2 )
			{
				GameObject obj = EB.Util.GetObjectExactMatch(panel, "divider1");			
				obj.SetActive(false);
			}
		}
		// then turn off the rest of the rewards
		for(; i < maxRewards; i++) {
			GameObject obj = EB.Util.GetObjectExactMatch(panel, "Reward"+i);
			if((bool)obj) {
				obj.SetActive(false);
			}
		};
	
		// When the level has no rewards other than None, the labels are cleared and the unlock
		// holder, buttons and divider are moved or hidden, each only if found.
		if(rewardsArray.Length == 0) {
			// no rewards - zero out the texts	
			EB.UIUtils.SetLabelContents(panel, "Label", string.Empty);
			
			GameObject unlockPanelHolder = EB.Util.GetObjectExactMatch(panel, "UnlockPanelHolder");
			if(unlockPanelHolder != null)
			{
				unlockPanelHolder.transform.localPosition = Vector3.zero;
			}
			
			GameObject buttonLeft = EB.Util.GetObjectExactMatch(panel, "ButtonLeft" );
			if(buttonLeft != null)
			{
				Vector3 buttonLoc = buttonLeft.transform.localPosition;
				buttonLoc.y = 20;
				buttonLeft.transform.localPosition = buttonLoc;
			}
			
			GameObject buttonRight = EB.Util.GetObjectExactMatch(panel, "ButtonRight" );
			if(buttonRight != null)
			{
				Vector3 buttonLoc = buttonRight.transform.localPosition;
				buttonLoc.y = 20;
				buttonRight.transform.localPosition = buttonLoc;
			}
			
			GameObject dividerLine = EB.Util.GetObjectExactMatch(panel, "dividerLine");
			if( dividerLine != null)
			{
				dividerLine.SetActive(false);
			}
			
		}
	}	

    public void OnTextureLoaded(Texture2D t)
    {
        if (image != null && t != null)
        {
            // Each completed load fills the next queued slot in request order, sized pixel-perfect
            // and then halved.
            weaponRewardsTextures[currentTextureIndex].mainTexture = t;
            	weaponRewardsTextures[currentTextureIndex].MakePixelPerfect(); 
            	weaponRewardsTextures[currentTextureIndex].transform.localScale *= 0.5f;
            currentTextureIndex++;
        }
    }

    //-----------------------------------------
    // INPUT ENABLE/DISABLE
    // ----------------------------------------
    bool InputEnabled { get; set; }
    
    void EnableInput(bool enable)
    {
        InputEnabled = enable;
    }	
	
    //-----------------------------------------
    // TRANSITION COMPLETE
    // ----------------------------------------
    protected override void OnTransitionOutComplete() 
    {
        base.OnTransitionOutComplete();

        // The closed-screen sequence event fires after the base transition-out completes.
        EB.Sequence.Component.Activate(gameObject, "LevelUpUI", typeof(SequenceEvent_OnScreenClosed));
    }	
	
}
