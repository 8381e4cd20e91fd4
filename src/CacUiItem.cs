/*
 * Shows one robot part as a grid item. Assigning metaData swaps the part's texture and clears the
 * cached attributes. UpdateArt then sets the buttons, cost labels, lock overlays, tier tint,
 * upgrade bar and stat cells from whether the part is owned, locked, equipped or upgradable, or
 * hides them all for a null part. Child objects are found by exact name on first access and kept
 * in the private fields. OnAwake records the corner positions and label scales that BuildStatsInfo
 * later uses to lay out the stat cells. The description handlers flip _isShowingDescription and
 * redraw the description-or-stats area.
 */
using System.Linq;
using System.Collections.Generic;
using EB;

public class CacUiItem : GridItem 
{
	/// <summary>
	/// These three colours are not read anywhere in this class; tinting comes from Tuning instead.
	/// </summary>
	public UnityEngine.Color equippedTabColor;
	public UnityEngine.Color ownedTabColor;
	public UnityEngine.Color lockedTabColor;
	public bool isHighlighted;
	
	private CharacterDB.MetaData	_metaData;
	private ButtonScript			_equipButton;
	private UnityEngine.GameObject			_equippedButton;
	private UnityEngine.GameObject			_imageBackground;
	private ButtonScript			_upgradeButton;
	private ButtonScript			_buyButton;
	private UILabel					_itemName;
	private UISlicedSprite			_infoTab;
	private UILabel					_infoTabLabel;
	private UISlicedSprite			_spriteHighlight;
	private UnityEngine.GameObject			_lockIndicator;
	private UnityEngine.GameObject			_lockBlockingBg;
	private UnityEngine.GameObject			_itemCost;
	private UnityEngine.GameObject			_itemTier;
	private UnityEngine.GameObject 			_upgradeBarContainer;
	private UnityEngine.GameObject			_upgradeComplete;
	private UnityEngine.GameObject			_lockedContainer;
	private List<UnityEngine.GameObject>	_statContainers;
	private List<RobotAttribute>		_attributes;
	private UpgradeProgressBar			_upgradeProgressBar;
	/// <summary>
	/// Chooses between the text description and the stat grid; the open and close description
	/// handlers toggle it.
	/// </summary>
	private bool					_isShowingDescription;

	/// <summary>
	/// Local position of Stat0, captured in OnAwake as the top-left corner of the stat grid.
	/// </summary>
	private UnityEngine.Vector3 							defaultTopLeftStatPosition;
	/// <summary>
	/// Local position of Stat3, captured in OnAwake as the bottom-right corner of the stat grid.
	/// </summary>
	private UnityEngine.Vector3 							defaultBottomRightStatPosition;
	private UnityEngine.Vector3							defaultItemNameSize;
	private UnityEngine.Vector3							defaultInfoTabSize;
	/// <summary>
	/// Scale of Stat0's Value child, passed as the reference size when stat values are written and
	/// resized.
	/// </summary>
	private UnityEngine.Vector3							statValueDefaultSize;
	
	public CharacterDB.MetaData metaData 
	{ 
		get { return _metaData; }
		set 
		{
			// The attribute cache is cleared before the hash check, so reassigning the same part
			// still makes the attributes getter query PartManager again, though the texture is
			// kept.
			_attributes = null;
			if (_metaData != null && value != null && _metaData.hash == value.hash)
			{
				return;
			}
			// Unload runs while texturePath still names the previous part's texture, so that
			// texture is the one released; a null texturePath makes Unload and Load return early.
			Unload();
			_metaData = value;
			if (_metaData != null)
			{
				// The texture path is the part's cacTexturePath under cac_ui_parts, resolved by
				// Load.
				texturePath = "cac_ui_parts/" + _metaData.cacTexturePath;
			}
			else
			{
				texturePath = null;
			}
			Load();
		} 
	}

	public ButtonScript equipButton { get { return EB.UIUtils.GetOrAssign(ref _equipButton, gameObject, "EquipButton"); } }
	/// <summary>
	/// Found by exact child name once and cached; because the check is against null, a missing
	/// child is searched for again on every access.
	/// </summary>
	public UnityEngine.GameObject 		 equippedButton 
	{
		get 
		{
			if (_equippedButton == null)
			{
				_equippedButton = EB.Util.GetObjectExactMatch(gameObject, "EquippedButton");
			}
			return _equippedButton;
		}
	}
	public UnityEngine.GameObject		 imageBackground
	{
		get 
		{
			if (_imageBackground == null)
			{
				_imageBackground = EB.Util.GetObjectExactMatch(gameObject, "ImageBackground");
			}
			return _imageBackground;
		}
	}
	public ButtonScript upgradeButton { get { return EB.UIUtils.GetOrAssign(ref _upgradeButton, gameObject, "UpgradeButton"); } }
	public ButtonScript buyButton { get { return EB.UIUtils.GetOrAssign(ref _buyButton, gameObject, "BuyButton"); } }
	public UILabel 				 itemName { get { return EB.UIUtils.GetOrAssign(ref _itemName, gameObject, "LabelItemName"); } }
	public UISlicedSprite 		 infoTab { get { return EB.UIUtils.GetOrAssign(ref _infoTab, gameObject, "SpriteInfoTab"); } }
	public UILabel 				 infoTabLabel { get { return EB.UIUtils.GetOrAssign(ref _infoTabLabel, gameObject, "LabelInfoTab"); } }
	public UISlicedSprite 		 spriteHighlight { get { return EB.UIUtils.GetOrAssign(ref _spriteHighlight, gameObject, "SpriteHighlight"); } }
	public UnityEngine.GameObject 		 lockIndicator 
	{
		get 
		{
			if (_lockIndicator == null)
			{
				_lockIndicator = EB.Util.GetObjectExactMatch(gameObject, "LockIcon");
			}
			return _lockIndicator;
		}
	}
	public UnityEngine.GameObject			 lockBlockingBg
	{
		get 
		{
			if (_lockBlockingBg == null)
			{
				_lockBlockingBg = EB.Util.GetObjectExactMatch(gameObject, "LockBlockingOverlay");
			}
			return _lockBlockingBg;
		}
	}
	public UnityEngine.GameObject 		 itemCost
	{
		get 
		{
			if (_itemCost == null)
			{
				_itemCost = EB.Util.GetObjectExactMatch(gameObject, "ItemCost");
			}
			return _itemCost;
		}
	}
	public UnityEngine.GameObject 		 itemTier
	{
		get 
		{
			if (_itemTier == null)
			{
				_itemTier = EB.Util.GetObjectExactMatch(gameObject, "ItemTier");
			}
			return _itemTier;
		}
	}
	public UnityEngine.GameObject				 upgradeBarContainer
	{
		get 
		{
			if (_upgradeBarContainer == null)
			{
				_upgradeBarContainer = EB.Util.GetObjectExactMatch(gameObject, "UpgradeBarContainer");
			}
			return _upgradeBarContainer;
		}
	}
	public UnityEngine.GameObject			 upgradeComplete
	{
		get 
		{
			if (_upgradeComplete == null)
			{
				_upgradeComplete = EB.Util.GetObjectExactMatch(gameObject, "UpgradeCompleteContainer");
			}
			return _upgradeComplete;
		}
	}
	public UnityEngine.GameObject				 lockedContainer
	{
		get
		{
			if (_lockedContainer == null)
			{
				_lockedContainer = EB.Util.GetObjectExactMatch(gameObject, "ItemLocked");
			}
			return _lockedContainer;
		}
	}
	public List<UnityEngine.GameObject>	 statContainers 
	{ 
		get 
		{
			if (_statContainers == null)
			{
				// Collects the cells named like Stat under ItemStats and sorts them by name so
				// that cell i lines up with attribute i, e.g. Stat2, Stat0 becomes Stat0, Stat2.
				// The ItemStats object itself is then removed in case the search returned it.
				UnityEngine.GameObject statParent = EB.Util.GetObjectExactMatch(gameObject, "ItemStats");
				UnityEngine.GameObject[] statContainerArray = EB.Util.GetObjects(statParent, "Stat");
				_statContainers = statContainerArray.ToList();
				_statContainers.Sort(StatContainerComparison);
				_statContainers.Remove(statParent);
			}
			return _statContainers; 
		} 
	}
	public List<RobotAttribute>	 attributes 
	{ 
		get 
		{
			// Stays null while no part is assigned. A part with no attribute data gets an empty
			// list, so callers can read Count without a null check.
			if (_attributes == null && metaData != null)
			{
				_attributes = PartManager.Instance.GetPartAttributes(metaData.hash);
				if (_attributes == null)
				{
					_attributes = new List<RobotAttribute>();
				}
			}
			return _attributes; 
		} 
	}
	public bool					 isEquipped 
	{ 
		get 
		{
			if (metaData != null)
			{
				// The local player's recipe holds one part hash per category; the item counts as
				// equipped when that hash equals this part's hash.
				int equippedPart = CharacterManager.Instance.LocalPlayer.recipe.parts[metaData.category];
				return equippedPart == metaData.hash;
			}
			return false;
		} 
	}
	
	public bool					isLocked
	{
		get 
		{
			// An empty slot reports locked and not owned, so the not-owned and locked branches
			// treat it as unavailable.
			if (metaData != null)
			{
				return metaData.IsLocked;
			}
			else
			{
				return true;
			}
		}
	}
	
	public bool					isOwned
	{
		get 
		{
			if (metaData != null)
			{
				return metaData.IsOwned;
			}
			else
			{
				return false;
			}
		}
	}

	public bool					canBeUpgraded
	{
		get 
		{		
			// Parts without attribute data are never upgradable. Otherwise upgrading is possible
			// until progress reaches 100, the same maximum that UpdateArt passes to
			// SetUpgradeProgress.
			if (PartManager.Instance.GetPartAttributes(metaData.hash) == null)
			{
				return false;
			}
			return Profile.Instance.GetPartUpgradeProgress(metaData.hash) < 100f;
		}
	}
	
	public UpgradeProgressBar	 upgradeProgressBar
	{
		get	
		{
			if (_upgradeProgressBar == null)
			{
				_upgradeProgressBar = EB.Util.FindComponent<UpgradeProgressBar>(gameObject);
			}
			return _upgradeProgressBar;
		}
	}

	public void UpdateArt()
	{
		if (metaData != null)
		{
			// The four state flags are read once here and reused for every visibility decision
			// below.
			bool isEquipped = this.isEquipped;
			bool isLocked = this.isLocked;
			bool isOwned = this.isOwned;
			bool canBeUpgraded = this.canBeUpgraded;
			if (equipButton != null)
			{
				// Exactly one of four states shows: owned and equipped shows Equipped, owned and
				// not equipped shows Equip, not owned and unlocked shows Buy with its cost, and
				// not owned and locked shows the locked container.
				equipButton.gameObject.SetActive(isOwned && !isEquipped);
				equippedButton.gameObject.SetActive(isOwned && isEquipped);
				buyButton.gameObject.SetActive(!isOwned && !isLocked);
				itemCost.SetActive(!isOwned && !isLocked);
				lockedContainer.SetActive(isLocked && !isOwned);
				imageBackground.SetActive(true);
			}
			if (upgradeButton != null)
			{
				upgradeButton.gameObject.SetActive(isOwned && canBeUpgraded);
			}
			if (upgradeBarContainer != null)
			{
				upgradeBarContainer.SetActive(isOwned && canBeUpgraded);
				// Owned parts show either the progress bar or the upgrade-complete marker, never
				// both.
				upgradeComplete.SetActive(isOwned && !canBeUpgraded);
			}

			// Zero coins, or coins at or above the hidden threshold, count as free. With a
			// threshold of 5000, 0 and 5000 are free but 4999 is not. Free items show the
			// ItemCostGearsOnly container instead of ItemCost.
			bool isFreeItem = (metaData.coins == 0 || metaData.coins >= Tuning.Instance.HiddenSoftCostThreshold); // Don't cost anything
			UnityEngine.GameObject lockedAndNotOwnedContainer = EB.Util.GetObjectExactMatch(gameObject, "ItemCost");
			UnityEngine.GameObject freeCostContainer = EB.Util.GetObjectExactMatch(gameObject, "ItemCostGearsOnly");
			if (lockedAndNotOwnedContainer != null && freeCostContainer != null)
			{
				// An item without an equip button is always treated as buyable, so its cost always
				// shows.
				bool isBuyable = equipButton == null || (!isOwned && !isLocked);
				lockedAndNotOwnedContainer.SetActive(isBuyable && !isFreeItem);
				freeCostContainer.SetActive(isBuyable && isFreeItem);
				if (isBuyable)
				{
					// Prices are written only into whichever cost container is visible.
					UnityEngine.GameObject         showing = (isFreeItem) ? (freeCostContainer) : (lockedAndNotOwnedContainer);
					EB.UIUtils.SetLabelContents(showing, "LabelHardCost", metaData.bucks);
					EB.UIUtils.SetLabelContents(showing, "LabelSoftCost", metaData.coins);
				}
			}
			else
			{
				// When either cost container is missing, the price labels are set wherever they
				// appear under this item.
				EB.UIUtils.SetLabelContents(gameObject, "LabelHardCost", metaData.bucks);
				EB.UIUtils.SetLabelContents(gameObject, "LabelSoftCost", metaData.coins);
			}
			EB.UIUtils.AssignTextAndResize(itemName, metaData.friendlyName, defaultItemNameSize);
			EB.UIUtils.SetLabelContents(gameObject, "LabelItemDescription", metaData.description);
			// The key is built from the category's enum name in upper case; a category named Foo
			// gives ID_UI_UPGRADE_CATEGORY_FOO.
			string upgradeCategory = EB.Localizer.GetString("ID_UI_UPGRADE_CATEGORY_" + ((CharacterDB.Category)metaData.category).ToString().ToUpper());
			// The unlock text is a fixed championship message for bosses, otherwise the
			// previous-tier item's name, otherwise the category and tier requirement.
			if (metaData.isChampionshipBoss)
			{
				EB.UIUtils.SetLabelContents(lockedContainer, "LabelUnlockRequirements", "ID_UI_PURCHASE_CHAMPIONSHIP");
			}
			else
			{
				if (metaData.previousTierItem != null)
				{
					EB.UIUtils.SetLabelContents(lockedContainer, "LabelUnlockRequirements", EB.Localizer.Format("ID_UI_UPGRADE_UNLOCK_PREVIOUS_TIER", EB.Localizer.GetString(metaData.previousTierItem.friendlyName)));
				}
				else
				{
					EB.UIUtils.SetLabelContents(lockedContainer, "LabelUnlockRequirements", EB.Localizer.Format("ID_UI_UPGRADE_UNLOCK_REQUIREMENTS", upgradeCategory, metaData.Tier));
				}
			}
			EB.Util.SetActiveRecursive(gameObject, "LabelItemName", true);
			EB.Util.SetActiveRecursive(gameObject, "LabelItemDisabled", false);
			EB.Util.SetActiveRecursive(gameObject, "ItemNameBackground", true);
			if (spriteHighlight != null)
			{
				spriteHighlight.enabled = true;
			}
			if (lockIndicator != null)
			{
				lockIndicator.SetActive(!isOwned && isLocked);
				lockBlockingBg.SetActive(!isOwned && isLocked);
			}
			if (infoTab != null)
			{
				infoTab.enabled = false;
				infoTabLabel.enabled = false;
			}
			
			// The tier colour from Tuning is replaced by the championship tint, or by the epic
			// tint when the part is not a boss. A part flagged as both takes the championship
			// tint.
			int tier = PartManager.Instance.GetTier(metaData.hash);
			UnityEngine.Color tierColor = Tuning.Instance.GetTierColor(tier);
			if (metaData.isChampionshipBoss)
			{
				tierColor = Tuning.Instance.ColorTint_Championship;
			}
			else if (metaData.isEpic)
			{
				tierColor = Tuning.Instance.ColorTint_Epic;
			}
			UnityEngine.GameObject background = EB.Util.GetObjectExactMatch(gameObject, "ImageBackground");
			if (background != null)
			{
				UISprite bgSprite = background.GetComponent<UISprite>();
				if (bgSprite != null)
				{	
					bgSprite.color = tierColor;
				}
			}
			if (itemTier != null)
			{
				NGUITools.SetActive(itemTier, true);
				string label;
				if (metaData.isChampionshipBoss)
				{
					label = "ID_UI_CAC_BOSS";
				}
				else
				{
					label = "ID_UI_CAC_TIER";
				}
				EB.UIUtils.SetLabelContents(itemTier, "LabelTierTitle", label);
				EB.UIUtils.SetLabelContents(itemTier, "LabelTierValue", tier.ToString());
				// Every sprite in the tier badge takes the same tint as the background.
				UISprite[] sprites = itemTier.GetComponentsInChildren<UISprite>();
				foreach (UISprite sprite in sprites)
				{
					sprite.color = tierColor;
				}
			}
			
			// Must follow the SetActive calls on upgradeBarContainer above, because
			// SetUpgradeProgress only updates an active bar. Progress 40 becomes 0.4 of the bar.
			SetUpgradeProgress(Profile.Instance.GetPartUpgradeProgress(metaData.hash), 100f);
			
			// The visibility pass runs before the layout pass; BuildStatsInfo then sets each used
			// cell's visibility again.
			UpdateStatsAndDescription();
			BuildStatsInfo();
		}
		else
		{
			// For an empty slot, everything is hidden and only LabelItemDisabled is shown.
			if (equipButton != null)
			{
				equipButton.gameObject.SetActive(false);
				equippedButton.gameObject.SetActive(false);
				buyButton.gameObject.SetActive(false);
				itemCost.SetActive(false);
				lockedContainer.SetActive(false);
				imageBackground.SetActive(false);
				spriteHighlight.enabled = false;
				EB.Util.GetObjectExactMatch(gameObject, "LabelItemDescription").SetActive(false);
				EB.Util.GetObjectExactMatch(gameObject, "ItemStats").SetActive(false);
				EB.Util.GetObjectExactMatch(gameObject, "OpenDescriptionButton").SetActive(false);
				EB.Util.GetObjectExactMatch(gameObject, "CloseDescriptionButton").SetActive(false);
				EB.Util.GetObjectExactMatch(gameObject, "LabelItemName").SetActive(false);
				EB.Util.GetObjectExactMatch(gameObject, "LabelItemDisabled").SetActive(true);
				EB.Util.GetObjectExactMatch(gameObject, "ItemNameBackground").SetActive(false);
			}
			if (upgradeButton != null)
			{
				upgradeButton.gameObject.SetActive(false);
			}
			if (upgradeBarContainer != null)
			{
				upgradeBarContainer.SetActive(false);
				upgradeComplete.SetActive(false);
			}
			if (infoTab != null)
			{
				infoTab.enabled = false;
				EB.UIUtils.SetLabelContents(gameObject, "LabelInfoTab", string.Empty);
			}
			if (itemTier != null)
			{
				NGUITools.SetActive(itemTier, false);
			}

			// Reading statContainers here requires an ItemStats child to exist.
			for (int i = 0; i < statContainers.Count; ++i)
			{
				statContainers[i].SetActive(false);
			}

			if (lockIndicator != null)
			{
				lockIndicator.active = false;
				lockBlockingBg.active = false;
			}
		}
	}

	public void OnItemSelected()
	{
	}

	/// <summary>
	/// The caller argument is ignored. Both handlers only flip the flag and redraw, and they need a
	/// part to be assigned.
	/// </summary>
	public void OnOpenDescription(UnityEngine.GameObject caller)
	{
		_isShowingDescription = true;
		UpdateStatsAndDescription();
	}

	public void OnCloseDescription(UnityEngine.GameObject caller)
	{
		_isShowingDescription = false;
		UpdateStatsAndDescription();
	}

	public void OnPreview(UnityEngine.GameObject caller)
	{
		// Searches up the hierarchy for a MyRobotUI and does nothing when there is none.
		MyRobotUI parent = EB.Util.FindComponentUpwards<MyRobotUI>(gameObject);
		if (parent != null)
		{
			parent.PreviewPart((CharacterDB.Category)metaData.category, metaData.hash);
		}
	}

	public override void Load()
	{
		// An empty path, as for an unassigned part, loads nothing.
		if (string.IsNullOrEmpty(texturePath)) 
		{ 
			return;
		}
		// A texture available through EB.Assets is loaded synchronously and handed straight to
		// OnTextureLoaded; otherwise GridItem's own loading is used.
		if (EB.Assets.Exists(texturePath))
		{
			UnityEngine.Texture2D texture = EB.Assets.Load<UnityEngine.Texture2D>(texturePath);
			OnTextureLoaded(texture);
		}
		else
		{
			base.Load();
		}
	}

	public override void Unload()
	{
		if (string.IsNullOrEmpty(texturePath)) 
		{ 
			return;
		}
		// Mirrors Load, so the texture is released by the same system that loaded it.
		if (EB.Assets.Exists(texturePath))
		{
			EB.Assets.Unload(texturePath);
		}
		else
		{
			base.Unload();
		}
	}

	protected override void OnAwake()
	{
		base.OnAwake();
		// Stat0 and Stat3 must exist at awake time. Their positions become the grid corners, and
		// Stat0's value scale becomes the reference size for all stat values.
		UnityEngine.GameObject topLeftStat = EB.Util.GetObjectExactMatch(gameObject, "Stat0");
		defaultTopLeftStatPosition = topLeftStat.transform.localPosition;
		defaultBottomRightStatPosition = EB.Util.GetObjectExactMatch(gameObject, "Stat3").transform.localPosition;
		
		statValueDefaultSize = EB.Util.GetObjectExactMatch(topLeftStat, "Value").transform.localScale;
		if (itemName != null)
		{
			defaultItemNameSize = itemName.transform.localScale;
		}
		if (infoTabLabel != null)
		{
			defaultInfoTabSize = infoTabLabel.transform.localScale;
		}
	}

	private void UpdateStatsAndDescription()
	{
		UnityEngine.GameObject description = EB.Util.GetObjectExactMatch(gameObject, "LabelItemDescription");
		// Information shows for owned parts and for unlocked ones; locked, unowned parts show
		// neither the description nor the stats.
		bool showingInfo = metaData.IsOwned || (!metaData.IsLocked);
		if (description != null)
		{
			// Exactly one of the description or the stats is visible, together with the button
			// that switches to the other.
			EB.Util.GetObjectExactMatch(gameObject, "LabelItemDescription").SetActive(_isShowingDescription && showingInfo);
			EB.Util.GetObjectExactMatch(gameObject, "ItemStats").SetActive(!_isShowingDescription && showingInfo);
			EB.Util.GetObjectExactMatch(gameObject, "OpenDescriptionButton").SetActive(!_isShowingDescription && showingInfo);
			EB.Util.GetObjectExactMatch(gameObject, "CloseDescriptionButton").SetActive(_isShowingDescription && showingInfo);
		}
		if (!_isShowingDescription && showingInfo)
		{
			for (int i = 0; i < statContainers.Count; ++i)
			{
				// Cells beyond the attribute count are hidden; with 3 attributes and 4 cells,
				// Stat3 is hidden.
				statContainers[i].SetActive(i < attributes.Count);
			}
		}
	}

	private void BuildStatsInfo()
	{
		// One stat sits at the midpoint of the two corners. With corners (-50, 20) and (50, -20),
		// one stat goes to (0, 0). Two stats both sit at mid height, Stat0 at the right x (50, 0)
		// and Stat1 at the left x (-50, 0). Three or more, and also zero, use the four corners.
		if (attributes.Count == 1)
		{
			UnityEngine.Vector3 position = (defaultTopLeftStatPosition + defaultBottomRightStatPosition) / 2;
			EB.Util.GetObjectExactMatch(gameObject, "Stat0").transform.localPosition = position;
		}
		else if (attributes.Count == 2)
		{
			UnityEngine.Vector3 topPosition = defaultTopLeftStatPosition;
			topPosition.y += defaultBottomRightStatPosition.y;
			topPosition.y /= 2;
			UnityEngine.Vector3 bottomPosition = topPosition;
			topPosition.x = defaultBottomRightStatPosition.x;
			EB.Util.GetObjectExactMatch(gameObject, "Stat0").transform.localPosition = topPosition;
			EB.Util.GetObjectExactMatch(gameObject, "Stat1").transform.localPosition = bottomPosition;
		}
		else
		{
			UnityEngine.Vector3 topRight = defaultTopLeftStatPosition;
			topRight.x = defaultBottomRightStatPosition.x;
			UnityEngine.Vector3 bottomLeft = defaultBottomRightStatPosition;
			bottomLeft.x = defaultTopLeftStatPosition.x;
			EB.Util.GetObjectExactMatch(gameObject, "Stat0").transform.localPosition = defaultTopLeftStatPosition;
			EB.Util.GetObjectExactMatch(gameObject, "Stat1").transform.localPosition = topRight;
			EB.Util.GetObjectExactMatch(gameObject, "Stat2").transform.localPosition = bottomLeft;
			EB.Util.GetObjectExactMatch(gameObject, "Stat3").transform.localPosition = defaultBottomRightStatPosition;
		}

		// Each used cell is shown when the part is owned, or when it is unlocked and the
		// description is closed.
		bool showAttributes = isOwned || (!isLocked && !_isShowingDescription);
		for (int i = 0; i < attributes.Count; ++i)
		{
			UISprite icon = EB.Util.FindComponent<UISprite>(statContainers[i]);
			RobotAttribute.RobotAttributeType type = attributes[i].type;
			string typeString = type.ToString();
			float statValue = PartManager.Instance.GetUpgradedPartAttributeValue(metaData.hash, type);

			// The icon sprite is attrib_ plus the lower-case type name, and the label key is
			// ID_UI_ATTRIBUTE_ plus the upper-case name.
			icon.spriteName = "attrib_" + typeString.ToLower();
			UnityEngine.GameObject attribValue = EB.Util.GetObjectExactMatch(statContainers[i], "Value");
			UILabel valueLabel = EB.Util.FindComponent<UILabel>(attribValue);
			// Values other than health are multiplied by 10 and shown without decimals, so 0.72
			// appears as 7; health is shown as stored.
			if (type != RobotAttribute.RobotAttributeType.Health)
			{
				statValue *= 10f;
			}
			EB.UIUtils.AssignTextAndResize(valueLabel, statValue.ToString("0"), statValueDefaultSize);
			EB.UIUtils.SetLabelContents(statContainers[i], "Label", "ID_UI_ATTRIBUTE_" + typeString.ToUpper());
			NGUITools.SetActive(statContainers[i], showAttributes);
		}
	}

	private void SetUpgradeProgress(float progress, float max)
	{
		// A hidden or missing bar is left untouched; the bar receives progress as a fraction of
		// max.
		if (upgradeBarContainer != null && upgradeBarContainer.active)
		{
			upgradeProgressBar.SetMetadata(metaData);
			upgradeProgressBar.SetValue(progress / max);
		}
	}
	
	private static int StatContainerComparison(UnityEngine.GameObject g1, UnityEngine.GameObject g2)
	{
		// Orders cells by their names as strings, which matches numeric order for Stat0 to Stat9.
		return g1.name.CompareTo(g2.name);
	}
}
