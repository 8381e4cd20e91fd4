using UnityEngine;

// The aim stick of the HUD: press starts aiming, dragging sets the aim (length 1 at maxDeflection),
// release fires; a release near the centre cancels.  With no weapon selected a press shows EquipWeaponLabel instead.
public class ButtonAim : MonoBehaviour
{
	public float maxDeflection = 100f;
	public float cancelDeflection = 0.1f;

	public GameObject EquipWeaponLabel;
	public bool ShouldShowEquipWeaponLabel;

	private PlayerControlByGUI _playerControl;
	private Vector2 _pressAt;
	private Vector3 _aim;

	void OnPlayerReady()
	{
		GameObject avatar = LevelData.Instance.GetPlayerObject();
		if (avatar != null)
		{
			_playerControl = avatar.GetComponent<PlayerControlByGUI>();
		}
	}

	void OnPress(bool isDown)
	{
		NGUITools.SetActive(EquipWeaponLabel, isDown && ShouldShowEquipWeaponLabel);
		if (_playerControl == null)
			return;
		if (isDown)
		{
			_pressAt = UICamera.currentTouch.pos;
			_aim = Vector3.zero;
			_playerControl.InputStartAim();
			_playerControl.InputStartFire();
		}
		else if (_playerControl.IsAiming)
		{
			if (_aim.magnitude < cancelDeflection)
			{
				_playerControl.InputCancelAim();
			}
			else
			{
				_playerControl.InputEndAim();
				if (!DebugSettings.FireOnEndAim)
					_playerControl.InputEndFire();
			}
		}
	}

	void OnDrag(Vector2 delta)
	{
		if (_playerControl == null)
			return;
		_aim = (Vector3)(UICamera.currentTouch.pos - _pressAt) / maxDeflection;
		if (_aim.magnitude > 1f)
			_aim.Normalize();
		_playerControl.InputAim(_aim);
	}

	void ResetAim()
	{
		_aim = Vector3.zero;
		if (_playerControl != null)
			_playerControl.InputCancelAim();
	}
}
