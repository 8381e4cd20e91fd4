using UnityEngine;

// The game's reading of the gamepad plugin: the left stick moves, Y switches weapon.
public class BlastronGamepad
{
	public static readonly BlastronGamepad Instance = new BlastronGamepad();

	public Vector2 GetMovement()
	{
		return EBGamepad.Instance ? EBGamepad.Instance.LeftStick() : Vector2.zero;
	}

	public bool SwitchWeaponPressed()
	{
		return EBGamepad.Instance && EBGamepad.Instance.ButtonPressed(EBGamepad.EB_GAMEPAD_BUTTON.BUTTON_Y);
	}
}
