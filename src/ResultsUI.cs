using UnityEngine;

// The end of a match: the rewards earned, then the level-up screen if the player levelled;
// after BackToLobbyTimer (or on back) it closes to the screen below, or the home screen.
public class ResultsUI : PopupScript
{
	public float BackToLobbyTimer { get; set; }
	public bool LevelUpComplete { get; set; }

	private bool _closing;

	protected override void OnAwake()
	{
		BackToLobbyTimer = Tuning.Instance.BackToLobbyTimer;
		LevelUpComplete = !RewardsManager.Instance.DidLevel;
	}

	protected override void OnStart()
	{
		EB.UIUtils.SetLabelContents(gameObject, "LabelXP", RewardsManager.Instance.RewardXP.ToString());
		EB.UIUtils.SetLabelContents(gameObject, "LabelRivets", RewardsManager.Instance.RewardRivets.ToString());
		EB.UIUtils.SetLabelContents(gameObject, "LabelLevel", EB.Localizer.Format("ID_UI_LEVELUP_LEVEL", Profile.Instance.Level));
		base.OnStart();
	}

	protected override void OnTransitionInComplete()
	{
		if (!LevelUpComplete)
		{
			LevelUpUI levelUp = ScreenManager.Instance.OpenPopup("LevelUpUI", true, true, false, true).GetComponent<LevelUpUI>();
			levelUp.BackToLobbyTimer = BackToLobbyTimer;
		}
	}

	protected override void OnUpdate()
	{
		if (LevelUpComplete && !_closing)
		{
			BackToLobbyTimer -= Time.deltaTime;
			if (BackToLobbyTimer <= 0f)
			{
				OnClose();
			}
		}
	}

	protected override void OnClose()
	{
		if (!_closing)
		{
			_closing = true;
			base.OnClose();
		}
	}

	protected override void OnTransitionOutComplete()
	{
		base.OnTransitionOutComplete();
		if (!ScreenManager.Instance.PopupOpen)
		{
			ScreenManager.Instance.OpenPopup("HomeUI");
		}
	}
}
