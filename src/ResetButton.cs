/*
 * A HUD button that is active only when the resetable aux flag is set, and that restarts the
 * current campaign mission.
 */
using UnityEngine;

public class ResetButton : MonoBehaviour
{	
	private void Awake()
	{
		NGUITools.SetActive(
			gameObject,
			GameAttributes.IsAuxFlagSet(GameAttributes.AuxFlagsType.kResetable)
		);
	}
	
	private void OnResetLevel()
	{
		// Unpauses first; after the fade it clears persistent screens and replays the mission.
		LevelData.Instance.PauseGame = false;
		ScreenManager.Instance.FadeOut( delegate() {
			ScreenManager.Instance.ClearPersistentScreens();
			CampaignData.Instance.Missions[CampaignData.Instance.CurrentMission].Play();
		});
	}
}
