/*
 * Supplies grid items for one character customization category from a cached, filtered and sorted
 * list of CharacterDB parts. RefreshMetadataCache rebuilds that list and shows the grid only when
 * it has entries, and Start fills it with owned parts before the base Start runs. LoadObject fills
 * each new grid cell from the list by index, and UnloadObject releases and destroys it.
 */
using UnityEngine;
using System.Collections.Generic;

public class CacItemFactory : DummyGridItemFactory
{
    public CharacterDB.Category cacCategory;
    private List<CharacterDB.MetaData> categoryMetaData;

    protected override void Start()
    {
        categoryMetaData = new List<CharacterDB.MetaData>();

        RefreshMetadataCache(true);

        base.Start();
    }

    public override int GetNumItems()
    {
        return categoryMetaData.Count;
    }

    public override int GetDefaultIndex()
    {
        return 0;
    }

    /// <summary>
    /// Returns the part's position in the cached list, or -1 when the part is not in it.
    /// </summary>
    public int GetPartIndex(CharacterDB.MetaData data)
    {
        for (int i = 0; i < categoryMetaData.Count; i++)
            if (categoryMetaData[i] == data)
                return i;

        return -1;
    }

    protected override void LoadObject(GameObject parent, int index)
    {
        GameObject newItem = NGUITools.AddChild(parent, itemPrefab);

        CacGridItem item = EB.Util.FindComponent<CacGridItem>(newItem);

        // Indexes past the end of the list still get an item, named with empty and left without
        // metadata.
        if (index < categoryMetaData.Count)
        {

            CharacterDB.MetaData metaData = categoryMetaData[index];

            newItem.name = string.Format("{0}([{1}]{2})", itemPrefab.name, index, metaData.name);
            item.metaData = metaData;
            item.texturePath = "cac_ui_parts/" + metaData.cacTexturePath;

            UITutorialArrow arrow = newItem.AddComponent<UITutorialArrow>();
            arrow.tutorialId = metaData.name;
            // Places the tutorial arrow 120 units up and 50 units along Vector3.back from the
            // item.
            arrow.offset = Vector3.up * 120f + Vector3.back * 50f;
        }
        else
        {
            newItem.name = string.Format("{0}([{1}]{2})", itemPrefab.name, index, "empty");
        }

        item.UpdateArt();
        item.Load();
    }

    protected override void UnloadObject(GameObject parent, int index)
    {
        CacGridItem it = EB.Util.FindComponent<CacGridItem>(parent);
        if (it)
        {
            it.Unload();
            Destroy(it.gameObject);
        }
    }

    public override void OnInit()
    {
        gameObject.SendMessageUpwards("OnCacItemsReady", cacCategory);
    }

    /// <summary>
    /// With showOwned it lists owned parts; otherwise it lists unowned parts that pass the reveal
    /// rules below.
    /// </summary>
    public void RefreshMetadataCache(bool showOwned)
    {
        categoryMetaData.Clear();

        List<CharacterDB.MetaData> categoryData = CharacterDB.GetCategory(cacCategory);

        foreach (CharacterDB.MetaData part in categoryData)
        {
            bool hasPrev = part.previousTierItem != null;

            if (showOwned)
            {
                if (part.IsOwned)
                {
                    categoryMetaData.Add(part);

                    // Don't show this part if its next tier is owned
                    if (part.isChampionshipBoss || part.isEpic)
                    {
                        if (part.nextTierItem != null && part.nextTierItem.IsOwned)
                        {
                            categoryMetaData.Remove(part);
                        }
                    }
                }
            }
            else if (!part.IsOwned)
            {
                bool showAsInfo = true;

                // A previous tier counts as done only at exactly 100 upgrade progress.
                bool prevOwned = hasPrev && (Profile.Instance.GetPartUpgradeProgress(part.previousTierItem.hash) == 100.0f);
                
                // Epics appear only once their previous tier is done, so an epic with no previous
                // tier stays hidden; boss parts must be visible and either have no previous tier
                // or a done one; other parts show if they are visible or their previous tier is
                // done.
                if (part.isEpic)
                {
                    showAsInfo = prevOwned;
                }
                else if (part.isChampionshipBoss)
                {
                    showAsInfo = !part.IsHidden && (!hasPrev || prevOwned);
                }
                else
                {
                    showAsInfo = !part.IsHidden || prevOwned;
                }

                if (showAsInfo)
                    categoryMetaData.Add(part);
            }
        }

        // Owned parts sort first, then CharacterDB.MetaData.Compare orders the rest.
        categoryMetaData.Sort(CompareCacItems);

        targetGrid.SetActive(categoryMetaData.Count > 0);
    }

    private static int CompareCacItems(CharacterDB.MetaData a, CharacterDB.MetaData b)
    {
        if (a.IsOwned && !b.IsOwned)
            return -1;
        else if (!a.IsOwned && b.IsOwned)
            return 1;

        return CharacterDB.MetaData.Compare(a, b);
    }
}
