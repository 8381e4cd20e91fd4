/*
 * Grid cell for one CharacterDB catalog part. It shows an equipped or on-sale banner, a tint by
 * tier, a locked overlay, a highlight and rows of attribute stats. Child objects are found by
 * exact name the first time they are used and kept in private fields. Load adds the item to the
 * static _all table under metaData.hash and Unload removes it, so GetItem finds the loaded cell
 * for a part hash. OnAwake measures where the stat rows sit. UpdateArt refreshes the visuals from
 * metaData and ends with BuildStatsInfo.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

/// <summary>
/// Represents a Catalog Item from CharacterDB... it inherits from the GridItem so we can use all the
/// views window grid code to use the items...
/// </summary>
public class CacGridItem : GridItem
{
	/// <summary>
	/// One entry per part hash. An item loaded later with the same hash replaces the earlier one.
	/// </summary>
	private static Dictionary<int, CacGridItem> _all = new Dictionary<int, CacGridItem>();

	/// <summary>
	/// Returns null when no loaded item has this hash.
	/// </summary>
	public static CacGridItem GetItem(int hash)
	{
		CacGridItem retVal = null;
		_all.TryGetValue(hash, out retVal);
		return retVal;
	}
	
	public static void ClearItems()
	{
		_all.Clear();
	}

	public CharacterDB.MetaData	metaData;
	public bool					isHighlighted;
	
	public UISlicedSprite 	spriteHighlight
	{
		get
		{
			return EB.UIUtils.GetOrAssign<UISlicedSprite>(ref _spriteHighlight, gameObject, "SpriteHighlight");
		}
	}

	public GameObject		itemCost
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

	public GameObject 		itemEquipped
	{ 
		get
		{
			if (_itemEquipped == null)
			{
				_itemEquipped = EB.Util.GetObjectExactMatch(gameObject, "ItemEquipped");
			}
			return _itemEquipped;
		}
	}
	
	public GameObject 		itemOwned
	{
		get
		{
			if (_itemOwned == null)
			{
				_itemOwned = EB.Util.GetObjectExactMatch(gameObject, "ItemOwned");
			}
			return _itemOwned;
		}
	}
	
	public GameObject 		itemTier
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
	
	public GameObject 		lockedContainer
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
	
	public List<GameObject>	statContainers
	{
		get
		{
			if (_statContainers == null)
			{
				GameObject statRoot = EB.Util.GetObjectExactMatch(gameObject, "ItemStats");
				GameObject[] potentialStats = EB.Util.GetObjects(statRoot, "Stat");
				
				_statContainers = potentialStats.ToList();
				
				// Sorting by name sets the order in which BuildStatsInfo fills rows, so row i
				// shows attribute i. The ItemStats root is then taken out, if present, so only the
				// rows remain.
				_statContainers.Sort(StatContainerComparison);
				
				_statContainers.Remove(statRoot);
			}
			return _statContainers;
		}
	}
	
	public List<RobotAttribute> 		attributes
	{ 
		get
		{
			// Kept once built. While metaData is null it stays null and is tried again on the next
			// read. A null result from PartManager becomes an empty list, so Count can be read.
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
	
	public bool				isEquipped
	{
		get
		{
			if (metaData != null)
			{
				// The local recipe holds one part hash per category slot, and this part is
				// equipped when its slot holds its hash.
				int hash = CharacterManager.Instance.LocalPlayer.recipe.parts[(int)metaData.category];
				return hash == metaData.hash;
			}
			return false;
		}
	}
	
	public bool				isLocked
	{
		get
		{
			if (metaData != null)
			{
				return metaData.IsLocked;
			}
			// An item with no metaData counts as locked.
			return true;
		}
	}
	
	public bool				isOwned
	{
		get
		{
			if (metaData != null)
			{
				// Free and default parts count as owned without checking the inventory.
				if (metaData.IsFree || metaData.isDefault)
				{
					return true;
				}
				return (EB.Sparx.Hub.Instance.InventoryManager.GetCount(metaData.name) > 0);
			}
			return false;
		}
	}
	
	public bool				canBeUpgraded
	{
		get
		{
			// True until the upgrade progress reaches 100.
			return Profile.Instance.GetPartUpgradeProgress(metaData.hash) < 100.0f;
		}
	}

	/// <summary>
	/// Updates the graphics associated with the item...
	/// </summary>
	public void UpdateArt()
	{
		if (metaData != null)
		{
			bool	bEquipped = isEquipped;
			bool 	bLocked = isLocked;
			bool 	bOwned = isOwned;
			bool	bCanUpgrade = canBeUpgraded;
			
			if (itemEquipped != null)
			{
				// Both states share one banner; equipped wins over on sale.
				if (bEquipped)
				{
					itemEquipped.SetActive(true);
					EB.UIUtils.SetLabelContents(gameObject, "Label", "ID_UI_CAC_STATE_EQUIPPED");
				}
				else if (metaData.onSale)
				{
					itemEquipped.SetActive(true);
					EB.UIUtils.SetLabelContents(gameObject, "Label", "ID_UI_CAC_STATE_ONSALE");
				}
				else
				{
					itemEquipped.SetActive(false);
				}
			}
			
			int 	nTier = PartManager.Instance.GetTier(metaData.hash);
			
			// The tint starts as the tier colour. Championship boss then replaces it, and epic
			// replaces it only when the part is not a boss.
			Color ic = Tuning.Instance.GetTierColor(nTier);
			if (metaData.isChampionshipBoss)
			{
				ic = Tuning.Instance.ColorTint_Championship;
			}
			else if (metaData.isEpic)
			{
				ic = Tuning.Instance.ColorTint_Epic;
			}
			var background = EB.Util.GetObjectExactMatch(gameObject, "ImageBackground");
			if(background != null) {
				var backgroundSprite = background.GetComponent<UISprite>();
				if(backgroundSprite != null) {
					backgroundSprite.color = ic;
				}
			}
			
			
			if (itemTier != null)
			{
				EB.UIUtils.SetLabelContents(itemTier, "LabelTierTitle", metaData.isChampionshipBoss ? "ID_UI_CAC_BOSS" : "ID_UI_CAC_TIER" );
				EB.UIUtils.SetLabelContents(itemTier, "LabelTierValue", nTier.ToString());
				
				if (metaData.isChampionshipBoss)
				{
					ic = Tuning.Instance.ColorTint_Championship;
				}
				else if (metaData.isEpic)
				{
					ic = Tuning.Instance.ColorTint_Epic;
				}
				// The tier sprites are recoloured only for tiers above zero.
				if (nTier > 0 )
				{
					UISprite[]		sprites =  itemTier.GetComponentsInChildren<UISprite>();
					
					foreach (UISprite s in sprites)
					{
						s.color = ic;
					}
				}
			}
			
			// The owned and cost markers are always hidden here.
			if (itemOwned != null)
			{
				itemOwned.SetActive(false);
			}
			
			if (itemCost != null)
			{
				itemCost.SetActive(false);
			}
			
			if (lockedContainer != null)
			{
				// The locked overlay shows only for a part that is locked and not owned.
				lockedContainer.SetActive(bLocked && !bOwned);
			}
			
			if (spriteHighlight != null)
			{
				spriteHighlight.enabled = isHighlighted;
			}
			
			BuildStatsInfo();
		}
	}

	/// <summary>
	/// Called when we get clicked on to show the preview of an item.
	/// </summary>
	/// <param name="caller">
	/// The caller, which should always be me...
	/// </param>
	public void OnPreview(GameObject caller)
	{
		// Looks for a MyRobotUI on an ancestor and asks it to preview this part in its category
		// slot.
		MyRobotUI m = EB.Util.FindComponentUpwards<MyRobotUI>(gameObject);
		m.PreviewPart((CharacterDB.Category)metaData.category, metaData.hash);
	}
	
	/// <summary>
	/// Load this instance.
	/// </summary>
	public override void Load()
	{
		// Uses a texture found directly in the assets when there is one; otherwise the base
		// GridItem loading is used.
		if (EB.Assets.Exists(texturePath))
		{
			Texture2D texture = EB.Assets.Load<Texture2D>( texturePath );
			OnTextureLoaded(texture);
		}
		else
		{
			base.Load();
		}
		if (metaData != null)
		{
			_all[metaData.hash] = this;
		}
	}
	
	/// <summary>
	/// Unload this instance.
	/// </summary>
	public override void Unload()
	{
		if (EB.Assets.Exists(texturePath))
		{
			EB.Assets.Unload(texturePath);
		}
		else
		{
			base.Unload();
		}
		if (metaData != null)
		{
			_all.Remove(metaData.hash);
		}
	}

	// some private routines and variables to cache off values in the prefab...

	private UISlicedSprite 	_spriteHighlight;
	
	private GameObject		_itemCost;
	private GameObject 		_itemEquipped;
	private GameObject 		_itemOwned;
	private GameObject 		_itemTier;
	private GameObject 		_lockedContainer;

	private List<GameObject>					_statContainers;	
	private List<RobotAttribute>				_attributes;
		
	private float			statYDelta;
	private float			statDefaultY;

	private Vector3			defaultTopStatPosition;
	private Vector3			defaultBottomStatPosition;
	
	protected override void OnAwake()
	{
		base.OnAwake();
		
		// There must be at least four rows. The row spacing is a quarter of the distance from row
		// 0 to row 3: tops at y 0 and -60 give -15. With fewer rows both positions stay zero, so
		// the spacing is 0.
		if (statContainers.Count > 3)
		{
			defaultTopStatPosition = statContainers[ 0 ].transform.localPosition;
			defaultBottomStatPosition = statContainers[ 3 ].transform.localPosition;
		}
		
		float topStatY = defaultTopStatPosition.y;
		float bottomStatY = defaultBottomStatPosition.y;
		
		statYDelta = (bottomStatY - topStatY) / 4.0f;
		
		GameObject statPanel = EB.Util.GetObjectExactMatch(gameObject, "ItemStats");
		if (statPanel != null)
		{
			// Saves the panel's starting height as the fixed base from which BuildStatsInfo moves
			// it.
			statDefaultY = EB.Util.GetObjectExactMatch(gameObject, "ItemStats").transform.localPosition.y;
		}
		
		GameObject equippedPanel = EB.Util.GetObjectExactMatch(gameObject, "ItemEquipped");
		UILabel equipppedLabel = EB.Util.FindComponent<UILabel>(equippedPanel);
		if (equipppedLabel != null)
		{
			EB.UIUtils.AssignTextAndResize(equipppedLabel, equipppedLabel.text, equipppedLabel.transform.localScale);
		}
	}

	private void BuildStatsInfo()
	{
		GameObject statRoot = EB.Util.GetObjectExactMatch(gameObject, "ItemStats");
		if (statRoot == null)
		{
			return;
		}
		
		// Stats show when the part is unlocked or owned; rows past the number of attributes are
		// hidden.
		bool show = !isLocked || isOwned;
		for (int i = 0; i < statContainers.Count; i++)
		{
			statContainers[i].SetActive(show && i < attributes.Count);
		}
		
		Transform tf = statRoot.transform;
		Vector3 vTemp = tf.localPosition;

		int missingCount = statContainers.Count - attributes.Count;

		// Moves the panel by half a row spacing for each unused row. With 4 rows, 2 attributes and
		// spacing -15, y = default - 15.
		vTemp.y = statDefaultY + ((statYDelta / 2) * missingCount);
		
		tf.localPosition = vTemp;
		
		for (int i = 0; i < attributes.Count; i++)
		{
			UISprite sprite = EB.Util.FindComponent<UISprite>(statContainers[i]);
			
			RobotAttribute.RobotAttributeType type = attributes[ i ].type;
			
			string sType = type.ToString();
			
			float attribValue = PartManager.Instance.GetUpgradedPartAttributeValue(metaData.hash, type );
			
			// The sprite name is the attribute name in lower case after "attrib_", so Health
			// becomes "attrib_health".
			sprite.spriteName = "attrib_" + sType.ToLower();

			if (type != RobotAttribute.RobotAttributeType.Health)
			{
				// Values other than health are multiplied by ten, then all are rounded to whole
				// numbers: 1.24 becomes "12".
				attribValue *= 10.0f;
			}
			EB.UIUtils.SetLabelContents(statContainers[i], "Value", attribValue.ToString("0"));
		}
	}
	
	private static int StatContainerComparison( GameObject g1, GameObject g2 )
	{
		// Compares the names as text, so digits sort character by character: "Stat10" comes before
		// "Stat2".
		return g1.name.CompareTo( g2.name );
	}
}
