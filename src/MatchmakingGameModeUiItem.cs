/*
 * A selectable game-mode cell in a grid. Its property setters keep the backing fields and the
 * child widgets (ItemName label, ItemIcon sprite, ItemHighlight) in step. A press released without
 * a drag on a non-empty cell sends OnGameModeSelected with gameModeId up the hierarchy.
 */
using UnityEngine;

public class MatchmakingGameModeUiItem : MonoBehaviour
{
	public GameAttributes.GameModeType gameModeId = GameAttributes.GameModeType.Any;
	private string _itemName ;
	private string _itemIcon ;
	private bool _itemSelected;
	private bool _isEmpty = true;
	private bool isDrag;
	
	public float dragThreshold;
	
	public string itemName
	{
		get
		{
			return _itemName;
		}
		set
		{
			_itemName = value;
			EB.UIUtils.SetLabelContents (this.gameObject, "ItemName", value);
		}
	}
	
	public string itemIcon
	{
		get
		{
			return _itemIcon;
		}
		set
		{
			_itemIcon = value;
			EB.Util.GetObjectExactMatch (this.gameObject, "ItemIcon").GetComponent <UISlicedSprite>().spriteName = value;			
		}
	}
	
	public bool itemSelected
	{
		get
		{
			return _itemSelected;
		}
		set
		{
			_itemSelected = value;
			EB.Util.GetObjectExactMatch (this.gameObject, "ItemHighlight").SetActive (value);
		}
	}
	
	public bool isEmpty
	{
		get
		{
			return _isEmpty;
		}
		set
		{
			_isEmpty = value;
			// An empty cell hides its icon, and OnPress ignores it.
			EB.Util.GetObjectExactMatch (this.gameObject, "ItemIcon").SetActive (!value);
		}
	}
	
	void Awake ()
	{
		isDrag = false;
	}
	
	void OnDrag(Vector2 delta)
	{
		// Compares squared lengths to avoid a square root: with dragThreshold 5, a delta of (3,4)
		// has sqrMagnitude 25, which is not above 25, so it is not a drag. Each delta is tested on
		// its own, not summed across events.
		if ( delta.sqrMagnitude > dragThreshold * dragThreshold )
		{
			isDrag = true;
		}
	}
	
	void OnPress(bool down)
	{
		if (!down && !isDrag && !isEmpty)
		{
			SendMessageUpwards ("OnGameModeSelected", gameModeId);
		}
		// Reset on both press and release, so a drag suppresses only the release that ends it.
		isDrag = false;
	}
}
