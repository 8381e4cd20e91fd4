/*
 * Shows the stock count for one inventory item, or ∞ when the item or the whole inventory is free.
 * A tap is reported to parent objects as an item selection unless the touch was a drag.
 */
using UnityEngine;

public class InventoryUiItem : MonoBehaviour
{
    public InventoryDB.MetaData metaData;
    private bool isDrag;

    public void Awake()
    {
        isDrag = false;
    }
	
    public void UpdateCount()
    {
        if (metaData != null)
        {
            string countStr = EB.Sparx.Hub.Instance.InventoryManager.GetCount(metaData.name).ToString();

            if (metaData.IsFree || EB.Sparx.Hub.Instance.InventoryManager.EverythingFree)
            {
                countStr = "∞";
            }
            
            EB.UIUtils.SetLabelContents(gameObject, "Count", countStr);
        }
    }

    private void OnInventoryUpdated()
    {
        UpdateCount();
    }
    
    private void OnDrag(Vector2 delta)
    {
        isDrag = true;
    }

    private void OnPress(bool down)
    {
        // A release that follows a drag is not a selection, and the drag flag is cleared on every
        // press and release.
        if (!down && !isDrag && metaData != null)
        {
            SendMessageUpwards("OnItemSelected", metaData);
        }

        isDrag = false;
    }
}
