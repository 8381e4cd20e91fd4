/*
 * Builds level entries for a selection grid, one per name in Setup.Instance.Levels. CreateItem
 * clones itemPrefab into the grid, stores the index, names the object after the index and level,
 * and fills in the localized level name. An index past the last level gives an empty slot with
 * campaignIndex -1, a blank label and no completion mark.
 */
using UnityEngine;
using EB;

public class CampaignLevelSelectUiItemFactory : GridItemFactory
{
	public GameAttributes.CampaignGameModeType campaignGameModeType 
	= GameAttributes.CampaignGameModeType.Story;
	
	public override void OnInit() {}
	
	public override int GetNumItems()
	{
		return Setup.Instance.Levels.Length;
	}
	
	public override int GetDefaultIndex() { return 0; }

	public override GameObject CreateItem(int index)
	{
		GameObject obj = (GameObject)GameObject.Instantiate(itemPrefab);
		CampaignLevelSelectInteractive interactive = obj.FindComponent<CampaignLevelSelectInteractive>();
		obj.transform.parent = targetGrid.transform;
		
		// e.g. with 4 levels, index 5 gives an object named "<prefab>([5] empty)" with a blank
		// label.
		if(index < GetNumItems())
		{			
			string l = Setup.Instance.Levels[index];
			string levelName = GameAttributes.GetLocalizedValue(GameAttributes.AttributeType.Level, l);
			interactive.campaignIndex = index;
			
			obj.name = string.Format("{0}([{1}] {2})", itemPrefab.name, interactive.campaignIndex, l);
			
			EB.UIUtils.SetLabelContents(obj, "LabelItemName", levelName);
			
			bool isStoryDone = false;
			if(campaignGameModeType == GameAttributes.CampaignGameModeType.Story)
			{
				isStoryDone = UnityEngine.Random.Range(0f, 1f) < 0.5f;	
			}
			
			obj.GetObjectExactMatch("TaskComplete").SetActive(isStoryDone);
		}
		else
		{
			interactive.campaignIndex = -1;
			obj.name = string.Format("{0}([{1}] {2})", itemPrefab.name, index, "empty");
			EB.UIUtils.SetLabelContents(obj, "LabelItemName", "");
			obj.GetObjectExactMatch("TaskComplete").SetActive(false);
		}
		
		return obj;
	}
}
