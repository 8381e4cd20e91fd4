/*
 * One level cell: Awake caches its ItemName label, ItemTexture and ItemHighlight widgets, clears
 * the name and hides the highlight. The factory and the level-select screen later set its name,
 * levelId and border.
 */
using UnityEngine;

public class MatchmakingLevelSelectUiItem : MonoBehaviour
{
	public int levelId;
	private UILabel label;
	private UITexture texture;
	private UISlicedSprite border;
	
	void Awake ()
	{
		label = EB.Util.GetObjectExactMatch (gameObject, "ItemName").GetComponent<UILabel>();
		texture = EB.Util.GetObjectExactMatch (gameObject, "ItemTexture").GetComponent<UITexture>();
		border = EB.Util.GetObjectExactMatch (gameObject, "ItemHighlight").GetComponent<UISlicedSprite>();
		
		label.text = string.Empty;
		EnableBorder (false);
	}
	
	public void EnableBorder (bool enable)
	{
		NGUITools.SetActive (border.gameObject, enable);
	}
	
	public void SetItemName (string s)
	{
		// Looks the label up by name again rather than using the cached label field.
		EB.UIUtils.SetLabelContents (gameObject, "ItemName", s);
	}

}
