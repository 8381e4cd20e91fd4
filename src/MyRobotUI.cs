using System.Collections.Generic;
using UnityEngine;

// The robot parts screen: a snapping strip of parts for each category (owned ones, or the store's
// when showOwned is off) and the robot wearing them. The part at the centre of a strip is the one
// selected: an owned one is put on the robot, a store one is shown in MyRobotPartUI to buy. Its
// subscreens are upgrades and stats.
public class MyRobotUI : PopupScript
{
	public bool showOwned = true;

	private List<CharacterDB.Category> _filled = new List<CharacterDB.Category>();

	protected override void OnStart()
	{
		base.OnStart();
		HookButton("UpgradeButton", OnUpgrade);
		HookButton("StatsButton", OnStats);
	}

	private void HookButton(string name, ButtonScript.buttonEventHandler handler)
	{
		GameObject button = EB.Util.GetObjectExactMatch(gameObject, name);
		if (button != null)
		{
			EB.Util.FindComponent<ButtonScript>(button).onButtonClick += handler;
		}
	}

	// A part grid made its items (owned parts, on its start): fill it once for what we were opened with, then lay them out.
	private void OnCacItemsReady(CharacterDB.Category category)
	{
		foreach (CacItemFactory factory in GetComponentsInChildren<CacItemFactory>())
		{
			if (factory.cacCategory != category)
			{
				continue;
			}
			if (_filled.Contains(category))
			{
				factory.targetGrid.GetComponent<UIGrid>().Reposition();
			}
			else
			{
				_filled.Add(category);
				factory.RefreshMetadataCache(showOwned);
				factory.Reset();
			}
		}
	}

	private void OnPartSelected(CharacterDB.Category category)
	{
		CharacterDB.MetaData part = CentredPart(gameObject, category);
		if (part == null)
		{
			return;
		}
		if (showOwned)
		{
			if (CharacterManager.Instance.LocalPlayer.recipe.GetPart(category) != part.hash)
			{
				EquipItem(part);
			}
		}
		else if (ScreenManager.Instance.GetPopup("MyRobotPartUI") == null)
		{
			PreviewPart(category, part.hash);
			GameObject popup = ScreenManager.Instance.OpenPopup("MyRobotPartUI", true, true, false);
			EB.Util.FindComponent<MyRobotPartUI>(popup).SetParameters(part, this);
		}
	}

	// The part nearest the middle of the category's strip on screen.
	public static CharacterDB.MetaData CentredPart(GameObject screen, CharacterDB.Category category)
	{
		CharacterDB.MetaData part = null;
		float nearest = float.MaxValue;
		foreach (CacSnapPanel panel in screen.GetComponentsInChildren<CacSnapPanel>())
		{
			foreach (CacGridItem item in panel.GetComponentsInChildren<CacGridItem>())
			{
				float distance = Mathf.Abs(panel.transform.InverseTransformPoint(item.transform.position).x - panel.panel.clipRange.x);
				if (panel.category == category && item.metaData != null && distance < nearest)
				{
					nearest = distance;
					part = item.metaData;
				}
			}
		}
		return part;
	}

	public void RefreshData()
	{
		foreach (CacItemFactory factory in GetComponentsInChildren<CacItemFactory>())
		{
			factory.RefreshMetadataCache(showOwned);
			factory.Reset();
		}
	}

	public void ForceOwned(bool owned)
	{
		showOwned = owned;
		RefreshData();
	}

	public void EquipItem(CharacterDB.MetaData part)
	{
		CharacterManager.Instance.LocalPlayer.recipe.SetPart(part, Profile.Instance.GetPartUpgradeProgress(part.hash));
		CharacterManager.Instance.UpdateLocalCharacter();
		Profile.Instance.Save();
		foreach (CacGridItem item in GetComponentsInChildren<CacGridItem>())
		{
			item.UpdateArt();
		}
		EB.Debug.Log("MyRobotUI: equipped " + part.name);
	}
	public void PreviewPart(CharacterDB.Category category, int hash)
	{
		CharacterDB.Recipe recipe = CharacterManager.Instance.LocalPlayer.recipe.Clone();
		recipe.parts[(int)category] = hash;
		CacDisplay display = EB.Util.FindComponent<CacDisplay>(gameObject);
		display.Recipe = recipe;
		display.SpawnPlayer();
	}

	public void CenterOnNewUnlockedPart(CharacterDB.MetaData part)
	{
		CharacterDB.Category category = (CharacterDB.Category)part.category;
		foreach (CacItemFactory factory in GetComponentsInChildren<CacItemFactory>())
		{
			int index = factory.GetPartIndex(part);
			if (factory.cacCategory != category || index < 0)
			{
				continue;
			}
			float cellWidth = factory.targetGrid.GetComponent<UIGrid>().cellWidth;
			foreach (CacSnapPanel panel in GetComponentsInChildren<CacSnapPanel>())
			{
				if (panel.category == category)
				{
					Vector3 target = panel.transform.localPosition;
					target.x = -index * cellWidth;
					SpringPanel.Begin(panel.gameObject, target, 13f);
				}
			}
		}
	}

	public void OnSubscreenClose()
	{
		RefreshData();
		CharacterManager.Instance.UpdateLocalCharacter();
	}

	private void OnUpgrade(GameObject caller)
	{
		ScreenManager.Instance.OpenPopup("MyRobotUpgradeUI", true, true, false);
	}

	private void OnStats(GameObject caller)
	{
		GameObject stats = ScreenManager.Instance.OpenPopup("MyRobotStatsUI", true, true, false);
		EB.Util.FindComponent<MyRobotStatsUI>(stats).SetParentScreen(this);
	}
}
