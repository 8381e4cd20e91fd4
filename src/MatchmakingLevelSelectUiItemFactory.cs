/*
 * Supplies level cells to a GridItemFactory grid. Init builds levelInfo from
 * Setup.Instance.Levels, skipping excluded levels and pairing each internal name with its
 * localized name. CreateItem then fills one cell per index, and OnInit notifies the level-select
 * screen that creation is done.
 */
using UnityEngine;

public class MatchmakingLevelSelectUiItemFactory : GridItemFactory
{
	private class LevelInfo
	{
		public string localizedName;
		public string internalName;
		
		public LevelInfo (string localizedName, string internalName)
		{
			this.internalName = internalName;
			this.localizedName = localizedName;
		}
	}
	
	private System.Collections.Generic.List<LevelInfo> levelInfo;


	public override int GetNumItems ()
	{
		return levelInfo.Count;
	}
	
	public override GameObject CreateItem (int index)
	{
		GameObject retval = NGUITools.AddChild (targetGrid, itemPrefab);
		MatchmakingLevelSelectUiItem myScript = EB.Util.FindComponent<MatchmakingLevelSelectUiItem> (retval);
		GridItem gridScript = EB.Util.FindComponent<GridItem> (retval);
		Cleanup(retval);
	
		if (index < GetNumItems())
		{
			// The object name records the index and internal level: prefab LevelItem at index 2
			// for level dock gives LevelItem([2] dock), and the thumbnail path becomes
			// levelthumb_ui/ui_dock.
			retval.name = string.Format("{0}([{1}] {2})", itemPrefab.name, index, levelInfo[index].internalName);
			myScript.levelId = index;
			myScript.SetItemName (levelInfo[index].localizedName);
			myScript.EnableBorder (false);
			gridScript.texturePath = "levelthumb_ui/ui_"+levelInfo[index].internalName;
		}
		else
		{
			// Past the end, the cell gets no thumbnail and keeps the blank name Awake set.
			gridScript.texturePath = string.Empty;
		}

		return retval;
	}
	
	public override int GetDefaultIndex ()
	{
		return 0;
	}	
	
	public override void OnInit ()
	{
		gameObject.SendMessageUpwards ("OnLevelSelectItemCreationComplete", gameObject, SendMessageOptions.DontRequireReceiver);
	}
	
	protected override void Init ()
	{
		// Create the local data
	 	levelInfo = new System.Collections.Generic.List<LevelInfo>();
		 
		foreach (string level in Setup.Instance.Levels)
		{
			if (!Setup.Instance.IsExcluded(level))
			{
				string localizedName = GameAttributes.GetLocalizedValue(GameAttributes.AttributeType.Level, level);
				LevelInfo newLevelInfo = new LevelInfo(localizedName, level);
				levelInfo.Add (newLevelInfo);
			}
		}
	 	
		// levelInfo is filled before base.Init because GetNumItems and CreateItem read it and
		// would fail on a null list.
		base.Init ();
	}
}
