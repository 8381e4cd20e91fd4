using UnityEngine;

// The owned parts that can be upgraded, over MyRobotUI; UpgradeUI opens from one of them.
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

	protected override void Close(GameObject caller)
	{
		GameObject parent = ScreenManager.Instance.GetPopup("MyRobotUI");
		if (parent != null)
		{
			parent.SendMessage("OnSubscreenClose");
		}
		base.Close(caller);
	}
}
