/*
 * Turns touch/GUI input events into per-frame movement and fire instructions for the Player on the
 * same object. The Input* methods only set flags and deltas; Update packs them into
 * Player.PlayerInstructions, calls Player.Move2, then clears the one-shot flags (fire, facing,
 * jump, drop). EnableInput gates Update and counts input periods in which the player did nothing,
 * leaving a non-local game after enough idle periods in a row.
 */
using System;
using UnityEngine;

public class PlayerControlByGUI : MonoBehaviour
{
	public static bool DebugOn { get; set; }

	private const float cGUIWidth = 200.0f;

	private Player _player;
	private bool _moving;
	private bool _aiming;
	private Vector3 _moveDelta;
	private Vector3 _aimDelta;
	private Vector3 _aimDir;
	private bool _jumpEnable;
	private bool _dropEnable;
	private bool _fireEnable;
	private float _power;
	private bool _faceRight;
	private bool _faceLeft;
	private bool _goingLeft;
	private bool _goingRight;
	private TouchDeflections _touchDeflections;
	private bool _inputEnabled;
	private bool _didAnything;
	private int _idleCount;

	/// <summary>
	/// Idle counting only happens on an enabled-to-disabled transition while the component is
	/// enabled. With IdleTurnKickCount 3, three such transitions with no input in between end the
	/// game; any input resets the count. _didAnything is cleared on every call, so each period
	/// starts fresh.
	/// </summary>
	private void EnableInput(bool enable) {
		if(_inputEnabled && !enable && enabled) {
			if(_didAnything) {
				_idleCount = 0;
			} else {
				++_idleCount;
				if(_idleCount >= Tuning.Instance.IdleTurnKickCount) {
					EB.Sparx.Game game = EB.Sparx.Hub.Instance.GameManager.Game;
					if(game != null && !game.Network.IsLocal) {
						game.LeaveGame("ID_GAME_KICKED_IDLE");
						LevelData.Instance.TerminateGame();
					}
				}
			}
		}
		_inputEnabled = enable;
		// Drops a pending fire so it cannot carry into the next enabled period.
		if(!_inputEnabled)
			_fireEnable = false;
		_didAnything = false;
	}

	private class TouchDeflections
	{
		public float _cMoveDeflection;
		public float _cFaceDeflection;
	}

	/// <summary>
	/// Indexed by TouchDeflectionPlatform: pad needs a horizontal move delta above 5, phone above
	/// 1, before the move counts as left or right.
	/// </summary>
	private TouchDeflections[] _touchDeflectionsTable = new TouchDeflections[] {
		new TouchDeflections() {
				_cMoveDeflection = 5.0f
		},
		new TouchDeflections() {
					_cMoveDeflection = 1.0f
		},

	};

	private enum TouchDeflectionPlatform {
		kPad,
		kPhone
	}

	public enum JumpDir
	{
		kUp,
		kLeft,
		kRight
	}

	public bool PostActivationAiming
	{
		get
		{
			if (_player != null && _player.CurrentWeapon != null)
			{
				return _player.CurrentWeapon._postActivationAim;
			}
			return false;
		}
	}

	public bool CanAim
	{
		get
		{
			if(_player != null)
			{
				// Also refuses aiming while the current weapon is the one named "Empty".
				return _player.IsInputEnabled &&
						 _player.CanAim() &&
						 !_player.CurrentWeapon.name.Equals("Empty");
			}
			return false;
		}
	}
	public bool CanMove
	{
		get
		{
			if(_player != null)
			{
				return _player.IsInputEnabled;
			}
			return false;
		}
	}
	public bool IsAiming
	{
		get
		{
			return _aiming;
		}
	}

	// Use this for initialization
	void Start ()
	{
		_player = GetComponent<Player>();
		// Picks the deflection thresholds once, at start.
		TouchDeflectionPlatform plat = Misc.IsPhone() ? TouchDeflectionPlatform.kPhone : TouchDeflectionPlatform.kPad;
		_touchDeflections = _touchDeflectionsTable[(int)plat];
	}

	public void InputStartMove()
	{
		_moving = true;
		_moveDelta = Vector3.zero;
		_didAnything = true;

	}
	public void InputEndMove()
	{
		_moving = false;
		_moveDelta = Vector3.zero;
		_goingLeft = _goingRight = false;
	}
	public void InputMoveDir(Vector3 delta)
	{
		_moveDelta = delta;
	}
	/// <summary>
	/// Sets the direction explicitly, bypassing the deflection threshold; InputDrop also routes
	/// through here.
	/// </summary>
	public void InputMove (bool right)
	{
		_didAnything = true;
		_goingRight = right;
		_goingLeft = !_goingRight;
	}
	public void InputStartAim()
	{
		if(!CanAim)
			return;
		_didAnything = true;
		_power = 0.0f;
		_aiming = true;
		_aimDelta = Vector3.zero;

		Camera.main.SendMessage("PlayerStartAim");
	}
	public void InputCancelAim()
	{
		_aiming = false;
	}
	/// <summary>
	/// Firing on release only happens with FireOnEndAim; otherwise the shot waits for InputEndFire.
	/// </summary>
	public void InputEndAim()
	{
		if(!IsAiming)
			return;

		_aiming = false;
		if(DebugSettings.FireOnEndAim)
			InputEndFire();

	}
	public void InputAim(Vector3 delta)
	{
		if(!IsAiming)
			return;
		_didAnything = true;
		_aimDelta = delta;
	}

	public void InputStartFire()
	{
		_power = 0.0f;
		_didAnything = true;
	}

	public void InputEndFire()
	{
		_fireEnable = true;
	}

	public void InputJump()
	{
		// A jump is accepted only on the ground or while a hover or jet pack is active, and it
		// cancels any pending drop.
		if(_player.Grounded || _player.IsHoverpackActive() || _player.IsJetpackActive()) {
			_jumpEnable = true;
			_dropEnable = false;
			_didAnything = true;
		}
	}

	public void InputDrop(bool right)
	{
		// A drop needs to be airborne with the hoverpack active, but the direction from InputMove
		// is applied either way.
		if(!_player.Grounded && _player.IsHoverpackActive()) {
			_jumpEnable = false;
			_dropEnable = true;
			_didAnything = true;
		}
		InputMove(right);
	}

	// Update is called once per frame
	void Update ()
	{
		if(!_inputEnabled)
			return;

		Player.PlayerInstructions instructions = new Player.PlayerInstructions();

		instructions.airborne = !_player.Grounded;
		instructions.faceRight = _faceRight;
		instructions.faceLeft = _faceLeft;

		// In this mode the latched directions are sent even when no move is in progress.
		if(DebugSettings.SlideJumpLeft) {
			instructions.goRight = _goingRight;
			instructions.goLeft = _goingLeft;
		}

		if(_moving) {
			// Latching: a direction already held alone is not re-tested. With the pad threshold 5,
			// delta.x 6 sets right; 2 keeps right; -6 also sets left, and with both set, the next
			// frame re-tests both from the delta.
			if(!_goingRight || _goingLeft)
				_goingRight = _moveDelta.x > _touchDeflections._cMoveDeflection;
			if(!_goingLeft || _goingRight)
				_goingLeft = _moveDelta.x < -_touchDeflections._cMoveDeflection;
			instructions.goRight = _goingRight;
			instructions.goLeft = _goingLeft;
		}
		// The jump takes the current direction once, then clears it so it does not carry on after
		// the jump.
		if(_jumpEnable)	{
			instructions.jump = true;
			_jumpEnable = false;
			instructions.goRight = _goingRight;
			instructions.goLeft = _goingLeft;
			_goingRight = _goingLeft = false;
		}
		if(_dropEnable)	{
			instructions.drop = true;
			_dropEnable = false;
			instructions.goRight = _goingRight;
			instructions.goLeft = _goingLeft;
			_goingRight = _goingLeft = false;
		}
		// Power is the squared stick length, for example a delta of length 0.5 gives 0.25. The
		// direction eases toward the new one by the clamped catch-up factor, where 1 snaps at
		// once.
		if(_aiming)	{
			float mag = _aimDelta.magnitude;
			Vector3 dir = _aimDelta.normalized;

			_power = mag * mag;
			_aimDir = Vector3.Slerp(_aimDir, dir, Mathf.Clamp01(Tuning.Instance.Control_PowerMeterRotationCatchup));
		}
		instructions.fire = _fireEnable;
		instructions.fireMag = _power;
		instructions.fireDir = _aimDir;
		instructions.aiming = _aiming;
		instructions.moveDir = _moveDelta;
		// Only the copy is normalized; _moveDelta stays raw so the deflection thresholds still see
		// its size.
		instructions.moveDir.Normalize();
		_player.Move2(instructions);
		_fireEnable = false;
		_faceLeft = _faceRight = false;
	}
}
