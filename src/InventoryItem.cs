using System.Xml.Serialization;
using UnityEngine;

public class InventoryItem : MonoBehaviour
{
	/// <summary>
	/// kWeapon and kBoost alias Weapon and Boost. Count is 2, matching the per-category lists in
	/// InventoryDB. The numbers must match MetaData.category in the data.
	/// </summary>
	public enum Category
	{
		Weapon,
		Boost,
		kWeapon = Weapon,
		kBoost = Boost,

		Count,
	}

	/// <summary>
	/// The base class never assigns this, so it stays Weapon (0) unless a subclass sets it, as
	/// BoostItem does in Awake.
	/// </summary>
	protected InventoryItem.Category category;
	
	//This specifies if this is one of the default weapons of the character
	//We can't allow the player to permanently sell these as they need to be there at all times to avoid the error case in RunnerHudImpl.updateWeaponItems()
	public bool IsDefault = false;
	
	// The rivet cost in the editor
	public int Rivets;
	
	// The gears cost in the editor
	public int Gears;

	// Determines unlock cost for this item
	//NOTE: should be deprecated since we are not using unlock rivets for weapons or gears
	public int UnlockRivets;
	public int UnlockGears;

	// Starting count of the item for standard inventory provisioning per user
	public int StartingCount = 0;
	
	public int StoreQuantity = 1;
	
	//Used for key to load friendly name and description from localized string table (.xml)
	public string FriendlyName;
	public string Description;
	
	// Determines level player must reach to unlock/purchase this item
	public int LevelRequired = 1;

	// Sorting order override
	public int SortOrderOverride = -1;

	public int campaignPlusWeight;
	public int campaignPlusCount = 0;

	public string uiTexturePath;

	public bool isHidden = false;
	
	public int privetorItemId;

	public bool isChampionshipTierReward = false;

	public int RevengeSaleQuantity;

	public string itemLevelPrefabName;
	
	public virtual Category ItemCategory { get { return this.category; } }
	
	public bool IsFree 
	{
		// An item is free only when both the rivet and gear costs are zero.
		get { return 0 == Rivets && 0 == Gears; }
	}
	
	public virtual bool IsValid()
	{
		// The base item is never valid. Subclasses override this.
		return (false);
	}
}
