/*
 * Runs a popup that upgrades one robot part, chosen through SetParameters, by a free,
 * soft-currency or hard-currency purchase, then animates the progress bar and refreshes costs and
 * stats. OnAwake finds the buttons, the progress bar and the two item views, and wires the three
 * purchase buttons; SetParameters must run before any purchase, because the cost and progress
 * methods read partHash and _md. Every purchase path ends in OnTransactionComplete, which on
 * success applies PartManager.Upgrade, reports telemetry and achievements, and starts
 * DisplayUpgrade. The bar animation's callback, OnUpgradeDisplayComplete, then re-enables input
 * and redraws. CanUpgrade and CanExit gate the buttons while a transaction or animation is
 * running.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EB;
using EB.Sparx;
using EB.Sequence;

public class UpgradeUI : PopupScript
{
	public AudioEvent _spinningAudioEvent;
	public AudioEvent _climaxAudioEvent;
	public AudioEvent _upgradeProgressAudioEvent;

	/// <summary>
	/// Purchase handlers and Close act only while this is true; it is changed only through
	/// EnableInput.
	/// </summary>
	private bool _enableInput = true;
	private bool _canUpgrade = true;
	private bool _canExit = true;

	private MyRobotUI			parentScreenMR;
	private AudioEmitter		_audioEmitter;
	
	private List<RobotAttribute>		_attributes;
	private List<GameObject>			_statContainers;
	private GameObject					_attributeObj;
	
	private GameObject					softButtonObj;
	private GameObject					hardButtonObj;
	private GameObject					freeButtonObj;
	
	private ButtonScript				closeButtonScript;
	private ButtonScript				softButtonScript;
	
	private List<ButtonScript>			disableButtonsDuringAnimation;
	
	/// <summary>
	/// Copied from _md.hash in SetParameters; it is the key for every Profile progress lookup and
	/// PartManager cost lookup.
	/// </summary>
	private int							partHash;
	
	private CurrencyType				purchaseType;
	
	private UpgradeProgressBar			upgradeProgressBar;
	private CacGridItem					upgradeCurrentItem;
	private CacGridItem					upgradeToItem;

	/// <summary>
	/// Set in UpdateAchievement when a full upgrade opens a next tier that has parts but none
	/// unlocked yet; cleared as soon as the tier-unlocked popup is opened.
	/// </summary>
	private bool						showUnlockPopupForTier;
	/// <summary>
	/// Loaded lazily from PartManager for the current _md and cached; an empty list stands in when
	/// none are found, and the result stays null while _md is null.
	/// </summary>
	public List<RobotAttribute> attributes
	{
		get
		{
			if (_attributes == null && _md != null)
			{
				_attributes = PartManager.Instance.GetPartAttributes(_md.hash);
				if (_attributes == null)
				{
					_attributes = new List<RobotAttribute>();
				}
			}
			return _attributes;
		}
	}
	
	/// <summary>
	/// Collects the "Stat" objects under the current item's ItemStats and sorts them by name, so
	/// index i lines up with attributes[i] in UpdateStatsInfo; the ItemStats object itself is
	/// dropped from the list if the search returned it.
	/// </summary>
	public List<GameObject> statContainers
	{
		get
		{
			if (_statContainers == null)
			{
				GameObject parent = Util.GetObjectExactMatch(upgradeCurrentItem.gameObject, "ItemStats");
				GameObject[] found = Util.GetObjects(parent, "Stat");
				_statContainers = found.ToList();
				_statContainers.Sort(StatContainerComparison);
				_statContainers.Remove(parent);
			}
			return _statContainers;
		}
	}
	
	/// <summary>
	/// The setter pushes the value to all three purchase buttons; UpdateCosts reassigns it to
	/// itself to resync the buttons after showing or hiding them.
	/// </summary>
	private bool CanUpgrade
	{
		get { return _canUpgrade; }
		set
		{
			_canUpgrade = value;
			
			foreach (ButtonScript button in disableButtonsDuringAnimation)
			{
				button.SetEnabled(value);
			}
		}
	}
	
	/// <summary>
	/// The setter toggles the close button; Close and DoExit also check the stored value.
	/// </summary>
	private bool CanExit
	{
		get { return _canExit; }
		set
		{
			_canExit = value;
			closeButtonScript.SetEnabled(value);
		}
	}

	private CharacterDB.MetaData	_md;

	/// <summary>
	/// Null metadata leaves the popup untouched. The progress bar gets its metadata before
	/// UpdateProgressBars draws it. When a next tier exists, the two items sit on the Left and
	/// Right anchors with the hint shown; otherwise the current item is centred and the hint
	/// hidden.
	/// </summary>
	public void SetParameters(CharacterDB.MetaData partMetadata)
	{
		_md = partMetadata;

		if (_md != null)
		{
			upgradeProgressBar.SetMetadata(partMetadata);
			
			partHash = _md.hash;
			
			GameObject label = Util.GetObjectExactMatch(gameObject, "Label_PartName");
			UILabel l = Util.FindComponent<UILabel>(label);
			
			UIUtils.AssignTextAndResize(l, _md.friendlyName, l.transform.localScale);
			
			_attributeObj = Util.GetObjectExactMatch(gameObject, "Attribute");
			
			// Progress is a percentage: 40 gives a bar fill of 0.4, and 100 disables upgrading.
			float progress = Profile.Instance.GetPartUpgradeProgress(partHash);
			
			UpdateProgressBars(progress);
			
			UpdateCosts(progress);
			
			upgradeCurrentItem.metaData = _md;
			upgradeCurrentItem.UpdateArt();
			// The texture path is set between Unload and Load, so Load uses the new part's path.
			upgradeCurrentItem.Unload();
			upgradeCurrentItem.texturePath = "cac_ui_parts/" + _md.cacTexturePath;
			upgradeCurrentItem.Load();
			
			upgradeToItem.metaData = _md.nextTierItem;
			
			GameObject upgradeAnchors = Util.GetObjectExactMatch(gameObject, "UpgradeAnchors");
			
			if (upgradeToItem.metaData != null)
			{
				upgradeToItem.gameObject.SetActive(true);
				upgradeToItem.UpdateArt();
				upgradeToItem.Unload();
				upgradeToItem.texturePath = "cac_ui_parts/" + upgradeToItem.metaData.cacTexturePath;
				upgradeToItem.Load();
				
				upgradeCurrentItem.gameObject.transform.localPosition = Util.GetObjectExactMatch(upgradeAnchors, "Left").transform.localPosition;
				upgradeToItem.gameObject.transform.localPosition = Util.GetObjectExactMatch(upgradeAnchors, "Right").transform.localPosition;
				
				NGUITools.SetActive(Util.GetObjectExactMatch(gameObject, "Label_UpgradeHint"), true);
			}
			else
			{
				upgradeCurrentItem.gameObject.transform.localPosition = Util.GetObjectExactMatch(upgradeAnchors, "Center").transform.localPosition;
				upgradeToItem.gameObject.SetActive(false);
				NGUITools.SetActive(Util.GetObjectExactMatch(gameObject, "Label_UpgradeHint"), false);
			}
		}
	}
	
	/// <summary>
	/// Only the soft, hard and free buttons go into disableButtonsDuringAnimation; the close button
	/// is driven separately through CanExit. closeButtonScript must be assigned before CanExit is
	/// set, because its setter uses it.
	/// </summary>
	protected override void OnAwake()
	{
		base.OnAwake();
		
		disableButtonsDuringAnimation = new List<ButtonScript>();
		
		parentScreenMR = FindObjectOfType(typeof(MyRobotUI)) as MyRobotUI;

		softButtonObj = Util.GetObjectExactMatch(gameObject, "ButtonSoftCurrency");
		hardButtonObj = Util.GetObjectExactMatch(gameObject, "ButtonHardCurrency");
		freeButtonObj = Util.GetObjectExactMatch(gameObject, "ButtonFree");
		
		ButtonScript b = Util.FindComponent<ButtonScript>(softButtonObj);
		b.onButtonClick += new ButtonScript.buttonEventHandler(DoUpgradeSoft);
		disableButtonsDuringAnimation.Add(b);
		softButtonScript = b;
		
		b = Util.FindComponent<ButtonScript>(hardButtonObj);
		b.onButtonClick += new ButtonScript.buttonEventHandler(DoUpgradeHard);
		disableButtonsDuringAnimation.Add(b);
		
		b = Util.FindComponent<ButtonScript>(freeButtonObj);
		b.onButtonClick += new ButtonScript.buttonEventHandler(DoUpgradeFree);
		disableButtonsDuringAnimation.Add(b);
		
		GameObject closeObj = Util.GetObjectExactMatch(gameObject, "CloseButton");
		b = Util.FindComponent<ButtonScript>(closeObj);
		closeButtonScript = b;
		
		GameObject progressBarObj = Util.GetObjectExactMatch(gameObject, "ProgressBar");
		upgradeProgressBar = Util.FindComponent<UpgradeProgressBar>(progressBarObj);
		
		GameObject currentItem = Util.GetObjectExactMatch(gameObject, "UpgradeCurrentItem");
		upgradeCurrentItem = Util.FindComponent<CacGridItem>(currentItem);
		GameObject toItem = Util.GetObjectExactMatch(gameObject, "UpgradeToItem");
		upgradeToItem = Util.FindComponent<CacGridItem>(toItem);
		
		CanExit = true;
		
		_audioEmitter = GetComponent<AudioEmitter>();
	}

	protected override void OnTransitionInComplete()
	{
		base.OnTransitionInComplete();
		
		// A player who already has progress above 0 has upgraded before, so the tutorial is only
		// marked done; otherwise the tutorial sequence prefab is spawned.
		if (!Profile.Instance.IsTutorialDone("sequence_tutorial_upgradeparts"))
        {
			if (Profile.Instance.GetPartUpgradeProgress(partHash) > 0)
			{
                Profile.Instance.MarkTutorialDone("sequence_tutorial_upgradeparts");
            }
            else
            {
                UnityEngine.Object obj = EB.Assets.Load("Prefab_Sequences/sequence_tutorial_upgradeparts");
                UnityEngine.Object.Instantiate(obj);
			}
		}
	}
	
	/// <summary>
	/// Releases the current part's texture, refreshes MyRobotUI and fires the screen-closed
	/// sequence event; _md is used unchecked, so SetParameters must have received non-null
	/// metadata.
	/// </summary>
	protected override void OnTransitionOutComplete()
	{
		base.OnTransitionOutComplete();
		
		string texPath = "cac_ui_parts/" + _md.cacTexturePath;
		TexturePoolManager.Instance.ReleaseTexture(texPath);
		parentScreenMR.RefreshData();
		
		EB.Sequence.Component.Activate(gameObject, "UpgradeUI", typeof (SequenceEvent_OnScreenClosed));
	}
	
	/// <summary>
	/// The free button replaces the other two only at progress 0 on a part with no previous tier.
	/// For example, progress 0 with previousTierItem null shows Free alone, while progress 20 shows
	/// Hard, plus Soft unless its cost is 0 or at or above the tuning threshold.
	/// </summary>
	private void UpdateCosts(float progress)
	{
		EB.Debug.Log("UpdateCosts -> progress: " + progress);
		
		CanUpgrade = progress < 100;
		
		int softCost = PartManager.Instance.GetPartUpgradeCostSoft(partHash, progress);
		
		if (progress == 0 && _md.previousTierItem == null)
		{
			EB.Debug.Log("UpdateCosts -> this upgrade is free.");
			
			freeButtonObj.SetActive(true);
			softButtonObj.SetActive(false);
			hardButtonObj.SetActive(false);
		}
		else
		{
			freeButtonObj.SetActive(false);

			if (softCost == 0 || softCost >= Tuning.Instance.HiddenSoftCostThreshold)
			{
				// if the soft cost is unavailable, then hide the button and center the hard button.
				softButtonObj.SetActive(false);
				
				Vector3 pos = hardButtonObj.transform.localPosition;
				pos.x = 0;
				hardButtonObj.transform.localPosition = pos;
			}
			else
			{
				softButtonObj.SetActive(true);
				UIUtils.SetLabelContents(softButtonObj, "LabelAmount", softCost);
			}
			hardButtonObj.SetActive(true);
			UIUtils.SetLabelContents(hardButtonObj, "LabelAmount", PartManager.Instance.GetPartUpgradeCostHard(partHash, progress));
		}
		
		// force the ui to set the correct state
		CanUpgrade = CanUpgrade;
		
		// This runs after the resync above; placed before it, the soft button would be re-enabled
		// even when the player cannot afford it.
		if (softCost > Profile.Instance.SoftCurrency)
		{
			softButtonScript.SetEnabled(false);
		}
	}
	
	/// <summary>
	/// Both values are scaled from percent to 0–1: progress 25 fills 0.25, and a max result of 60
	/// places the next-upgrade marker at 0.6.
	/// </summary>
	private void UpdateProgressBars(float progress)
	{
		EB.Debug.Log("> UpgradeUI > UpdateProgressBars > progress: " + progress);

		float fillAmount = progress / 100f;
		upgradeProgressBar.SetValue(fillAmount);
		
		float atts = PartManager.Instance.GetPartUpgradeMaxResult(_md.hash) / 100f;
		upgradeProgressBar.SetNextUpgrade(atts);
	}
	
	private void DoExit()
	{
		if (CanExit)
		{
			ScreenManager.Instance.ClosePopup("UpgradeUI");
		}
	}
	
	/// <summary>
	/// Sets progress straight to 100 and saves, then runs the same refresh, achievement and display
	/// steps as a normal successful purchase.
	/// </summary>
	private void DoUpgradeDebugFull()
	{
		if (_enableInput && CanUpgrade)
		{
			Profile.Instance.SetPartUpgradeProgress(partHash, 100);
			Profile.Instance.Save();
			
			GameObject parentObj = ScreenManager.Instance.GetPopup("MyRobotUpgradeUI");
			if(parentObj != null)
			{
				MyRobotUpgradeUI parentScreenUpgrade = Util.FindComponent<MyRobotUpgradeUI>(parentObj);
				if(parentScreenUpgrade != null)
				{
					parentScreenUpgrade.RefreshPartsData();
				}
			}
			
			UpdateAchievement();
			
			DisplayUpgrade(100);
		}
	}
	
	/// <summary>
	/// The free upgrade is allowed only at progress 0; it goes straight to OnTransactionComplete
	/// with cost 0 and success, which records the free-upgrade telemetry event.
	/// </summary>
	private void DoUpgradeFree(GameObject caller)
	{
		float progress = Profile.Instance.GetPartUpgradeProgress(partHash);
		
		EB.Debug.Log("UpgradeUI > DoUpgradeFree: " + (_enableInput && CanUpgrade) + " progress:" + progress);
		
		if (_enableInput && CanUpgrade && progress == 0)
		{
			OnTransactionComplete(CurrencyType.Soft, 0, true);
		}
	}
	
	/// <summary>
	/// If the balance is too low, nothing happens here, and UpdateCosts has already disabled the
	/// button. The bool returned by RemoveSoftCurrency becomes the transaction result, so false
	/// leads to the insufficient-currency popup.
	/// </summary>
	private void DoUpgradeSoft(GameObject caller)
	{
		EB.Debug.Log("UpgradeUI > DoUpgradeSoft: " + (_enableInput && CanUpgrade));
		
		if (_enableInput && CanUpgrade)
		{
			purchaseType = CurrencyType.Soft;
			
			float progress = Profile.Instance.GetPartUpgradeProgress(partHash);
			int cost = PartManager.Instance.GetPartUpgradeCostSoft(partHash, progress);
			
			if(cost <= Profile.Instance.SoftCurrency)
			{
				OnTransactionComplete(CurrencyType.Soft, cost, Profile.Instance.RemoveSoftCurrency(cost));
			}
		}
	}
	
	/// <summary>
	/// Buttons and exit are locked and BlockingUI is opened before the debit, because
	/// WalletListener reports back through a callback. The callback passes the captured cost to
	/// OnTransactionComplete, which closes BlockingUI.
	/// </summary>
	private void DoUpgradeHard(GameObject caller)
	{
		EB.Debug.Log("UpgradeUI > DoUpgradeHard: " + (_enableInput && CanUpgrade));
		
		if (_enableInput && CanUpgrade)
		{
			// Don't allow exit while managing purchase
			CanExit = false;
			CanUpgrade = false;
			
			purchaseType = CurrencyType.Hard;
			
			BlockingUI bui = ScreenManager.Instance.OpenPopup("BlockingUI", true, true).GetComponent<BlockingUI>();
			bui.SetText("ID_UI_TRANSACTION_TITLE", "ID_UI_TRANSACTION_BODY");
			
			float progress = Profile.Instance.GetPartUpgradeProgress(partHash);
			int cost = PartManager.Instance.GetPartUpgradeCostHard(partHash, progress);
			
			WalletListener.Instance.Debit(cost, "upgrade: " + _md.name, delegate(bool r)
			{
				OnTransactionComplete (CurrencyType.Hard, cost, r);
			});
		}
	}
	
	/// <summary>
	/// Ignores close requests while a purchase or animation has exit locked, or while input is
	/// disabled.
	/// </summary>
	protected override void Close(GameObject caller)
	{
		if (CanExit && _enableInput)
		{
			base.Close(caller);
		}
	}
	
	/// <summary>
	/// BlockingUI is closed by name on every path, including the soft and free ones that never
	/// opened it. On success the upgrade is applied and the parent upgrade list refreshed; paid
	/// upgrades log per-currency spend and flush telemetry, and free ones log a single event.
	/// DisplayUpgrade keeps the buttons locked until its animation ends. On failure the
	/// insufficient-currency popup opens and both locks are released.
	/// </summary>
	private void OnTransactionComplete(CurrencyType type, int cost, bool result)
	{
		EB.Debug.Log("UpgradeUI > OnTransactionComplete > result: " + result);
		
		ScreenManager.Instance.ClosePopup("BlockingUI");
		
		if (result)
		{
			float bracketRatio = 0f;
			PartManager.Instance.Upgrade(partHash, out bracketRatio);
	
			GameObject parentObj = ScreenManager.Instance.GetPopup("MyRobotUpgradeUI");
			if(parentObj != null)
			{
				MyRobotUpgradeUI parentScreenUpgrade = Util.FindComponent<MyRobotUpgradeUI>(parentObj);
				if(parentScreenUpgrade != null)
				{
					parentScreenUpgrade.RefreshPartsData();
				}
			}
			
			if (cost > 0)
			{
				Telemetry.Event("upgrade_part", 1);
				Telemetry.Event("upgrade/" + _md.name, 1);
				
				if (type == CurrencyType.Hard)
				{
					Telemetry.Event("upgrade_hard/" + _md.name, 1);
					Telemetry.Event("spend_hard", cost);
					Telemetry.Event("spend_hard_src/upgrade", cost);
				}
				else
				{
					Telemetry.Event("upgrade_soft/" + _md.name, 1);
					Telemetry.Event("spend_soft", cost);
					Telemetry.Event("spend_soft_src/upgrade", cost);
				}
				
				Telemetry.Flush();
			}
			else
			{
				Telemetry.Event("upgrade_part_free", 1);
			}
			
			UpdateAchievement();
	
			StatManager.Instance.IncrementStat(StatManager.Stat.Upgrades, 1);
			
			DisplayUpgrade(bracketRatio);
		}
		else
		{
			InsufficientCurrency(type, cost);
			
			CanUpgrade = true;
			CanExit = true;
		}
	}
	
	private void InsufficientCurrency(CurrencyType currencyType, int cost)
	{
		GameObject screen = ScreenManager.Instance.OpenPopup("CurrencyInsufficientUI", true, true);
		CurrencyInsufficientUI currencyUiScript = Util.FindComponent<CurrencyInsufficientUI>(screen);
		currencyUiScript.SetInfo(currencyType, cost);
	}
	
	/// <summary>
	/// Sets the fill of the upgradebar sprite under the Attribute object's ProgressBar;
	/// _attributeObj is found in SetParameters.
	/// </summary>
	private void UpdateUpgradeBars(float fillAmount)
	{
		GameObject progress = Util.GetObjectExactMatch(_attributeObj, "ProgressBar");
		GameObject upgradebar = Util.GetObjectExactMatch(progress, "upgradebar");
		
		UIFilledSprite uBar = upgradebar.GetComponent<UIFilledSprite>();
		uBar.fillAmount = fillAmount;
	}
	
	/// <summary>
	/// UPGRADE_1 is reported on every call. The full-upgrade branch runs only at progress 100 and
	/// decides between the tier-unlocked popup and an offer to move on to the next-tier part.
	/// </summary>
	private void UpdateAchievement()
	{
		// Achieve "First Upgrade"
		Hub.Instance.GameCenterManager.ReportProgress("UPGRADE_1", 100);
		
		// Achieve "Full Upgrade"
		float progress = Profile.Instance.GetPartUpgradeProgress(partHash);
		float ratio = progress / 100.0f;
		if (ratio >= 1.0f)
		{
			Hub.Instance.GameCenterManager.ReportProgress("UPGRADE_FULL", 100);
			
			List<CharacterDB.MetaData> list = CharacterDB.GetAllPartsByTier(_md.category, _md.Tier+1);
			bool unlocksNewTier = list.Count > 0;
			// This lock check runs before CalculateUnlockStructure, so it sees the lock state as
			// it was before that call. For example, three tier+1 parts that are all locked give
			// true, so the unlock popup is shown.
			bool noOtherAvailable = list.Find(item => !item.IsLocked) == null;
            showUnlockPopupForTier = unlocksNewTier && noOtherAvailable;
			
			CharacterDB.MetaData.CalculateUnlockStructure();
			
			CharacterDB.MetaData nextPart = _md.nextTierItem;
			if(nextPart != null)
			{
				//if it unlocks a new tier for the category
				if(showUnlockPopupForTier)
				{
					showUnlockPopupForTier = false;

					GameObject unlockPopup = ScreenManager.Instance.OpenPopup("UpgradeTierUnlockedUI", true, true);
					UpgradeTierUnlockedUI unlockUIScript = Util.FindComponent<UpgradeTierUnlockedUI>(unlockPopup);
					unlockUIScript.SetParameters(nextPart.category, nextPart.Tier, _md);
					unlockUIScript.equippedPartNextTier = nextPart;
					
				}
				else
				{	// show a confirmation dialog, to buy the next part
			
					string body = EB.Localizer.Format("ID_UI_UPGRADE_BUY_NEXT_TIER", EB.Localizer.GetString(_md.friendlyName), EB.Localizer.GetString(nextPart.friendlyName));
					// Either button closes this popup; only the left (store) button re-centres
					// MyRobotUI on the next part, and it also closes MyRobotUpgradeUI if that
					// popup is open.
					ScreenManager.Instance.Confirmation(false, "ID_UI_LEVELUP_CONGRATS", body, "ID_UI_RESULTS_STORE", "ID_UI_COMMON_OK", delegate(ConfirmationDialogUI.ButtonIds buttonId)
					{
						ScreenManager.Instance.ClosePopup("UpgradeUI");
						
						if(buttonId == ConfirmationDialogUI.ButtonIds.Left) {
							MyRobotUI myRobotUI = ScreenManager.Instance.GetPopup("MyRobotUI").GetComponent<MyRobotUI>();
							myRobotUI.ForceOwned(false);
							myRobotUI.CenterOnNewUnlockedPart(nextPart);
							if (ScreenManager.Instance.GetPopup("MyRobotUpgradeUI") != null) {
								myRobotUI.gameObject.SendMessage("OnSubscreenClose");
								ScreenManager.Instance.ClosePopup("MyRobotUpgradeUI");
							}
						}
					});
				}
			}
		}
	}
	
	/// <summary>
	/// Locks both exit and upgrading, then animates the bar to the stored progress (75 becomes
	/// 0.75); OnUpgradeDisplayComplete releases the locks when the animation ends.
	/// </summary>
	private void DisplayUpgrade(float upgradeBracketRatio)
	{
		CanExit = false;
		CanUpgrade = false;
		
		EB.Debug.Log("UpgradeUI > DisplayUpgrade");
		
		float progress = Profile.Instance.GetPartUpgradeProgress(partHash);
		float ratio = progress / 100f;
		
		upgradeProgressBar.ShowUpgrade(ratio, SafeAction.Wrap(this, OnUpgradeDisplayComplete));
	}
	
	/// <summary>
	/// Upgrading is re-enabled only below 100, and UpdateCosts applies the same rule again. After
	/// the redraw, an XP reward appears near the bottom centre of the viewport, and an
	/// upgrade-complete sequence event is fired with the part's category and tier.
	/// </summary>
	private void OnUpgradeDisplayComplete()
	{
		EB.Debug.Log("UpgradeUI > OnUpgradeDisplayComplete");
		
		float progress = Profile.Instance.GetPartUpgradeProgress(partHash);
		if(progress < 100)
		{
			CanUpgrade = true;// only if, it's going to go higher
		}
		
		UpdateCosts(progress);
		UpdateProgressBars(progress);
		UpdateStatsInfo();
		CanExit = true;
		
		int xpReward = PartManager.Instance.GetPartUpgradeXPReward(partHash, progress);
		SeXP.CreateAtVP(new Vector3(0.5f, 0.15f, 0), xpReward);
		
		SequenceEvent_OnUpgradeComplete.PartEventInfo eventInfo = new SequenceEvent_OnUpgradeComplete.PartEventInfo(_md.category, _md.Tier);
		EB.Sequence.Component.Activate(gameObject, eventInfo, typeof (SequenceEvent_OnUpgradeComplete));
	}
	
	/// <summary>
	/// Pairs attributes[i] with the name-sorted statContainers[i]. Values other than Health are
	/// scaled by 10 to match the labels: 3.7 floors to 3 and is compared as 30. Only stats that
	/// went up get the tint animation and a new label.
	/// </summary>
	private void UpdateStatsInfo()
	{
		// check which stat has gone up
		for (int i = 0; i < attributes.Count; i++)
		{
			int previousValue = Convert.ToInt32(UIUtils.GetLabelContents(statContainers[i], "Value"));
			int value = Mathf.FloorToInt(PartManager.Instance.GetUpgradedPartAttributeValue(_md.hash, attributes[i].type));
			if (attributes[i].type != RobotAttribute.RobotAttributeType.Health) {
				value *= 10; 
			}
            if (previousValue < value)
			{
				TintAnimation tan = Util.FindComponent<TintAnimation>(statContainers[i]);
				if (tan != null)
				{
					tan.Animate();
				}
				UIUtils.SetLabelContents(statContainers[i], "Value", value);
			}
		}
	}
	
	/// <summary>
	/// Orders stat containers by GameObject name for the pairing in UpdateStatsInfo.
	/// </summary>
	private static int StatContainerComparison(GameObject g1, GameObject g2)
	{
		return g1.name.CompareTo(g2.name);
	}
	
	private void EnableInput(bool enable)
	{
		_enableInput = enable;
	}
	
	/// <summary>
	/// Grants a free upgrade like the Free button, but without checking progress or the input
	/// locks.
	/// </summary>
	private void OnFETutorialFreeUpgrade()
	{
		OnTransactionComplete(CurrencyType.Soft, 0, true);
	}

	private void OnTutorialClose()
	{
		OnClose();
	}
}
