/*
 * Opens or closes the weapon inventory subscreen on a click or a gamepad switch-weapon press,
 * unless a drag, an open popup, the camera intro or player movement blocks it.
 */
using UnityEngine;

public class WeaponSelectHudButton : MonoBehaviour
{
	void Awake(){
		UIEventListener l = UIEventListener.Get(gameObject);
		l.onClick += HandleClick;
	}
	
	void HandleClick(GameObject caller){
		
		bool isIntroRunning = false;
		CameraController camctrl = Camera.main.GetComponent<CameraController>();
		if( camctrl != null )
		{
			isIntroRunning = camctrl.IntroRunning;
		}
		
		// Any one of these conditions blocks the toggle, and the gamepad path passes through the
		// same checks.
		if( isDragging || ScreenManager.Instance.PopupOpen || isIntroRunning || player.CurrentMove.Moving ) { return; }
		
		EB.Debug.Log("WeaponSelectHudButton > HandleClick ");
		GameHUD.Instance.ToggleSubscreen( HUDSubscreenManager.Subscreen.WeaponInventory );
	}
	
	void Start(){
		// The player is fetched once, so clicks rely on Start having run.
		player = LevelData.Instance.GetPlayer();
	}
	
	Player player;
	bool isDragging = false;	

	void Update()
	{
		if( BlastronGamepad.Instance.SwitchWeaponPressed() )
		{
			HandleClick(gameObject);		
		}	
	}
}
