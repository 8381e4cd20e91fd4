/*
 * SetParameters fills the description label from localized strings. OnStart hooks the store button
 * to OnStore, which does two things when MyRobotUI is open and equippedPartNextTier has been set:
 * it centres that screen's store on the part, and it closes any open upgrade subscreen. It then
 * closes this popup either way.
 */
using UnityEngine;

// Tells the player an upgrade opened the next tier of a part category; the store button shows that part in MyRobotUI's store.
public class UpgradeTierUnlockedUI : PopupScript
{
	public CharacterDB.MetaData equippedPartNextTier;

	public void SetParameters(int category, int tier, CharacterDB.MetaData upgradedPart)
	{
		// The category number is cast to CharacterDB.Category, and that member's name,
		// upper-cased, completes the string key.
		string categoryName = EB.Localizer.GetString("ID_UI_UPGRADE_CATEGORY_" + ((CharacterDB.Category)category).ToString().ToUpper());
		EB.UIUtils.SetLabelContents(gameObject, "LabelDescription",
			EB.Localizer.Format("ID_UI_UPGRADE_TIER_UNLOCKED", EB.Localizer.GetString(upgradedPart.friendlyName), categoryName, tier));
	}

	protected override void OnStart()
	{
		base.OnStart();
		GameObject store = EB.Util.GetObjectExactMatch(gameObject, "StoreButton");
		if (store != null)
		{
			EB.Util.FindComponent<ButtonScript>(store).onButtonClick += OnStore;
		}
	}

	private void OnStore(GameObject caller)
	{
		GameObject parent = ScreenManager.Instance.GetPopup("MyRobotUI");
		if (parent != null && equippedPartNextTier != null)
		{
			MyRobotUI myRobotUI = parent.GetComponent<MyRobotUI>();
			myRobotUI.ForceOwned(false);
			myRobotUI.CenterOnNewUnlockedPart(equippedPartNextTier);
			if (ScreenManager.Instance.GetPopup("MyRobotUpgradeUI") != null)
			{
				parent.SendMessage("OnSubscreenClose");
				ScreenManager.Instance.ClosePopup("MyRobotUpgradeUI");
			}
		}
		OnClose();
	}
}
