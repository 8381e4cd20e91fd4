/*
 * Drives one weapon tile: its name, texture, ammo count, lock, no-ammo and sale markers, and an
 * optional level bar. Awake caches child objects by name and reads the game mode once. SetMetaData
 * stores the item and calls Refresh, which updates the count, the level and then the title. It
 * also swaps the pooled texture, releasing the previous one first. The isInGame and inInventory
 * flags passed to SetMetaData decide how locks, sale effects and low-ammo colours appear.
 * OnInventoryUpdated recounts the same item by name.
 */
using UnityEngine;
using EB;
using EB.Sparx;

public class WeaponUiItemInGame : MonoBehaviour
{
  /// <summary>
  /// Counts above this show as infinity.
  /// </summary>
  private const int	numberBeyondMeasure = 99999;

	void Awake()
	{
    UIPanel p = this.GetComponent<UIPanel>();
    Destroy(p);

    title = this.transform.Find("ItemName").GetComponent<UILabel>();
		image = this.transform.Find("ItemTexture").GetComponent<UITexture>();

		inventoryCountGroup = this.transform.Find("ItemCount").gameObject;
    inventoryCount = this.inventoryCountGroup.transform.Find("ItemCountLabel").GetComponent<UILabel>();
    inventoryCountIcon = inventoryCountGroup.GetComponentInChildren<UISlicedSprite>();
    defaultInventoryCountIconColor = inventoryCountIcon.color;

    lockGroup = this.transform.Find("Lock").gameObject;
    lockLevel = this.lockGroup.transform.Find("LockLabel").GetComponent<UILabel>();

    noAmmoGroup = this.transform.Find("NoAmmo").gameObject;

    // The ItemLevel child is optional. When it is missing, weaponLevelContainer stays null and all
    // level display is skipped.
    Transform itemLevel = this.transform.Find("ItemLevel");
    if (itemLevel != null)
    {
      weaponLevelContainer = itemLevel.gameObject;
      if (weaponLevelContainer != null)
      {
        weaponLevelProgress = weaponLevelContainer.transform.Find("Progress").gameObject;
        weaponLevelMax = weaponLevelContainer.transform.Find("Max").gameObject;
        weaponLevelMax.SetActive(false);

        weaponLevel = weaponLevelProgress.transform.Find("LVL").GetComponent<UILabel>();
        weaponLevelBar = weaponLevelProgress.transform.Find("Bar").GetComponent<UISprite>();
        itemNameLevel = itemLevel.Find("ItemName").GetComponent<UILabel>();
        // The bar's starting x scale is taken as a full bar, and progress scales it as a fraction
        // of this.
        maxLevelBarWidth = weaponLevelBar.transform.localScale.x;
      }
    }

    fader = this.GetComponent<TextureFade>();

    GameAttributes.ModeType mode = GameAttributes.GetMode(GameAttributes.GetValue(GameAttributes.AttributeType.Mode));
    isSP = mode == GameAttributes.ModeType.SP;
    isTutorial = GameAttributes.IsTutorialGameMode();
  }

	void OnDestroy()
	{
    ReleaseWeaponTexture();
	}

  public void SetMetaData(InventoryDB.MetaData m, bool inGame = true, bool isInventory = false)
  {
    metaData = m;
    isInGame = inGame;
    inInventory = isInventory;

    Refresh();
  }

  public InventoryDB.MetaData GetMetaData()
  {
    return metaData;
  }

  public void SetItemCount(int count)
  {
    itemCount = count;

    // Free items show infinity only outside single player, and any count above 99999 does too.
    if ((metaData.IsFree && !isSP) || (itemCount > numberBeyondMeasure))
    {
      // Show infinity because we have unlimited
      inventoryCount.text = "∞".ToString();
      SetNormalAmmoCount();
      noAmmoGroup.SetActive(false);
    }
    else if (isSP && isTutorial)
    {
      // hack to show infinity ammo in single player tutorial, without showing the giant multiplayer infinity...sheesh!
      inventoryCount.text = "∞".ToString();
      SetNormalAmmoCount();
      noAmmoGroup.SetActive(false);
    }
    else
    {
      // Show the count we have, even for free stuff in MP
      inventoryCount.text = itemCount.ToString();
      // With no ammo, the texture is dimmed to 0.3 alpha and the no-ammo marker shown. The count
      // is hidden for locked items so the lock shows alone.
      if (itemCount == 0)
      {
        NGUITools.SetActive(inventoryCountGroup, !metaData.IsLocked);
        image.alpha = 0.3f;
        SetLowAmmoCount();
        noAmmoGroup.SetActive(true);
      }
      else if (itemCount == 1)
      {
        NGUITools.SetActive(inventoryCountGroup, true);
        image.alpha = 1;
        SetLowAmmoCount();
        noAmmoGroup.SetActive(false);
      }
      else
      {
        NGUITools.SetActive(inventoryCountGroup, true);
        image.alpha = 1;
        SetNormalAmmoCount();
        noAmmoGroup.SetActive(false);
      }
    }


    GameObject saleEffect = EB.Util.GetObjectExactMatch(this.gameObject, "SaleBundle");

    // Outside the game, the lock follows the locked flag alone and replaces the no-ammo marker.
    // Championship tier rewards keep the lock icon but hide its level text.
    if (!isInGame)
    {
      NGUITools.SetActive(lockGroup, metaData.IsLocked);

      if (metaData.IsLocked)
      {
        noAmmoGroup.SetActive(false);
      }

      // SPECIFIC CASE FOR CHAMPIONSHIP TIER REWARD
      NGUITools.SetActive(EB.Util.GetObject(lockGroup, "LVL"), (metaData.IsLocked && !metaData.isChampionshipTierReward));
      NGUITools.SetActive(EB.Util.GetObject(lockGroup, "LockLabel"), (metaData.IsLocked && !metaData.isChampionshipTierReward));
    }
    else
    {
      // In game, the lock shows only for a locked item that has no ammo.
      NGUITools.SetActive(lockGroup, metaData.IsLocked && itemCount == 0);
      saleEffect.SetActive(false);
    }

    // Runs after the in-game branch, so an in-game inventory tile still shows its sale marker.
    if (!isInGame || inInventory)
    {
      saleEffect.SetActive(metaData.onSale);
    }
  }

  public void SetItemLevel(InventoryDB.MetaData metadata)
  {
    // don't worry about it, we don't do weapons levels for this weapons
    if (weaponLevelContainer == null)
    {
      return;
    }

    if (!ItemLevelManager.Instance.CanItemLevel(metadata.hash))
    {
      weaponLevelContainer.SetActive(false);
      return;
    }

    // infinite ends true only when all three aux flags are set, and only then is the bar kept
    // while the inventory is overridden.
    bool infinite = GameAttributes.IsAuxFlagSet(GameAttributes.AuxFlagsType.kResetable);
    if (infinite)
    {
      infinite = GameAttributes.IsAuxFlagSet(GameAttributes.AuxFlagsType.kDetonationVis);
    }

    if (infinite)
    {
      infinite = GameAttributes.IsAuxFlagSet(GameAttributes.AuxFlagsType.kInfiniteAmmo);
    }

    if (!infinite && Hub.Instance.InventoryManager.IsOverriden)
    {
      weaponLevelContainer.SetActive(false);
      return;
    }

    weaponLevelContainer.SetActive(true);

    //----------- now look at the itemLevelData
    int hash = metadata.hash;
    int weaponLevel = ItemLevelManager.Instance.GetLevel(hash);
    int uses = ItemLevelManager.Instance.GetUses(hash);

    ItemLevelData.Level lvlup = ItemLevelManager.Instance.GetLevelData(hash, weaponLevel + 1);

    if (ItemLevelManager.Instance.IsMaxLevel(hash))
    {
      isMaxLevel = true;
      this.weaponLevel.text = EB.Localizer.GetString("ID_UI_ITEM_LEVEL_MAX_LEVEL");
      Vector3 scale = weaponLevelBar.transform.localScale;
      scale.x = maxLevelBarWidth;
      weaponLevelBar.enabled = true;
      weaponLevelBar.transform.localScale = scale;

      // Reuses a tween left from an earlier refresh. The random delay of 0 to 1 s staggers the
      // ping-pong pulse across tiles.
      TweenColor c = weaponLevelBar.gameObject.GetComponent<TweenColor>();
      if (c == null)
      {
        c = weaponLevelBar.gameObject.AddComponent<TweenColor>();
      }

      c.from = LevelColor;
      c.to = MaxLevelColor;
      c.duration = MaxLevelPulseDuration;
      c.delay = Random.Range(0f, 1f);
      c.style = UITweener.Style.PingPong;
    }
    else
    {
      isMaxLevel = false;
      // Example: 3 uses toward a level needing 12 gives p = 0.25 and a bar a quarter of full
      // width. The label shows the next level, not the current one.
      float p = Mathf.Clamp((float)uses / (float)lvlup.uses, 0, 1);

      this.weaponLevel.text = EB.Localizer.Format("ID_UI_ITEM_LEVEL_FORMAT", weaponLevel + 1);
      Vector3 scale = weaponLevelBar.transform.localScale;

      if (p == 0)
      {
        // At zero progress the bar is hidden rather than scaled to zero width.
        weaponLevelBar.enabled = false;
      }
      else
      {
        weaponLevelBar.enabled = true;
        scale.x = maxLevelBarWidth * p;
        weaponLevelBar.transform.localScale = scale;
      }

      // Removes a max-level pulse left from an earlier refresh and restores the bar to yellow.
      TweenColor c = weaponLevelBar.gameObject.GetComponent<TweenColor>();
      if (c != null)
      {
        weaponLevelBar.color = Color.yellow;
        c.enabled = false;
        Destroy(c);
      }
    }
  }

	// when item count is 1, this is low ammo color!
	public void SetLowAmmoCount()
	{
    // Outside the game, low ammo uses normal colours.
    if (!isInGame)
    {
      // Don't want to show the alert if we are in the shop or something!!
      SetNormalAmmoCount();
    }
    else
    {
      inventoryCountIcon.color = new Color(1,0,0,1);
      inventoryCount.color = new Color(1,1,1,1);
    }
  }

  // Otherwise, this is normal ammo color
  public void SetNormalAmmoCount()
  {
    inventoryCountIcon.color = defaultInventoryCountIconColor;
    inventoryCount.color = new Color(0, 0, 0, 1);
  }

  public int GetItemCount()
  {
    return itemCount;
  }

  // Callback. Anything that needs to be updated because of an inventory change goes in here
  void OnInventoryUpdated()
  {
    SetItemCount(Hub.Instance.InventoryManager.GetCount(metaData.name));
  }

  // Update the count count number and the title
  public void Refresh()
  {
    if (metaData != null)
    {
      lockLevel.text = metaData.levelRequired.ToString();
      // SetItemLevel runs before SetTitle because SetTitle chooses its label from whether the
      // level container is active.
      SetItemCount(Hub.Instance.InventoryManager.GetCount(metaData.name));
      SetItemLevel(metaData);
    }

    SetTitle(metaData.friendlyName);
    ReleaseWeaponTexture();

    // The path is stored before loading so OnTextureLoaded can reject textures from an older
    // request.
    weaponTexturePath = metaData.uiTexturePath;
    // We're caching previously downloaded textures, so maybe this one is already in the cache and will be available right away as an asset.
    TexturePoolManager.Instance.LoadTexture(weaponTexturePath, OnTextureLoaded);

  }

  public void OnTextureLoaded(Texture2D t)
  {
    // Only set this if we're still the same, as how we're being reused means textures get downloaded before enough information
    // is sent to this screen to know exactly which weapon to show
    if (image != null && t != null && t.name == weaponTexturePath)
    {
      // The name check drops textures that arrive after the tile has moved on to another item.
      image.mainTexture = t;
		  fader.SetTexture(image);
      if (staticPanelController != null)
      {
        staticPanelController.ToggleStaticWidgets();
      }
    }
  }

  private void ReleaseWeaponTexture()
  {
    if (!string.IsNullOrEmpty(weaponTexturePath))
    {
      TexturePoolManager.Instance.ReleaseTexture(weaponTexturePath);
      // Clearing the path means a later call, such as from OnDestroy, does not release the same
      // texture twice.
      weaponTexturePath = null;
    }
  }

  // Set the title appropriately!
  public void SetTitle(string s)
  {
    // With the level bar showing, the name goes to the label inside the level area. Both labels
    // are sized against the title's scale.
    if (weaponLevelContainer != null && weaponLevelContainer.activeSelf == true)
    {
      title.enabled = false;
      itemNameLevel.enabled = true;
      UIUtils.AssignTextAndResize(itemNameLevel, s, title.transform.localScale);
    }
    else
    {
      title.enabled = true;
      if (itemNameLevel != null)
      {
        itemNameLevel.enabled = false;
      }
      UIUtils.AssignTextAndResize(title, s, title.transform.localScale);
    }
  }

  public StaticPanelController staticPanelController;
  private InventoryDB.MetaData 	metaData;

  private UILabel 		title;
  private UILabel 		inventoryCount;
  private GameObject	inventoryCountGroup;
  private GameObject 	lockGroup;
  private GameObject	noAmmoGroup;

  private UILabel			lockLevel;
	private UISlicedSprite	inventoryCountIcon;

  private GameObject weaponLevelContainer;
  private GameObject weaponLevelProgress;
  private GameObject weaponLevelMax;
  private UILabel weaponLevel;
  private UISprite weaponLevelBar;
  private UILabel itemNameLevel;

  public Color LevelColor = Color.yellow;
  public Color MaxLevelColor = Color.red;
  public float MaxLevelPulseDuration = .5f;
  [System.NonSerialized] public UITexture	image;
  private TextureFade 	fader;

  private bool 	isInGame;
  private bool	isSP;
  private bool	isTutorial;
  private int		itemCount;
  private string  weaponTexturePath;

  private float maxLevelBarWidth;
  private bool isMaxLevel = false;

  private bool inInventory;

  private UILabel activeTitle;

  private Color defaultInventoryCountIconColor;
}
