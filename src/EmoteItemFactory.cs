/*
 * Supplies emote entries to a grid: CreateItem adds a prefab instance under targetGrid and fills
 * it from EmoteManager, and OnInit tells ancestors that the factory is ready.
 */
using UnityEngine;

public class EmoteItemFactory : GridItemFactory
{
  public override int GetNumItems()
  {
    return EmoteManager.Instance.Emotes.Length;
  }
  
  public override int GetDefaultIndex()
  {
    return 0;
  }
  
  public override GameObject CreateItem(int index)
  {
    var obj = NGUITools.AddChild(targetGrid, itemPrefab);
    var script = EB.Util.FindComponent<EmoteUiItem>(obj);

    Cleanup(obj);

    string name = string.Empty;
    // An index at or beyond the emote count produces a slot flagged empty and named with "(empty)"
    // instead of an emote.
    if (index < GetNumItems())
    {
      name = EmoteManager.Instance.Emotes[index];
      
      script.emoteName = name;
      obj.name = string.Format("[{0}]{1} {2}", index, itemPrefab.name, name);
      script.isEmpty = false;
    }
    else
    {
      obj.name = string.Format("[{0}]{1} {2}", index, itemPrefab.name, "(empty)");
      script.isEmpty = true;
    }
    
    return obj;
  }

  public override void OnInit ()
  {
    // Passes this factory to any ancestor that handles OnEmoteItemsReady.
    base.gameObject.SendMessageUpwards("OnEmoteItemsReady", this);
  }
}
