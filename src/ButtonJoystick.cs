/*
 * Turns a touch drag or a gamepad stick into move, jump and drop commands for the player's
 * PlayerControlByGUI. A press records its start point, and each drag stores the offset from it,
 * clamped to the move circle's radius. Update divides that offset by the radius, and ProcessTouch
 * sets the _moving, _jumping and _dropping flags with hysteresis. Update then forwards those flags
 * every frame while input is held. A stick beyond 0.35 magnitude writes the same fields each frame
 * instead. Nothing is sent until OnPlayerReady runs Init and finds the player control.
 */
using UnityEngine;

public class ButtonJoystick : MonoBehaviour
{
	/// <summary>
	/// Object searched for under the grandparent; half its x scale is the radius that clamps and
	/// normalizes the knob offset.
	/// </summary>
	private const string _moveCircleName = "SlicedSprite (aim_circle)";
	
	public float maxDeflection = 100;
	public float minDeflection = 30;
	
	private PlayerControlByGUI _playerControl;
	
	private Vector2 _pressAt;
	private Vector2 _delta;
	private bool _down;
	private bool _usingJoystick = false;
	
	private bool _moving;
	private bool _jumping;
	private bool _dropping;
	private UISlicedSprite _moveCircle;
	
	// start: variables saved at Init
	private Vector3 originalPosition;
	private bool isInit = false;
	private Transform joystickButton;
	private UISprite _sprite;
	// end
	
	private GameObject[] _diskSprites;
	
	private Vector3 _clampedPosition;
	
	/// <summary>
	/// These defaults equal the sines of 60, 45 and 30 degrees, and Start replaces all eight from
	/// Tuning.
	/// </summary>
	private float _stopMovingMinAngle = 0.866f;
	private float _stopMovingMinDeflection = 0.5f;
	private float _startMovingMaxAngle = 0.707f;
	private float _startMovingMinDeflection = 0.25f;
	
	private float _stopJumpingMaxAngle = 0.5f;
	private float _stopJumpingMaxDeflection = 0.25f;
	private float _startJumpingMinAngle = 0.707f;
	private float _startJumpingMinDeflection = 0.5f;
	
	bool _enabled = true;
	
	private void Awake()
	{
		isInit = false;
		
		GameObject joystickButonGameObject = EB.Util.GetObjectExactMatch(gameObject, "ButtonJoystick");
		joystickButton = joystickButonGameObject.transform;
		_sprite = joystickButton.GetComponentInChildren<UISprite>();
		_diskSprites = EB.Util.GetObjects(gameObject, "hud_joystick_disk");
		
		// The circle is looked up from the grandparent, so this object must sit two levels below
		// the root that holds it.
		GameObject buttonRoot = transform.parent.transform.parent.gameObject;
		EB.Debug.Log("BUTTON ROOT = " + buttonRoot.name);
		_moveCircle = EB.Util.GetObjectExactMatch(buttonRoot, _moveCircleName).GetComponent<UISlicedSprite>();
		if (_moveCircle == null)
			Debug.LogError("Aim circle not found - using hardcoded (and potentially incorrect) scale instead");
	}
	
	private void OnPlayerReady()
	{
		if (!isInit)
		{
			Init();
		}
	}
	
	private void Init() {
		
		GameObject avatar = LevelData.Instance.GetPlayerObject();
		// With no player object, _playerControl stays null and every handler returns early, while
		// isInit still blocks a retry.
		if (avatar != null)
		{
			_playerControl = avatar.GetComponent<PlayerControlByGUI>();
		}
		
		originalPosition = joystickButton.localPosition;
		isInit = true;
	}
	private void Start()
	{
		BoxCollider boxCollider = GetComponent<BoxCollider>();
		// Tuning angles are in degrees. Storing their sine lets ProcessTouch compare them with
		// dir.y, which is the sine of a unit direction's angle above horizontal; for example, 60
		// degrees gives 0.866.
		_stopMovingMinAngle = Mathf.Sin(Tuning.Instance.Control_StopMovingMinAngle * Mathf.Deg2Rad);
		_stopMovingMinDeflection = Tuning.Instance.Control_StopMovingMinDeflection;
		_startMovingMaxAngle = Mathf.Sin(Tuning.Instance.Control_StartMovingMaxAngle * Mathf.Deg2Rad);
		_startMovingMinDeflection = Tuning.Instance.Control_StartMovingMinDeflection;
		_stopJumpingMaxAngle = Mathf.Sin(Tuning.Instance.Control_StopJumpingMaxAngle * Mathf.Deg2Rad);
		_stopJumpingMaxDeflection = Tuning.Instance.Control_StopJumpingMaxDeflection;
		_startJumpingMinAngle = Mathf.Sin(Tuning.Instance.Control_StartJumpingMinAngle * Mathf.Deg2Rad);
		_startJumpingMinDeflection = Tuning.Instance.Control_StartJumpingMinDeflection;
	}
	
	private void ShowDisk(bool show)
	{
		show = false;
		
		foreach (GameObject diskSprite in _diskSprites)
			NGUITools.SetActive(diskSprite, show);
	}
	
	private void Update()
	{ 
		if (_playerControl == null)
			return;
		if (DebugSettings.JoystickLeft)
		{
			// Persistent Disable fix
			// Fixed locking the joystick in the disabled state if the player does a double touch between 2 locks
			if (_enabled != _playerControl.CanMove)
			{
				_enabled = _playerControl.CanMove;
				_sprite.gameObject.SetActive(_enabled);
				if (_enabled && !_sprite.enabled)
					_sprite.enabled = true;
			}
		}
		if (!_enabled)
			return;

		ShowDisk(_playerControl.CanMove);
		Vector2 gamepadMovement = BlastronGamepad.Instance.GetMovement();
		// A stick beyond 0.35 overrides touch: (1,0) with radius 100 puts the knob at (100,0),
		// which normalizes back to (1,0).
		if (gamepadMovement.magnitude > 0.35f)
		{
			_usingJoystick = true;
			_clampedPosition = gamepadMovement * MoveCircleScale.x * 0.5f;
			_delta = gamepadMovement;
			_down = true;
			joystickButton.localPosition = _clampedPosition;
		}
		else if (_usingJoystick)
		{
			// The first frame below the threshold after stick use acts as a release and clears
			// _usingJoystick, so this branch runs once.
			_delta = Vector2.zero;
			_playerControl.InputEndMove();
			_moving = _jumping = false;
			joystickButton.localPosition = originalPosition;
			_usingJoystick = false;
		}
		if (_down)
		{
			// Commands repeat every frame while input is held, and a _delta.x of zero counts as
			// left.
			ProcessTouch(NormalizedPosition(_clampedPosition));
			if (_moving)
				_playerControl.InputMove(_delta.x > 0);
			if (_jumping)
				_playerControl.InputJump();
			if (_dropping)
				_playerControl.InputDrop(_delta.x > 0);
			
			_playerControl.InputMoveDir(_delta);
		}
		else
		{
			_playerControl.InputMoveDir(Vector2.zero);
		}
		
		// The stick sets _down again each frame, while a touch keeps it until OnPress(false).
		if (_usingJoystick)
			_down = false;
	}
	
	private void OnPress(bool isDown)
	{ 
		if (_playerControl == null)
			return;
		if (isDown)
		{
			_pressAt = UICamera.currentTouch.pos;
		}
		else
		{
			_delta = Vector2.zero;
			_playerControl.InputEndMove(); 
			_moving = _jumping = _dropping = false;
			joystickButton.localPosition = originalPosition;
		}
		_down = isDown;
		_clampedPosition = ClampedPosition();
	}
	
	private void OnDrag(Vector2 delta)
	{
		if (_playerControl == null)
			return;
		_delta = UICamera.currentTouch.pos - _pressAt;
		
		if (DebugSettings.JoystickLeft)
			joystickButton.localPosition = ClampedPosition();
		_clampedPosition = ClampedPosition();
	}
	
	private void ProcessTouch(Vector2 p)
	{
		// p is in radius units, so magnitude 1 is the circle edge. With the field defaults,
		// p=(0.6,0.3) gives dir.y of about 0.447 and a deflection of about 0.67. That starts
		// moving (0.447 < 0.707 and 0.67 > 0.25) but not jumping (0.447 < 0.707).
		Vector2 dir = p.normalized;
		float deflection = p.magnitude;
		
		// if walking dont stop
		if (_moving)
		{
			if (dir.y > _stopMovingMinAngle && deflection > _stopMovingMinDeflection)
				_moving = false;
		}
		if (!_moving)
		{
			if (dir.y > 0)
			{
				if (dir.y < _startMovingMaxAngle && deflection > _startMovingMinDeflection)
					_moving = true;
			}
			else if (Mathf.Abs(p.x) > Tuning.Instance.Control_LateralDeadZone)
			{
				_moving = true;
			}
		}
		
		// if jumping dont stop 
		if (_jumping)
		{
			// Start thresholds sit above the stop ones, leaving a band where the flag keeps its
			// state. The defaults start a jump above 45 degrees and 0.5, and stop it below 30
			// degrees or 0.25.
			if (dir.y < _stopJumpingMaxAngle || deflection < _stopJumpingMaxDeflection)
			{
				_jumping = false;
			}
		}
		if (!_jumping)
		{
			if (dir.y > _startJumpingMinAngle && deflection > _startJumpingMinDeflection)
			{
				_jumping = true;
			}
		}
		
		// if dropping dont stop 
		if (_dropping)
		{
			// Dropping mirrors jumping below horizontal, reusing the jump thresholds with the
			// angle negated.
			if (dir.y > -_stopJumpingMaxAngle || deflection < _stopJumpingMaxDeflection)
			{
				_dropping = false;
			}
		}
		if (!_dropping)
		{
			if (dir.y < -_startJumpingMinAngle && deflection > _startJumpingMinDeflection)
			{
				_dropping = true;
			}
		}
	}
	
	private Vector3 MoveCircleScale
	{
		get
		{
			if (_moveCircle != null)
				return _moveCircle.transform.localScale;
			else
				return new Vector3(200, 200, 200);
		}
	}
	
	private Vector3 ClampedPosition()
	{
		// Keeps _delta's direction but caps its length at the radius: (300,400) with radius 100
		// becomes (60,80).
		Vector3 clampedPosition = (Vector3)_delta;
		float length = clampedPosition.magnitude;
		clampedPosition.Normalize();
		length = Mathf.Min(length
			, MoveCircleScale.x * 0.5f
			);
		return clampedPosition * length;
	}
	
	/// <summary>
	/// Returns the normalized position, where to center for max joystick deflection is (x, -z), with magnitude 1.
	/// </summary>
	/// <returns></returns>
	private Vector3 NormalizedPosition(Vector3 clampedPosition)
	{
		// normalized by visual distance, not by maxDeflection since there are "touch sticking" problems when
		// visual indication is outside the button
		return clampedPosition / (MoveCircleScale.x * 0.5f);
	}
}
