/*
 * Hosts the emote picker. Awake caches every UIPanel, the grid and a scrolling TableHelperUI. When
 * EmoteItemFactory reports items ready, each EmoteUiItem child joins the table and the UICallback
 * components are pointed at this panel. Selections bubble up from the items, spawn the emote
 * through EmoteManager and hide the panel.
 */
using UnityEngine;

public class EmotesPanel : MonoBehaviour 
{
	public Collider[] buttons;
	
	protected bool isPanelActive = false;
	protected UIPanel[] cachedPanels;
	protected TableHelperUI helperTable;
	protected UIGrid grid;
	
	protected void Awake()
	{
		cachedPanels = EB.Util.FindAllComponents<UIPanel>(gameObject);
		
		grid = gameObject.GetComponentInChildren<UIGrid>();
		
		helperTable = gameObject.AddComponent<TableHelperUI>();
		helperTable.SetDelta(3);
	}
	
	public void ToggleVisibility(GameObject caller)
	{
		ShowPanel(!isPanelActive);
	}
	
	public void ShowPanel(bool show)
	{
		EB.Debug.Log("TRYING TO SHOW PANEL " + show);
		isPanelActive = show;
		foreach (UIPanel ui in cachedPanels)
		{
			// Hiding disables the panels but leaves this object active; only the grid object is
			// deactivated.
			ui.enabled = isPanelActive;
		}
		
		NGUITools.SetActive(grid.gameObject, show);
		
		if (show)
		{
			helperTable.Refresh();
			
			// Parents are told only when the panel opens, never when it closes.
			SendMessageUpwards("OnHudElementOpened", gameObject);
		}
	}
	
	public void OnEmoteSelected(string emoteName)
	{
		EmoteManager.Instance.SpawnEmote(emoteName);
		ShowPanel(false);
	}
	
	public void OnScrollLeft(GameObject caller)
	{
		helperTable.OnScrollLeft();
	}
	
	public void OnScrollRight(GameObject caller)
	{
		helperTable.OnScrollRight();
	}
	
	public void OnEmoteItemsReady(EmoteItemFactory caller)
	{	
		helperTable.Clear();
		
		UICallback[] callbackComps = EB.Util.FindAllComponents<UICallback>(gameObject);
		
		EmoteUiItem[] uiItems = gameObject.GetComponentsInChildren<EmoteUiItem>();
		for (int i = 0; i < uiItems.Length; i++)
		{
			helperTable.AddItem(uiItems[i].gameObject);
		}
		
		foreach (UICallback uiCallback in callbackComps)
		{
			uiCallback.Target = this;
		}
		
		ShowPanel(false);
		
		helperTable.Refresh();
	}
}
