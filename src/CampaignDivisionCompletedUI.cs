/*
 * Congratulates the player on completing a division by mapping unlockedDivision values 1, 2 and 3
 * to a localized message and a belt sprite; any other value gives a fallback string. Closing the
 * popup resets unlockedDivision to 0.
 */
using EB;
using UnityEngine; 

public class CampaignDivisionCompletedUI : PopupScript
{
	private string stringID()
	{
		if (UnlocksManager.Instance.unlockedDivision == 1)
		{
			return "ID_UI_CAMPAIGN_BRONZE_COMPLETE";
		}
		else if (UnlocksManager.Instance.unlockedDivision == 2)
		{
			return "ID_UI_CAMPAIGN_SILVER_COMPLETE";
		}
		else if (UnlocksManager.Instance.unlockedDivision == 3)
		{
			return "ID_UI_CAMPAIGN_GOLD_COMPLETE";
		}
		return "not valid division";
	}
	
	private string division()
	{
		if (UnlocksManager.Instance.unlockedDivision == 1)
		{
			return "bronze";
		}
		else if (UnlocksManager.Instance.unlockedDivision == 2)
		{
			return "silver";
		}
		else if (UnlocksManager.Instance.unlockedDivision == 3)
		{
			return "gold";
		}
		return "not valid division";
	}

	private void Start()
	{
		UILabel lab = EB.Util.GetObjectExactMatch(gameObject, "LabelCongrats").GetComponent<UILabel>();
		lab.text = EB.Localizer.GetString(stringID());
		
		UISprite belt = EB.Util.GetObjectExactMatch(gameObject, "BeltSprite").GetComponent<UISprite>();
		// Division 2, for example, gives the sprite champ_belt_silver.
		belt.spriteName = "champ_belt_" + division().ToLower();
		
		OnStart();
	}
	
	
	protected override void OnClose()
	{
		UnlocksManager.Instance.unlockedDivision = 0;
		base.OnClose();
	}
}
