/*
 * Turns a drag into movement: press-down starts moving and resets the running total, each drag
 * sends the summed offset as the direction, and release ends moving. Nothing happens before
 * OnPlayerReady.
 */
using UnityEngine;

public class ButtonMove : MonoBehaviour
{
	public ButtonMove()
	{
	}
	
	PlayerControlByGUI _playerControl;
	private Vector3 totalDelta;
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
		if (isDown) {
			_playerControl.InputStartMove();
			totalDelta = Vector3.zero;
		}
		else
		{
			_playerControl.InputEndMove();
		}
	}
	
	void OnDrag(Vector2 delta)
	{
		if (_playerControl == null)
			return;
		
		Vector3 nDeltaN = new Vector3(delta.x, delta.y);
		// Summing per-event deltas gives the offset from the press point; for example, (3,0) then
		// (2,1) gives (5,1).
		totalDelta += nDeltaN;
		
		_playerControl.InputMoveDir(totalDelta);
	}
}
