/*
 * Supplies grid items for the boost category of the inventory database. The item count is the
 * length of that category list. CreateItem adds the prefab under the grid and fills name, owned
 * count, description and texture path from the metadata at the index, then hands the metadata to
 * the item's BoostUiItem. An index past the list produces a blank placeholder with the fallback
 * texture.
 */
using System.Collections.Generic;
using UnityEngine;

public class BoostUiItemFactory : GridItemFactory
{

    public override int GetNumItems()
    {
        List<InventoryDB.MetaData> meta = InventoryDB.GetCategoryList(InventoryItem.Category.Boost);
        return meta.Count;
    }

    public override int GetDefaultIndex()
    {
        return 0;
    }

    public override GameObject CreateItem(int index)
    {

        // The grid item is created before the index check, so every call returns an object, even
        // past the list.
        GameObject newItem = NGUITools.AddChild(targetGrid, itemPrefab);            
        GridItem gridItem = EB.Util.FindComponent<GridItem>(newItem);

        List<InventoryDB.MetaData> boostMeta = InventoryDB.GetCategoryList(InventoryItem.Category.Boost);
       

        if (index < boostMeta.Count)
        {
            
            InventoryDB.MetaData meta = boostMeta[index];

            

            // Example: prefab "Cell", index 2, boost "Speed" gives "Cell([2] Speed)".
            newItem.name = string.Format("{0}([{1}] {2})", itemPrefab.name, index, meta.name);
            GameObject boostGameObject = EB.Assets.Load(meta.assetPrefabPath) as GameObject;
            InventoryItem boostInventoryItem = EB.Util.FindComponent<InventoryItem>(boostGameObject);

            string texturepath = boostInventoryItem.uiTexturePath;
            // Fallback texture for boosts without a UI texture path, also used by the placeholder
            // below.
            if (string.IsNullOrEmpty(texturepath))
            {
                texturepath = "weapon_ui/UI_weapon_coming_soon";
            }
           
            gridItem.texturePath = texturepath;
            
            // Shows the internal name when no friendly name is set.
            EB.UIUtils.SetLabelContents(newItem, "ItemName", string.IsNullOrEmpty(meta.friendlyName)?meta.name:meta.friendlyName);
            
            EB.UIUtils.SetLabelContents(newItem, "Count", EB.Sparx.Hub.Instance.InventoryManager.GetCount(meta.name).ToString());
            EB.UIUtils.SetLabelContents(newItem, "ItemDescription", meta.description);

            BoostUiItem uiItem = newItem.GetComponent<BoostUiItem>();
            uiItem.SetMetaData(meta);
        
        }
        else
        {
            gridItem.texturePath = "weapon_ui/UI_weapon_coming_soon";
            EB.UIUtils.SetLabelContents(newItem, "ItemName", string.Empty);
            EB.UIUtils.SetLabelContents(newItem, "Count", string.Empty);
            EB.UIUtils.SetLabelContents(newItem, "ItemDescription", string.Empty);
            
        }

        return newItem;
    }

    public override void OnInit()
    {
        // Notifies ancestors that creation finished; DontRequireReceiver avoids an error when no
        // ancestor handles the message.
        this.gameObject.SendMessageUpwards("OnItemCreationComplete", this.gameObject, SendMessageOptions.DontRequireReceiver);
    }
}
