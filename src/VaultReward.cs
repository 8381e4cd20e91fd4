/*
 * Provides reward cells that carry an index and report whether they are ready to animate. The
 * weapon and part subclasses request an icon texture through TexturePoolManager and report ready
 * only after it has arrived. PrepareForAnimation marks every widget cached in Awake as changed.
 */
using UnityEngine;

public class VaultReward : MonoBehaviour
{
    /// <summary>
    /// Assigned by the subclasses' SetData and read back through GetIndex.
    /// </summary>
    protected int index;

    public int GetIndex()
    {
        return index;
    }

    public virtual void PrepareForAnimation() { }

    /// <summary>
    /// Cells without a texture to wait for are ready at once.
    /// </summary>
    public virtual bool IsReady()
    {
        return true;
    }
}

public class VaultRewardCAC : VaultReward
{
    UITexture image;
    bool textureLoaded;
    UIWidget[] cachedWidgets;

    void Awake()
    {
        image = EB.Util.FindComponent<UITexture>(gameObject);
        cachedWidgets = EB.Util.FindAllComponents<UIWidget>(gameObject);
        textureLoaded = false;
    }

    /// <summary>
    /// With null metadata the label reads INVALID_NAME and no texture is requested, so IsReady
    /// stays false.
    /// </summary>
    public void SetData(int index, CharacterDB.MetaData cacMetaData, int quantity)
    {
        string name = "INVALID_NAME";
        if (cacMetaData != null)
        {
            name = cacMetaData.friendlyName;
            TexturePoolManager.Instance.LoadTexture("cac_ui_parts/" + cacMetaData.cacTexturePath, OnTextureLoaded);
        }
        this.index = index;
        EB.UIUtils.SetLabelContents(gameObject, "ItemName", name);
    }

    /// <summary>
    /// A null texture or missing UITexture leaves textureLoaded false; otherwise the texture is
    /// applied and the colour set to white.
    /// </summary>
    public void OnTextureLoaded(Texture2D t)
    {
        if (image != null && t != null)
        {
            image.mainTexture = t;
            textureLoaded = true;
            image.color = Color.white;
        }
    }
    public override void PrepareForAnimation()
    {
        foreach (var widget in cachedWidgets)
        {
            widget.MarkAsChanged();
        }
    }
    public override bool IsReady()
    {
        return textureLoaded;
    }
}

public class VaultRewardWeapon : VaultReward
{
    InventoryDB.MetaData metaData;
    UITexture image;
    bool textureLoaded;
    UIWidget[] cachedWidgets;

    string texturePath;

    void Awake()
    {
        image = EB.Util.FindComponent<UITexture>(gameObject);
        cachedWidgets = EB.Util.FindAllComponents<UIWidget>(gameObject);
        textureLoaded = false;
    }

    /// <summary>
    /// Releases the path recorded by SetData.
    /// </summary>
    void OnDestroy()
    {
        TexturePoolManager.Instance.ReleaseTexture(texturePath);
    }

    /// <summary>
    /// Loads the item's prefab only to read the InventoryItem's UI texture path, then requests that
    /// texture and fills the name and count labels.
    /// </summary>
    public void SetData(int index, InventoryDB.MetaData m, int quantity)
    {
        metaData = m;
        this.index = index;


        var invItem = EB.Assets.Load(metaData.assetPrefabPath) as GameObject;

        InventoryItem inventoryItem = EB.Util.FindComponent<InventoryItem>(invItem);

        texturePath = inventoryItem.uiTexturePath;
        TexturePoolManager.Instance.LoadTexture(texturePath, OnTextureLoaded);

        EB.UIUtils.SetLabelContents(gameObject, "ItemName", m.friendlyName);
        EB.UIUtils.SetLabelContents(gameObject, "ItemCountLabel", quantity);
    }

    public void OnTextureLoaded(Texture2D t)
    {
        if (image != null && t != null)
        {
            image.mainTexture = t;
            textureLoaded = true;
            image.color = Color.white;
        }
    }

    public override void PrepareForAnimation()
    {
        foreach (var widget in cachedWidgets)
        {
            widget.MarkAsChanged();
        }
    }

    public override bool IsReady()
    {
        return textureLoaded;
    }
}
