// Stand-in for the EB gamepad plugin: no pad is connected, so it reports no input unless a test sets some.
using System.Collections.Generic;
using UnityEngine;

public class EBGamepad : MonoBehaviour
{
	public enum EB_GAMEPAD_TYPE { GAMEPAD_TYPE_NONE }
	public enum EB_GAMEPAD_BUTTON { BUTTON_A, BUTTON_Y }

	public static EBGamepad Instance;
	public EB_GAMEPAD_TYPE GamepadType;
	public Vector2 leftStick;
	public HashSet<EB_GAMEPAD_BUTTON> pressed = new HashSet<EB_GAMEPAD_BUTTON>(), released = new HashSet<EB_GAMEPAD_BUTTON>();

	void Awake()
	{
		Instance = this;
	}

	public Vector2 LeftStick() { return leftStick; }
	public bool ButtonPressed(EB_GAMEPAD_BUTTON button) { return pressed.Contains(button); }
	public bool ButtonReleased(EB_GAMEPAD_BUTTON button) { return released.Contains(button); }
}
