/*
 * Always lists owned parts, because RefreshPartsData passes true. When a strip reports a centred
 * part, it opens UpgradeUI for that part unless UpgradeUI is already open. Closing sends
 * OnSubscreenClose to MyRobotUI, which refreshes its strips and the character, before the popup
 * closes itself.
 */
using UnityEngine;

// The owned parts that can be upgraded, over MyRobotUI; UpgradeUI opens for the part at the centre of a strip.
public class MyRobotUpgradeUI : PopupScript
{
	public void RefreshPartsData()
	{
		foreach (CacItemFactory factory in GetComponentsInChildren<CacItemFactory>())
		{
			factory.RefreshMetadataCache(true);
			factory.Reset();
		}
	}

	/// <summary>
	/// Only lays out the grid again; unlike MyRobotUI, it does not refill it here.
	/// </summary>
	private void OnCacItemsReady(CharacterDB.Category category)
	{
		foreach (CacItemFactory factory in GetComponentsInChildren<CacItemFactory>())
		{
			if (factory.cacCategory == category)
			{
				factory.targetGrid.GetComponent<UIGrid>().Reposition();
			}
		}
	}

	private void OnPartSelected(CharacterDB.Category category)
	{
		CharacterDB.MetaData part = MyRobotUI.CentredPart(gameObject, category);
		// The GetPopup check stops repeated selections from stacking UpgradeUI popups.
		if (part != null && ScreenManager.Instance.GetPopup("UpgradeUI") == null)
		{
			GameObject popup = ScreenManager.Instance.OpenPopup("UpgradeUI", true, true, false);
			EB.Util.FindComponent<UpgradeUI>(popup).SetParameters(part);
		}
	}

	protected override void Close(GameObject caller)
	{
		GameObject parent = ScreenManager.Instance.GetPopup("MyRobotUI");
		if (parent != null)
		{
			// Sent before base.Close, so the parent rebuilds its strips and character while this
			// popup is still open.
			parent.SendMessage("OnSubscreenClose");
		}
		base.Close(caller);
	}
}
