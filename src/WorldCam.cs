/*
 * Controls a camera that orbits its parent at a set Radius and draws a black fader quad in front
 * of the lens. Update dispatches on UMode. In kOrbit, rotation comes either from mouse drags or
 * from a timed slerp toward a target. In kPan, a timed slerp runs between _q0 and _q1 and then
 * calls _fnMovementFinished. OrbitTo, SlowPan, LookAway and LookAtWorld set up these motions. The
 * callbacks installed by LookAway and LookAtWorld switch UMode when the motion ends.
 */
using UnityEngine;

public class WorldCam : MonoBehaviour
{
	private enum DriveMode
	{
		kUser,
		kMotor
	};
	
	private enum UpdateMode
	{
		kInert,
		kOrbit,
		kPan
	};
	
	/// <summary>
	/// Pitch limits for user orbiting, in degrees.
	/// </summary>
	private const float _minrx = -80f;
	private const float _maxrx = 80f;

	public Material _faderMaterial;

	private float _faderAlpha = 0;
	private DriveMode DMode { get; set; }
	private UpdateMode UMode { get; set; }
	
	private bool _down;
	private Vector3 _downAt;
	
	private float _drx, _dry;
	private float _rx, _ry;
	
	private Quaternion _q0, _q1;
	float _t;

	public delegate void MovementFinishFn();
	public delegate void UpdateFn();
	private MovementFinishFn _fnMovementFinished;
	
	private Vector3 _target;
	
	private Mesh _faderMesh;
	
	private int _worldLayer;

	public float Radius
	{
		get
		{
			return _radius;
		}
		set
		{
			_radius = value;
			// The camera sits _radius behind its own facing direction in the parent's space, which
			// places it on a sphere around the parent.
			transform.localPosition = transform.rotation * (Vector3.back * _radius);
		}
	}

	private float _radius;
	private float _motorDuration = 0.0f;
	private float _panUpdateRate = 1.0f;
		
	public float FaderAlpha
	{
		get
		{
			return _faderAlpha;
		}
		set
		{
			_faderAlpha = value;
			
			Color c = Color.black;
			c.a = _faderAlpha;
			_faderMaterial.color = c;
		}
	}
	
	void Awake()
	{
		float y = camera.orthographicSize;
		// The quad's half-size matches the orthographic view: half-height equals orthographicSize
		// and half-width equals that times the screen aspect.
		float x = y * ((float)Screen.width / (float)Screen.height);
		_faderMesh = Misc.MakeQuadMesh(-x, -y, x, y);
		FaderAlpha = 1;
		_worldLayer = LayerMask.NameToLayer("World");

		// Magic number, matched to the intro video
		transform.rotation = Quaternion.LookRotation(Vector3.right);
		transform.rotation = Quaternion.Euler(0f, -10.5f, 0f) * transform.rotation;
	}

	void Update()
	{
		switch (UMode)
		{
			case UpdateMode.kOrbit:
				Orbit();
				break;
				
			case UpdateMode.kPan:
				Pan();
				break;
		}

		if (_faderMaterial != null && FaderAlpha > 0)
		{
			// The fader is drawn 0.5 units past the near plane so it covers the whole view.
			Graphics.DrawMesh(_faderMesh, transform.position + transform.forward * (camera.nearClipPlane + 0.5f), transform.rotation, _faderMaterial, _worldLayer);
		}
	}

	private void Orbit()
	{
		switch (DMode)
		{
		case DriveMode.kUser:
			if (SinglePlayerUI.UserInputEnabled())
			{
				if (Input.GetMouseButtonDown(0))
				{
					_down = true;
					_downAt = Input.mousePosition;
				}
				else if (Input.GetMouseButtonUp(0))
				{
					_down = false;
				}
				
				if (_down)
				{
					// Spin speed follows how far the pointer has moved from the press point, not
					// the per-frame movement.
					Vector3 _delta = Input.mousePosition - _downAt;
					_dry = _delta.x * Time.deltaTime;
					_drx = -_delta.y * Time.deltaTime;
				}
				else
				{
					// After release, spin decays by 5% per frame.
					_drx = _drx * 0.95f;
					_dry = _dry * 0.95f;
				}
				
				// Restrict pan range.
				float f = 1.0f;
				if (_rx > 0f && _drx > 0f)
				{
					// Pitch change is damped more as pitch nears a limit. At _rx = 40, f is (80 -
					// 40) / 80 = 0.5.
					f = (_maxrx - _rx) / _maxrx;
				}
				else if (_rx < 0f && _drx < 0f)
				{
					f = (_minrx - _rx) / _minrx;
				}
				
				_drx *= f;
				_rx += _drx;
				_ry += _dry;
				
				Quaternion rx = Quaternion.AngleAxis(_rx, Vector3.right);
				Quaternion rh = Quaternion.AngleAxis(_ry, Vector3.up);
				
				_q1 = rh * rx;
				transform.rotation = _q1;
			}
			break;
			
		case DriveMode.kMotor:
			{
				_down = false;
                // CubicS eases the slerp in and out. _t advances by 1 / _motorDuration per second.
                transform.rotation = Quaternion.Slerp(_q0, _q1, CubicS(_t));
				_t += Time.deltaTime * (1.0f/_motorDuration);
				if (_t >= 1.0f)
				{
					// Euler angles from the final rotation become the start point for user
					// orbiting. ToRX maps a pitch of 350 to -10.
					_rx = ToRX(transform.eulerAngles.x);
					_ry = transform.eulerAngles.y;
					DMode = DriveMode.kUser;
					
					if (_fnMovementFinished != null)
					{
						_fnMovementFinished();
					}
				}
			}
			break;
		}

		transform.localPosition = transform.rotation * (Vector3.back * Radius);
	}
	
	private static float ToRX(float ex)
	{
		if (ex > 180f)
		{
			return ex - 360f;
		}
		
		return ex;
	}
	
	private static float CubicS(float t)
	{
		float t2 = t * t;
		float t3 = t2 * t;
		
		// Smoothstep: 0 at 0, 1 at 1, and 0.15625 at 0.25.
		return 3f * t2 - 2f * t3;
	}
	
	public void OrbitTo(Vector3 pos, MovementFinishFn onFinishMotorOrbit)
	{
		UMode = UpdateMode.kOrbit;
		_motorDuration = 1.0f;
		
		// Orbit to the default position rotation with respect to total rotation distance for motor duration
		DMode = DriveMode.kMotor;
		// Faces the parent's origin from pos.
		_q1 = Quaternion.LookRotation(-pos, Vector3.up);

		_q0 = transform.rotation;
		float arc = Quaternion.Angle(_q0, _q1);
		// One second per 90 degrees of arc, bounded between 10 and 90 degrees. A 45-degree arc
		// takes 0.5 s, a 5-degree arc takes 0.11 s, and 180 degrees takes 1 s.
		_motorDuration = Mathf.Clamp(arc, 10f, 90f) / 90f;

		_t = 0.0f;
		_fnMovementFinished = onFinishMotorOrbit;
	}
	
	private void Pan()
	{
		_t += Time.deltaTime * _panUpdateRate;
		// Past the end, the callback runs on each frame until UMode leaves kPan.
		if (_t > 1.0f)
		{
			if (_fnMovementFinished != null)
			{
				_fnMovementFinished();
			}
		}
		else
		{
			transform.rotation = Quaternion.Slerp(_q0, _q1, CubicS(_t));
		}
	}
		
	public void SlowPan(float duration)
	{
		_q0 = transform.rotation;
		// Turns 10.5 degrees around world up, the opposite direction to the offset applied in
		// Awake.
		_q1 = Quaternion.Euler(0f, 10.5f, 0f) * transform.rotation;
		_t = 0f;
		_panUpdateRate = 1.0f / duration;
		UMode = UpdateMode.kPan;
	}
	
	public void LookAway(MovementFinishFn onFinishLookaway, float duration)
	{
		_q0 = transform.rotation;
		// Turns 45 degrees around the camera's current up axis.
		_q1 = Quaternion.AngleAxis(45f, transform.up);
		_q1 *= _q0;
		
		_t = 0f;
		_panUpdateRate = 1.0f / duration;
		UMode = UpdateMode.kPan;
		
		_fnMovementFinished = delegate
		{
			UMode = UpdateMode.kInert;
			
			if (onFinishLookaway != null)
			{
				onFinishLookaway();
			}
		};
	}
	
	public void LookAtWorld(MovementFinishFn onFinishLookat, float duration)
	{
		if (duration == 0.0f)
		{
			// With zero duration, the camera snaps to face the parent, calls the callback, and
			// goes straight to orbiting.
			_q1 = _q0 = transform.rotation = Quaternion.LookRotation(-transform.localPosition);
			
			if (onFinishLookat != null)
			{
				onFinishLookat();
			}
			
			UMode = UpdateMode.kOrbit;
		}
		else
		{
			_q0 = transform.rotation;
			_q1 = Quaternion.LookRotation(-transform.localPosition);

			_panUpdateRate = 1.0f / duration;
			
			_t = 0f;
			UMode = UpdateMode.kPan;
			
			_fnMovementFinished = delegate
			{
				UMode = UpdateMode.kOrbit;
				
				if (onFinishLookat != null)
				{
					onFinishLookat();
				}
			};
		}
	}
}
