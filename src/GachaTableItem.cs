using UnityEngine;
using System;
using System.Collections.Generic;
using EB;
using EB.Sparx;

/// <summary>
/// Drives one gacha table tile. SetData binds a GachaBox and a free-spin count, picks which of five
/// layouts to show, spawns the token, tints the tile and wires the buttons. A button click then
/// sets Selected, which blends the highlight colours and starts or stops the rotators.
/// </summary>
public class GachaTableItem : MonoBehaviour
{
	/// <summary>
	/// Each of these widgets is recoloured to Box.Tint by TintElements every time data is set.
	/// </summary>
	public List<UIWidget> tintableElements;
	/// <summary>
	/// GetCurrentTokenPrefab searches these by GameObject name against Box.Token.
	/// </summary>
	public List<GameObject> tokenPrefabs;
	/// <summary>
	/// Receives SetSelectedTable whenever Selected becomes anything other than Unselected; nothing
	/// is sent while this is null.
	/// </summary>
	public GachaUI gachaUI;
	/// <summary>
	/// These are the selected target colours. The unselected counterparts are read from the scene
	/// widgets in Awake.
	/// </summary>
	public Color highlightedTileBgColor;
	public Color highlightedInnerBgColor;
	public Color highlightedBgOverlayColor;
	public Color highlightedStarburstColor;

	/// <summary>
	/// When this is null, ShowActiveLayout shows only the inactive layout, and the other setup
	/// steps either return early or log an error.
	/// </summary>
	public EB.Sparx.GachaBox Box { get; private set; }

	private Selection _selected;
	
	private GameObject inactiveLayout;
	private GameObject lockedLayout;
	private GameObject singleButtonLayout;
	private GameObject dualButtonLayout;
	private GameObject diamondInactiveLayout;
	/// <summary>
	/// Holds whichever of the five layouts ShowActiveLayout found active. All later child lookups
	/// (token container, buttons, labels, starbursts) search under it.
	/// </summary>
	private GameObject activeLayout;
	
	/// <summary>
	/// Spawned into the active layout's TokenContainer; each LoadToken destroys it and creates a
	/// new one.
	/// </summary>
	private GameObject tokenInstance;
	private GameObject banner;
	private UIWidget tileBg;
	private LerpColorAnimation tileBgLerp;
	private UIWidget innerBg;
	private LerpColorAnimation innerBgLerp;
	private UIWidget bgOverlay;
	private LerpColorAnimation bgOverlayLerp;
	/// <summary>
	/// Filled from the active layout's Starbursts container by UpdateActiveDisplay. It stays null
	/// until then, which the Selected setter checks.
	/// </summary>
	private LerpColorAnimation[] starburstColorLerps;

	private GameObject hardCurrencyBtn;
	private ButtonScript hardBtnScript;
	private UISprite hardCurrencyBtnHighlight;
	private GameObject freeCurrencyBtn;
	private ButtonScript freeBtnScript;
	private GameObject softCurrencyBtn;
	private UISprite softCurrencyBtnHighlight;
	private ButtonScript softBtnScript;
	
	private RotateAtSpeed glowRotator;
	private RotateAtSpeed tokenRotator;

	private GameObject spinCounter;
	private UILabel spinCounterLabel;
	private UILabel multiplierLabel;
	private UIWidget freeBtnWidget;

	private UILabel bannerLabel;

	private GameObject diamondGraphicContainer;
	private GameObject diamondIconInstance;
	
	public enum Selection
	{
		SelectedHard,
		SelectedSoft,
		SelectedFree,
		Unselected
	}

	/// <summary>
	/// True only when there is at least one free spin and the count covers the box's token cost.
	/// For example, 2 spins against a cost of 3 gives false.
	/// </summary>
	public bool IsFree
	{
		get
		{
			return (int)numFreeSpins > 0 && (int)numFreeSpins >= Box.Tokens.Cost;
		}
	}

	/// <summary>
	/// Requires Box to be set; unlike the payment properties, it does not test Box for null.
	/// </summary>
	public bool IsLocked
	{
		get
		{
			return Profile.Instance.Level < Box.MinLevel;
		}
	}

	/// <summary>
	/// A cost of zero means the box cannot be paid in this currency. That hides the matching button
	/// and feeds the layout choice in ShowActiveLayout.
	/// </summary>
	public bool CanPaySoft
	{
		get
		{
			return Box != null && Box.SoftCurrency.Cost > 0;
		}
	}

	public bool CanPayHard
	{
		get
		{
			return Box != null && Box.HardCurrency.Cost > 0;
		}
	}

	/// <summary>
	/// Diamond boxes get their own inactive layout and a second, non-rotating copy of the token.
	/// </summary>
	public bool IsDiamond
	{
		get
		{
			return Box != null && Box.Token == "token_diamond";
		}
	}

	/// <summary>
	/// Black here means "not captured yet". The first UpdateActiveDisplay that finds the free
	/// button copies its art colour here, and SetInteractive restores that colour.
	/// </summary>
	private Color btnDefaultColor = Color.black;

	/// <summary>
	/// Gates all three click handlers and the enabled state of the buttons.
	/// </summary>
	private bool isInteractive = true;

	/// <summary>
	/// Setting this is the single entry point for selection visuals. It toggles rotation, notifies
	/// gachaUI, and blends the tile, inner background, overlay and starbursts toward highlighted or
	/// resting colours over the tuned blend time.
	/// </summary>
	public Selection Selected
	{
		get { return _selected; }
		set { 
			EB.Debug.Log("GachaTableItem > Selected > " + value);
			_selected = value;

			bool isSelected = (_selected != Selection.Unselected);
			
			// Any selection starts the glow and token spinning; Unselected stops them and resets
			// the token to its initial pose.
			Rotate(isSelected);

			if (isSelected && gachaUI != null)
				gachaUI.SetSelectedTable(this);

			// Each blend starts from the widget's current colour, so a change made mid-blend
			// continues from where the colour is instead of jumping.
			tileBgLerp.startPoint = tileBg.color;
			tileBgLerp.endPoint = isSelected ? highlightedTileBgColor : unhighlightedTileBgColor;
			tileBgLerp.animationDuration = Tuning.Instance.Gacha_Table_ColorBlendTime;
			tileBgLerp.BeginAnimation();

			innerBgLerp.startPoint = innerBg.color;
			innerBgLerp.endPoint = isSelected ? highlightedInnerBgColor : unhighlightedInnerBgColor;
			innerBgLerp.animationDuration = Tuning.Instance.Gacha_Table_ColorBlendTime;
			innerBgLerp.BeginAnimation();

			bgOverlayLerp.startPoint = bgOverlay.color;
			bgOverlayLerp.endPoint = isSelected ? highlightedBgOverlayColor : unhighlightedBgOverlayColor;
			bgOverlayLerp.animationDuration = Tuning.Instance.Gacha_Table_ColorBlendTime;
			bgOverlayLerp.BeginAnimation();

			if (starburstColorLerps != null && Box != null)
			{
				foreach (LerpColorAnimation lerp in starburstColorLerps)
				{
					lerp.startPoint = lerp.gameObject.GetComponent<UIWidget>().color;
					// Unselected starbursts return to the box tint rather than to a colour
					// captured in Awake.
					lerp.endPoint = isSelected ? highlightedStarburstColor : Box.Tint;
					lerp.animationDuration = Tuning.Instance.Gacha_Table_ColorBlendTime;
					lerp.BeginAnimation();
				}
			}

			// Highlights change only on selection, and SelectedFree turns both off. Deselecting
			// leaves them as they were until UpdateActiveDisplay clears them on the next SetData.
			if (isSelected)
			{
				if (softCurrencyBtnHighlight != null)
					softCurrencyBtnHighlight.enabled = (_selected == Selection.SelectedSoft);
				if (hardCurrencyBtnHighlight != null)
					hardCurrencyBtnHighlight.enabled = (_selected == Selection.SelectedHard);
			}
		}
	}

	/// <summary>
	/// The order matters. ShowActiveLayout must choose activeLayout before LoadToken and
	/// UpdateActiveDisplay search under it. UpdateActiveDisplay must follow LoadToken so it finds
	/// the new token's rotator. Selection is reset only after all of these references exist.
	/// </summary>
	public void SetData(EB.Sparx.GachaBox box, int freeSpins)
	{
		numFreeSpins = freeSpins;
		// The counter badge is hidden at zero free spins, but its label text is still updated.
		spinCounter.SetActive((int)numFreeSpins > 0);
		spinCounterLabel.text = numFreeSpins.ToString();

		this.Box = box;

		if (this.Box != null)
		{
			// The arrow id is built from the box index; for example, index 2 gives "gacha_spin_2".
			tutorialArrow.ReregisterArrow("gacha_spin_" + this.Box.Index);
		}

		ShowActiveLayout();
		LoadToken();
		TintElements();
		UpdateActiveDisplay();

		Selected = Selection.Unselected;
		SetInteractive(true);
	}

	/// <summary>
	/// Stores the flag and enables or disables whichever buttons have been wired. When disabled,
	/// the free button art also turns light grey (200/255 per channel); when enabled, it goes back
	/// to its captured default colour.
	/// </summary>
	public void SetInteractive(bool interactive)
	{
		isInteractive = interactive;

		if (hardBtnScript != null)
			hardBtnScript.SetEnabled(isInteractive);
		
		if (softBtnScript != null)
			softBtnScript.SetEnabled(isInteractive);

		if (freeBtnScript != null)
		{
			freeBtnScript.SetEnabled(isInteractive);
			var deselectedColor = new Color(200f / 255f, 200f / 255f, 200f / 255f);
			freeBtnWidget.color = isInteractive ? btnDefaultColor : deselectedColor;
		}
	}

	/// <summary>
	/// Animates the active layout's TokenContainer between zero and full scale over the tuned up or
	/// down time. The container is shown for the animation and stays active afterwards only when
	/// scaling up. completionCb runs once the animation completes.
	/// </summary>
	public void ScaleToken(bool scaleUp, EB.Action completionCb)
	{
		GameObject tokenContainer = Util.GetObjectExactMatch(activeLayout, "TokenContainer");
		LerpScaleAnimation lerp = Util.FindComponent<LerpScaleAnimation>(tokenContainer);
		lerp.animationDuration = scaleUp ? Tuning.Instance.Gacha_Token_ScaleUpTime : Tuning.Instance.Gacha_Token_ScaleDownTime;
		lerp.startPoint = scaleUp ? Vector3.zero : Vector3.one;
		lerp.endPoint = scaleUp ? Vector3.one : Vector3.zero;
		// Snapping to the start scale first makes the animation always begin at zero or one,
		// whatever scale an earlier call left.
		lerp.transform.localScale = lerp.startPoint;

		tokenContainer.SetActive(true);
		// The callback is declared before it is assigned so the lambda can unsubscribe itself,
		// making it fire once per call. SafeAction.Wrap ties it to this component.
		EB.Action callback = null;
		callback = SafeAction.Wrap(this, () => 
		{
			tokenContainer.SetActive(scaleUp);
			if (completionCb != null)
				completionCb();

			lerp.animationComplete -= callback;
		});
		lerp.animationComplete += callback;
		lerp.BeginAnimation();
	}

	/// <summary>
	/// Returns null when no prefab name equals Box.Token.
	/// </summary>
	public GameObject GetCurrentTokenPrefab()
	{
		GameObject prefab = tokenPrefabs.Find(delegate(GameObject item) 
		                               { 
											return item.name == Box.Token; 
										});
		
		return prefab;
	}

	/// <summary>
	/// Stops the spin and resets the token's rotation; HandlePostSpin restarts rotation afterwards.
	/// </summary>
	public void PrepareForSpin()
	{
		Rotate(false);
	}

	public void HandlePostSpin()
	{
		Rotate(true);
	}

	public GameObject GetTokenInstance()
	{
		return tokenInstance;
	}
	
	/// <summary>
	/// Caches children found by exact name. Each background widget's starting colour is recorded as
	/// its unhighlighted colour, which the Selected setter blends back to. This must run before
	/// SetData, which relies on these references.
	/// </summary>
	private void Awake()
	{
 		GameObject shared = Util.GetObjectExactMatch(gameObject, "Shared");
 		inactiveLayout = Util.GetObjectExactMatch(gameObject, "InactiveLayout");
 		singleButtonLayout = Util.GetObjectExactMatch(gameObject, "SingleButtonLayout");
 		dualButtonLayout = Util.GetObjectExactMatch(gameObject, "DualButtonLayout");
 		lockedLayout = Util.GetObjectExactMatch(gameObject, "LockedLayout");
 		diamondInactiveLayout = Util.GetObjectExactMatch(gameObject, "DiamondInactiveLayout");
 		
 		GameObject tileBgGo = Util.GetObjectExactMatch(shared, "TiledSprite");
 		UIWidget uiw = Util.FindComponent<UIWidget>(tileBgGo);
 		unhighlightedTileBgColor = uiw.color;
 		this.tileBg = uiw; 
 		tileBgLerp = Util.FindComponent<LerpColorAnimation>(tileBgGo);

 		GameObject innerBgGo = Util.GetObjectExactMatch(shared, "InnerBackground");
 		uiw = Util.FindComponent<UIWidget>(innerBgGo);
 		unhighlightedInnerBgColor = uiw.color;
 		this.innerBg = uiw;
 		innerBgLerp = Util.FindComponent<LerpColorAnimation>(innerBgGo);

 		GameObject bgOverlayGo = Util.GetObjectExactMatch(shared, "BackgroundOverlay");
 		uiw = Util.FindComponent<UIWidget>(bgOverlayGo);
 		unhighlightedBgOverlayColor = uiw.color;
 		this.bgOverlay = uiw;
 		bgOverlayLerp = Util.FindComponent<LerpColorAnimation>(bgOverlayGo);

 		spinCounter = Util.GetObjectExactMatch(shared, "Count");
 		spinCounterLabel = Util.FindComponent<UILabel>(spinCounter);

 		// The arrow is always taken from the single-button layout, whichever layout later becomes
 		// active.
 		tutorialArrow = Util.FindComponent<UITutorialArrow>(singleButtonLayout);

 		banner = Util.GetObjectExactMatch(shared, "Banner");
 		bannerLabel = Util.GetObjectExactMatch(banner, "String").GetComponent<UILabel>();
	}

	/// <summary>
	/// Runs every frame while selected and rotating, and only then reads the top of the popup
	/// stack.
	/// </summary>
	private void Update()
	{
		// Determine whether we are the top popup or not to either enable or block the spinning
		if (_selected != Selection.Unselected && isTokenRotating == true)
		{
			EB.Collections.Stack<ScreenManager.PopupInfo> popupStack = ScreenManager.Instance.GetPopupStack();
			ScreenManager.PopupInfo popupInfo = popupStack.Peek();
			
			// Keep spinning unless a fading popup other than the gacha UI is on top.
			bool enableSpinning = true;
			if(popupInfo.name != "GachaUI" && popupInfo.fader == true)
			{
				enableSpinning = false;
			}

			if (tokenRotator != null)
			{
				tokenRotator.enabled = enableSpinning;
				if(enableSpinning == false)
				{
					// A paused token snaps back to its initial rotation, matching what
					// Rotate(false) does.
					tokenRotator.transform.localRotation = initialTokenRotation;
				}
			}
			else
			{
				UnityEngine.Debug.LogError("[GachaTableItem::Update] tokenRotator should not be null at this point");
			}
		}
	}

	/// <summary>
	/// Replaces any previous token and diamond icon with fresh instances from the prefab that
	/// matches Box.Token.
	/// </summary>
	private void LoadToken()
	{
		if (Box == null)
			return;
		
		if (tokenInstance != null)
		{
			GameObject.Destroy(tokenInstance);
			tokenInstance = null;
		}

		if (diamondIconInstance != null)
		{
			GameObject.Destroy(diamondIconInstance);
			diamondIconInstance = null;
		}

		GameObject tokenContainer = Util.GetObjectExactMatch(activeLayout, "TokenContainer");
		if (tokenContainer != null)
		{
			GameObject prefab = GetCurrentTokenPrefab();
			if (prefab != null)
			{
				tokenInstance = NGUITools.AddChild(tokenContainer, prefab);
				// The prefab's own scale and rotation are copied onto the new child, and that
				// rotation is kept as the pose that Rotate and Update reset to.
				tokenInstance.transform.localScale = prefab.transform.localScale;
				tokenInstance.transform.localRotation = prefab.transform.localRotation;
				initialTokenRotation = tokenInstance.transform.localRotation;

				if (IsDiamond)
				{
					diamondGraphicContainer = Util.GetObjectExactMatch(activeLayout, "GraphicContainer");
					if (diamondGraphicContainer != null)
					{
						// A second instance of the same prefab goes into GraphicContainer with its
						// RotateAtSpeed disabled, so this copy stays still.
						diamondIconInstance = NGUITools.AddChild(diamondGraphicContainer, prefab);
						diamondIconInstance.transform.localScale = new Vector3(30f, 10.843f, 30f);
						diamondIconInstance.transform.localRotation = prefab.transform.localRotation;
						diamondIconInstance.GetComponent<RotateAtSpeed>().enabled = false;
					}
				}
			}
			else
			{
				EB.Debug.LogError("GachaTableItem > LoadToken > tokenPrefab not found for token: '" + Box.Token + "'");
			}
		}
	}

	private void TintElements()
	{
		if (Box == null)
			return;
		
		foreach (var element in tintableElements)
			element.color = Box.Tint;
	}

	/// <summary>
	/// Finds and wires the free, hard and soft buttons under activeLayout. The free button shows
	/// when IsFree; the other two show only when not free and their cost is above zero. For
	/// example, hard cost 50, soft cost 0 and no free spins shows only the hard button.
	/// </summary>
	private void UpdateActiveDisplay()
	{
		if (Box != null)
		{
			freeCurrencyBtn = Util.GetObjectExactMatch(activeLayout, "ButtonFree");
			if (freeCurrencyBtn != null)
			{
				freeCurrencyBtn.SetActive(IsFree);
				
				ButtonScript btnScript = Util.FindComponent<ButtonScript>(freeCurrencyBtn);
				btnScript.onButtonClick += delegate(GameObject go)
				{
					EB.Debug.Log("GachaTableItem > freeCurrencyBtn > click - isInteractive:" + isInteractive + " IsFree:" + IsFree);
					if (isInteractive && IsFree)
					{
						Selected = Selection.SelectedFree;
					}
				};
				freeBtnScript = btnScript;

				GameObject btnArt = Util.GetObjectExactMatch(freeBtnScript.gameObject, "BackgroundArt");
				freeBtnWidget = Util.FindComponent<UIWidget>(btnArt);
				if(btnDefaultColor == Color.black)
				{
					btnDefaultColor = freeBtnWidget.color;
				}
			}
			
			hardCurrencyBtn = Util.GetObjectExactMatch(activeLayout, "ButtonHard");
			if (hardCurrencyBtn != null)
			{
				hardCurrencyBtn.SetActive(!IsFree && CanPayHard);
				
				UILabel btnText = Util.FindComponent<UILabel>(hardCurrencyBtn);
				if (btnText != null)
				{
             // The button label shows the box's cost in this currency.
             UIUtils.AssignTextAndResize(btnText, Box.HardCurrency.Cost.ToString(), btnText.transform.localScale);
				}
				
				ButtonScript btnScript = Util.FindComponent<ButtonScript>(hardCurrencyBtn);
				btnScript.onButtonClick += delegate(GameObject go)
				{
					EB.Debug.Log("GachaTableItem > hardCurrencyBtn > click - isInteractive:" + isInteractive + " CanPayHard:" + CanPayHard);
					if (isInteractive && CanPayHard)
					{
						Selected = Selection.SelectedHard;
					}
				};
				hardBtnScript = btnScript;

				GameObject highlightGo = Util.GetObjectExactMatch(hardCurrencyBtn, "Highlight");
				if (highlightGo != null)
				{
					hardCurrencyBtnHighlight = highlightGo.GetComponent<UISprite>();
				}
			}
			
			softCurrencyBtn = Util.GetObjectExactMatch(activeLayout, "ButtonSoft");
			if (softCurrencyBtn != null)
			{
				softCurrencyBtn.SetActive(!IsFree && CanPaySoft);

				UILabel btnText = Util.FindComponent<UILabel>(softCurrencyBtn);
				if (btnText != null)
				{
					UIUtils.AssignTextAndResize(btnText, Box.SoftCurrency.Cost.ToString(), btnText.transform.localScale);
				}

				ButtonScript btnScript = Util.FindComponent<ButtonScript>(softCurrencyBtn);
				btnScript.onButtonClick += delegate(GameObject go)
				{
					EB.Debug.Log("GachaTableItem > softCurrencyBtn > click - isInteractive:" + isInteractive + " CanPaySoft:" + CanPaySoft);
					if (isInteractive && CanPaySoft)
					{
						Selected = Selection.SelectedSoft;
					}
				};
				softBtnScript = btnScript;

				GameObject highlightGo = Util.GetObjectExactMatch(softCurrencyBtn, "Highlight");
				if (highlightGo != null)
				{
					softCurrencyBtnHighlight = highlightGo.GetComponent<UISprite>();
				}
			}

			// Both highlights start off for the newly bound box.
			if (softCurrencyBtnHighlight != null)
				softCurrencyBtnHighlight.enabled = false;
			if (hardCurrencyBtnHighlight != null)
				hardCurrencyBtnHighlight.enabled = false;

			// The unlock text is filled only for locked boxes, with the box's minimum level as the
			// format argument.
			if (IsLocked)
			{
				GameObject itemUnlocksAt = Util.GetObjectExactMatch(activeLayout, "ItemUnlocksAt");
				UILabel itemUnlocksAtLabel = Util.FindComponent<UILabel>(itemUnlocksAt);
				itemUnlocksAtLabel.text = Localizer.Format("ID_UI_GACHA_UNLOCKS_AT", Box.MinLevel);
			}

			GameObject nameGO = Util.GetObjectExactMatch(activeLayout, "ItemName");
			UIUtils.SetLabelContents(nameGO, Box.LocalizedDisplayName(Setup.Locale));
			
			string multiplierText = Localizer.Format("ID_UI_GACHA_MULTIPLIER", Box.Multiplier);
			if(multiplierLabel != null)
			{
				// Resizes against the scale captured in ShowActiveLayout rather than the label's
				// current scale.
				UIUtils.AssignTextAndResize(multiplierLabel, multiplierText, defaultMultiplierLabelSize);
			}
			// A banner appears only on unlocked boxes that have one; its "BG" parts take the box's
			// banner colour.
			if (!IsLocked && Box.HasBanner)
			{
				banner.SetActive(true);
				bannerLabel.text = Box.LocalizedBannerText(Setup.Locale);
				UIUtils.ApplyTints(banner, "BG", Box.BannerColor);
			}
			else
			{
				banner.SetActive(false);
			}

			GameObject starburstContainer = Util.GetObjectExactMatch(activeLayout, "Starbursts");
			starburstColorLerps = Util.FindAllComponents<LerpColorAnimation>(starburstContainer);

			GameObject glowRotatorContainer = Util.GetObjectExactMatch(starburstContainer, "TokenStarburstRotator");
			glowRotator = Util.FindComponent<RotateAtSpeed>(glowRotatorContainer);

			// This must run after LoadToken so the rotator belongs to the newly spawned token.
			tokenRotator = Util.FindComponent<RotateAtSpeed>(tokenInstance);
		}
		else
		{
			UnityEngine.Debug.LogError("[GachaTableItem::UpdateActiveDisplay]: " + name + " has no GachaBox");
		}
	}

	/// <summary>
	/// With a box set, the conditions below make exactly one layout active. Locked comes first.
	/// Otherwise single is used when free or only one currency applies, and dual when both apply
	/// and it is not free. With neither, diamond boxes get the diamond inactive layout and others
	/// the plain one. For example, hard 50, soft 100, no free spins and enough level gives dual.
	/// </summary>
	private void ShowActiveLayout()
	{
		if (Box == null)
		{
			inactiveLayout.SetActive(true);
			singleButtonLayout.SetActive(false);
			dualButtonLayout.SetActive(false);
			lockedLayout.SetActive(false);
			diamondInactiveLayout.SetActive(false);
		}
		else
		{
			lockedLayout.SetActive(IsLocked);
			singleButtonLayout.SetActive(!IsLocked && ((CanPayHard && !CanPaySoft) || (!CanPayHard && CanPaySoft) || IsFree));
			dualButtonLayout.SetActive(!IsLocked && CanPayHard && CanPaySoft && !IsFree);
			diamondInactiveLayout.SetActive(!IsLocked && !CanPayHard && !CanPaySoft && !IsFree && IsDiamond);
			inactiveLayout.SetActive(!IsLocked && !CanPayHard && !CanPaySoft && !IsFree && !IsDiamond);
		}

		// activeLayout becomes the first active layout in this order.
		GameObject[] layouts = new GameObject[]{ inactiveLayout, singleButtonLayout, dualButtonLayout, lockedLayout, diamondInactiveLayout };
		foreach (GameObject go in layouts)
		{
			if (go.activeSelf)
			{
				activeLayout = go;
				break;
			}
		}

		GameObject multiplierContainer = Util.GetObjectExactMatch(activeLayout, "ItemMultiplier");
		if (multiplierContainer != null)
		{
			multiplierLabel = Util.FindComponent<UILabel>(multiplierContainer);
			// The default scale is captured only the first time a multiplier container is found.
			// It is reset to zero when the layout has none, so the next container captures it
			// again.
			if(defaultMultiplierLabelSize == Vector3.zero)
			{
				defaultMultiplierLabelSize = multiplierLabel.transform.localScale;
			}
		}
		else
		{
			multiplierLabel = null;
			defaultMultiplierLabelSize = Vector3.zero;
		}
	}

	private void Rotate(bool enable)
	{
		// Update reads this flag to decide whether to check the popup stack.
		isTokenRotating = enable;

		if (glowRotator != null)
			glowRotator.enabled = enable;

		if (tokenRotator != null)
		{
			tokenRotator.enabled = enable;
			if(enable == false)
			{
				tokenRotator.transform.localRotation = initialTokenRotation;
			}
		}
	}

	private Color unhighlightedTileBgColor;
	private Color unhighlightedInnerBgColor;
	private Color unhighlightedBgOverlayColor;
	private UITutorialArrow tutorialArrow;
	private Quaternion initialTokenRotation;
	private bool isTokenRotating;
	/// <summary>
	/// Set by SetData and cast to int for every comparison.
	/// </summary>
	private SafeInt numFreeSpins = 0;
	private Vector3 defaultMultiplierLabelSize = Vector3.zero;
}
