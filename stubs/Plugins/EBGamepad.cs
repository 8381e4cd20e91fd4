// Stand-in for the EB gamepad plugin: no pad is connected, so it reports no input.
using UnityEngine;

public class EBGamepad : MonoBehaviour
{
	public enum EB_GAMEPAD_TYPE { GAMEPAD_TYPE_NONE }
	public enum EB_GAMEPAD_BUTTON { BUTTON_A, BUTTON_Y }

	public static EBGamepad Instance;
	public EB_GAMEPAD_TYPE GamepadType;

	void Awake()
	{
		Instance = this;
	}

	public Vector2 LeftStick() { return Vector2.zero; }
	public bool ButtonPressed(EB_GAMEPAD_BUTTON button) { return false; }
	public bool ButtonReleased(EB_GAMEPAD_BUTTON button) { return false; }
}
