using UnityEngine;

// The robot parts screen: a snapping grid of parts for each category (owned ones, or the store's
// when showOwned is off) and the robot wearing them; its subscreens are upgrades and stats.
public class MyRobotUI : PopupScript
{
	public bool showOwned = true;

	private bool _shown;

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

	protected override void OnUpdate()
	{
		// the part grids have started by the first update: fill them for what we were opened with
		if (!_shown)
		{
			_shown = true;
			RefreshData();
		}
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
