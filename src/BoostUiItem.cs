/*
 * View for one boost entry in a grid. Awake looks up the child labels, buttons, lock group and
 * count badge, remembers the badge's starting color and removes any UIPanel on the object.
 * SetMetaData stores the metadata, loads the item prefab and calls Refresh, which shows lock or
 * count state from the metadata and the owned count, dims the image when none are owned, and asks
 * the texture pool for the texture path taken from the prefab's BoostItem.
 */
using UnityEngine;
using EB.Sparx;

public class BoostUiItem : MonoBehaviour
{
    InventoryDB.MetaData metaData;

    UILabel title;
    public UITexture image;
    UILabel inventoryCount;
    UILabel lockLevel;
    UISprite lockFader;

    GameObject buyButton;
    GameObject unlockButton;
    GameObject lockGroup;
    GameObject inventoryCountGroup;
    GameObject inventoryItemPrefab;
    
    string texturePath;
    
    TextureFade fader;

    UISlicedSprite inventoryCountSprite;
    /// <summary>
    /// Captured in Awake so Refresh can restore the badge color after a count of one turned it red.
    /// </summary>
    Color inventoryCountNormalColor;
    
    void Awake()
    {
        title = EB.Util.GetObjectExactMatch(this.gameObject, "ItemName").GetComponent<UILabel>();
        buyButton = EB.Util.GetObjectExactMatch(this.gameObject, "ButtonBuy");
        unlockButton = EB.Util.GetObjectExactMatch(this.gameObject, "ButtonUnlock");
        image = EB.Util.GetObjectExactMatch(this.gameObject, "ItemTexture").GetComponent<UITexture>();
        inventoryCountGroup = EB.Util.GetObjectExactMatch(this.gameObject, "ItemCount");
        inventoryCount = EB.Util.GetObjectExactMatch(this.gameObject, "ItemCountLabel").GetComponent<UILabel>();
        
        inventoryCountSprite = inventoryCountGroup.GetComponentInChildren<UISlicedSprite>();
        inventoryCountNormalColor = inventoryCountSprite.color;
        
        lockGroup = EB.Util.GetObjectExactMatch(this.gameObject, "Lock");
        lockLevel = EB.Util.GetObjectExactMatch(lockGroup, "LockLabel").GetComponent<UILabel>();
        lockFader = EB.Util.GetObjectExactMatch(lockGroup, "fader").GetComponent<UISprite>();
        
        fader = this.GetComponent<TextureFade>();          

        UIPanel p = this.GetComponent<UIPanel>();
        
        if (p != null)
        {
            // Without its own panel, this item's widgets are drawn by a panel higher in the
            // hierarchy.
            Destroy(p);
        }
    }
    
    public void SetMetaData(InventoryDB.MetaData m)
    {
        metaData = m;         
        // Loaded once per SetMetaData call so Refresh can read the prefab's BoostItem texture
        // path.
        inventoryItemPrefab = EB.Assets.Load(metaData.assetPrefabPath) as GameObject;
        Refresh();
    }

    public InventoryDB.MetaData GetMetaData()
    {
        return metaData;
    }

    public void Refresh()
    {        
        SetTitle(metaData.friendlyName);
        
        if (unlockButton != null)
        {
            NGUITools.SetActive(unlockButton, this.metaData.IsLocked);
        }

        
        // A non-null current game hides the lock group below, whatever the lock state.
        EB.Sparx.Game g = EB.Sparx.Hub.Instance.GameManager.Game;

        int c = EB.Sparx.Hub.Instance.InventoryManager.GetCount(metaData.name);


        // Default visibility from lock state alone; the block below overrides it when the prefab
        // has a BoostItem.
        NGUITools.SetActive(this.lockGroup, metaData.IsLocked);
        NGUITools.SetActive(this.inventoryCountGroup, !metaData.IsLocked);  

        BoostItem boostInventoryItem = EB.Util.FindComponent<BoostItem>(inventoryItemPrefab);
        // With no BoostItem on the prefab, the previous path is kept and reused for the load
        // below.
        texturePath = boostInventoryItem != null ? boostInventoryItem.uiTexturePath : texturePath;
        if (boostInventoryItem != null && metaData != null)
        {           
            lockLevel.text = metaData.levelRequired.ToString();
            inventoryCount.text = c.ToString();


            if (buyButton != null)
            {
                // Shown only for unlocked items with none owned: unlocked with count 0 shows it,
                // count 2 hides it.
                NGUITools.SetActive(buyButton, !metaData.IsLocked && c == 0);


            }
           

            if (lockGroup != null && g == null)
            {
                NGUITools.SetActive(this.lockGroup, metaData.IsLocked);
            }
            else if (g != null)
            {
                NGUITools.SetActive(this.lockGroup, false);
            }                            
            
            // None owned: the image is drawn at 30% opacity and the count appears only if the item
            // is unlocked.
            if (c == 0)
            {
                NGUITools.SetActive(this.inventoryCountGroup, !metaData.IsLocked);
                if (image != null)
                {
                    image.alpha = 0.3f;                 
                }
            }
            else
            {
                NGUITools.SetActive(this.inventoryCountGroup, true);
                if (image != null)
                {
                    image.alpha = 1f;                    
                }

                // A count of exactly one gets a red badge with white text; two or more use the
                // original badge color with black text.
                inventoryCountSprite.color = (c == 1 ? Color.red : inventoryCountNormalColor);
                inventoryCount.color = (c == 1 ? Color.white : Color.black);
            }

            

            if (metaData.IsLocked)
            {
                // Locked items get a partly opaque fader over them.
                lockFader.alpha = 0.65f;
            }
        }

        // Runs even when the block above was skipped, using whatever texturePath currently holds.
        TexturePoolManager.Instance.LoadTexture(texturePath, OnTextureLoaded);

    }

    void OnTextureLoaded(Texture2D text)
    {
        // A null texture is ignored, leaving the current image in place.
        if (text != null)
        {
            if (image != null)
                image.mainTexture = text;

        }
    }

    public void SetTitle(string s)
    {
        title.text = s;
    }
}
