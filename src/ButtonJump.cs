/*
 * Sends a jump to the player's PlayerControlByGUI on press-down and again on click; input is
 * ignored until OnPlayerReady finds the player object.
 */
using UnityEngine;

public class ButtonJump : MonoBehaviour
{
	public ButtonJump()
	{
	}
	
	PlayerControlByGUI _playerControl;
	
	void OnPlayerReady() {
		
		GameObject avatar = LevelData.Instance.GetPlayerObject();
		if (avatar != null)
		{
			_playerControl = avatar.GetComponent<PlayerControlByGUI>();
		}
		
	}
	void OnPress(bool isDown)
	{ 
		if (_playerControl == null)
			return;
		if (isDown)
			_playerControl.InputJump();
	}
	
	void OnClick()
	{
		if(_playerControl != null)
		{
			_playerControl.InputJump();
		}
	}
}
