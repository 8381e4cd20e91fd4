using UnityEngine;

public class CampaignAllStarsCollectedUI : PopupScript {
	
	private static onScreenClose oz;
	
	// Use this for initialization
	void Start () {
		OnStart();
		
		// set the stars on the stars object
		GameObject starObj = EB.Util.GetObjectExactMatch(gameObject, "StarTotal");
		// Shows collected over maximum, e.g. "12 / 30".
		EB.Util.GetObjectExactMatch(starObj, "Label").GetComponent<UILabel>().text = ChampionshipData.TotalStars() + " / " + ChampionshipData.MaxStars();
		
		// Paired with the toggle in OnClose, so opening and closing restore the input state.
		SinglePlayerUI.UserInputToggle();
	}
	
	/*
	 * If player has gained access to more divisional content then display the relevant popup.
	 */
	protected override void OnClose()
	{
		SinglePlayerUI.UserInputToggle();
		if (UnlocksManager.Instance.unlockedDivision > 0)
		{
			// Hooked before base.OnClose so the division popup opens only after this one has
			// closed.
			onClosed += delegate(PopupScript ps) 
			{
				ScreenManager.Instance.OpenPopup("CampaignDivisionCompletedUI",false,true,false,true);
			};
		}
		
		base.OnClose();
	}
}
