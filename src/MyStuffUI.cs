using UnityEngine;

// The player's own things, opened by HomeUI's robot button: the robot's parts (MyRobotUI) and its core upgrades (CoreUpgradeUI).
public class MyStuffUI : PopupScript
{
	protected override void OnStart()
	{
		base.OnStart();
		EB.Util.FindComponent<ButtonScript>(EB.Util.GetObjectExactMatch(gameObject, "PartsButton")).onButtonClick += OnParts;
		EB.Util.FindComponent<ButtonScript>(EB.Util.GetObjectExactMatch(gameObject, "CoreButton")).onButtonClick += OnCore;
	}

	private void OnParts(GameObject caller)
	{
		ScreenManager.Instance.OpenPopup("MyRobotUI");
	}

	private void OnCore(GameObject caller)
	{
		ScreenManager.Instance.FadeIn(delegate
		{
			ScreenManager.Instance.OpenPopup("CoreUpgradeUI");
		});
	}
}
