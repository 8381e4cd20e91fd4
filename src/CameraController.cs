/*
 * Drives a 2D orthographic camera that eases its position and zoom toward target values every
 * frame. In kAuto the position target follows a player, in kUser it is moved by one-finger drags,
 * and in kSequence it is a fixed focus point. Two-finger pinches, gap zooms and the intro and
 * outro coroutines change the zoom target. Update blends the current values toward the targets,
 * and Clamp keeps the view inside the level's gameplay limits, widened by the buffers. Start waits
 * for LevelData before it sets those limits and the zoom range.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB.Replication;

public class CameraController : MonoBehaviour
{
	/// <summary>
	/// Distance the camera sits back along -z from the z=0 gameplay plane; the clip planes set in
	/// Start (5 to 200) keep that plane in view.
	/// </summary>
	private const float _range = 70;
	
	/* Internal */
	private GameObject _player;
	/// <summary>
	/// Gameplay rectangle from LevelData, widened by the buffers in Start; Clamp and
	/// NormalizedCentredLevelPosition read it.
	/// </summary>
	private Vector2 _viewLimitMax;
	private Vector2 _viewLimitMin;
	public float _orthoMax = 0;
	/// <summary>
	/// _orthoFrac0 is the current zoom fraction and _orthoFrac1 the target; orthographicSize is
	/// _orthoMax times _orthoFrac0.
	/// </summary>
	public float _orthoFrac0, _orthoFrac1;
	/// <summary>
	/// _p0 is the current camera position and _p1 the target that Update eases toward.
	/// </summary>
	private Vector3 _p0, _p1;
	
	/* Disable this camera's input. */
	private bool _disableInput;

	private GameObject _overlayCamObj;

	/* Visible for external modification */
	public float _topBuffer = 128f;
	public float _bottomBuffer = 128f;
	public float _leftBuffer = 128f;
	public float _rightBuffer = 128f;
	public float OrthoFracMin = 0.3f;
	private float OrthoFracMax = 0.975f;
	public float OrthoFracDefault = 0.65f;
	
	public float OrthoMax { get { return _orthoMax; } set { _orthoMax = value; } }
	/// <summary>
	/// Maps the zoom target onto 0..1 across the allowed range. With min 0.3 and max 0.975, setting
	/// 0.5 gives 0.3 + 0.5 * 0.675 = 0.6375.
	/// </summary>
	public float Zoom01
	{
		get
		{
			return (_orthoFrac1 - OrthoFracMin) / (OrthoFracMax - OrthoFracMin);
		}
		set
		{
			_orthoFrac1 = OrthoFracMin + Mathf.Clamp01(value) * (OrthoFracMax - OrthoFracMin);
		}
	}

	// Update Mode
	public enum UpdateMode : int
	{
		/// <summary>
		/// kAuto follows _player, kUser keeps the drag-panned target, and kSequence keeps a focus
		/// point without clamping the target.
		/// </summary>
		kAuto,
		kUser,
		kSequence
	};
	
	public class SequenceCameraSettings
	{
		public Vector3 focusPoint;
		public float orthoFracCatchup;
		public float zoom;
	}
	
	private UpdateMode _eMoveMode;
	private SequenceCameraSettings sequenceCameraSettings;

	private void Awake()
	{
		EB.Replication.Manager.RegisterRPCs(this);
	}

	IEnumerator Start()
	{
		// Gameplay limits and tuning depend on LevelData, so setup waits until it exists.
		while (LevelData.Instance == null)
		{
			yield return new WaitForFixedUpdate();
		}
	
		_disableInput = false;
		// Establish screen 'game play' limits, 128 pixels seems a good choice (empirical, not exported code)
		_viewLimitMin = LevelData.Instance.GameplayMin;
		_viewLimitMax = LevelData.Instance.GameplayMax;
		
		// Tuned to max at 768px/portrait ahead of 'buffer' calcs below
		_viewLimitMax.y = Mathf.Max(Mathf.Min(Screen.height, 768) * 0.1f, _viewLimitMax.y);
		
		// Factor the buffer values in
		_viewLimitMin.x -= _leftBuffer * 0.1f;
		// Each buffer is scaled by 0.1, so the default 128 widens that side by 12.8 units.
		_viewLimitMin.y -= _bottomBuffer * 0.1f;
		_viewLimitMax.x += _rightBuffer * 0.1f;
		_viewLimitMax.y += _topBuffer * 0.1f;

		_p1 = Clamp(_p1);
		_p1.z = 0;
		_p1 += Vector3.back * _range;
		// Current and target start equal, so the camera does not glide in from the origin.
		transform.position = _p0 = _p1;
		
		// Touch events that NGUI's UI does not consume are sent to this object, which is how
		// OnPress and OnDrag receive them.
		UICamera.fallThrough = gameObject;

		OrthoFracMin = Misc.IsPhone() ? Tuning.Instance.Camera_OrthoFracMinPhone : Tuning.Instance.Camera_OrthoFracMin;
		OrthoFracDefault = Misc.IsPhone() ? Tuning.Instance.Camera_OrthoFracDefaultPhone : Tuning.Instance.Camera_OrthoFracDefault;
		OrthoFracMax = Misc.IsPhone() ? Tuning.Instance.Camera_OrthoFracMaxPhone : Tuning.Instance.Camera_OrthoFracMax;
		// The zoom starts fully out at the maximum fraction and eases in toward the default.
		_orthoFrac0 = OrthoFracMax;
		_orthoFrac1 = Mathf.Clamp(OrthoFracDefault, OrthoFracMin, OrthoFracMax);

		// Gives UnzoomPlayer a value to restore even if ZoomPlayer never ran.
		_savedZoom = _orthoFrac1;
	
		_eMoveMode = UpdateMode.kAuto;
		gameObject.AddComponent<CameraShake>();

		camera.nearClipPlane = 5f;
		camera.farClipPlane = 200f;
		camera.clearFlags = CameraClearFlags.Color;
		camera.backgroundColor = Color.black;
		EnableCameraRender(true);
	}
	
	public Vector2 ViewLimitMin { get { return _viewLimitMin; } }
	public Vector2 ViewLimitMax { get { return _viewLimitMax; } }

	/* Enables or disables all 'game area' layer rendering */
	public void EnableCameraRender(bool enable)
	{
		if (enable)
		{
			camera.cullingMask =
			(1 << LayerMask.NameToLayer("Default")) |
			(1 << LayerMask.NameToLayer("TransparentFX")) |
			(1 << LayerMask.NameToLayer("Ignore Raycast")) |
			(1 << LayerMask.NameToLayer("Water")) |
			(1 << LayerMask.NameToLayer("OMIT"));
			
			// The OMIT layer is added above and removed again here on slow devices.
			if (Misc.IsSlow())
			{
				// On slow platforms just omit light objects
				camera.cullingMask &= ~(1 << LayerMask.NameToLayer("OMIT"));
			}	
		}
		else
		{
			camera.cullingMask = 0;
		}
	}

	private void PlayerMoved(GameObject playerObject)
	{
		// In single player, only the local player's moves steer the camera.
		if (Misc.isSP && LevelData.Instance.GetPlayer().gameObject != playerObject)
		{
			return;
		}
		
		if (Tuning.Instance.Camera_CenterPlayerOnMove)
		{
			_eMoveMode = UpdateMode.kAuto;
		}
		else
		{
			KeepPlayerOnScreen();
		}
	}

	private void PlayerFired()
	{
		/* Predict the future because last known shooter location is no longer valid. */
		if (Tuning.Instance.Camera_ZoomOutOnFire)
		{
			// Sets the target to the full OrthoMax, above OrthoFracMax; Zoom's clamp is not
			// applied on this path.
			_orthoFrac1 = 1f;
		}
	}

	private void PlayerStartAim()
	{
		if (Tuning.Instance.Camera_KeepPlayerOnScreenDuringAim)
		{
			KeepPlayerOnScreen();
		}
	}

	void KeepPlayerOnScreen()
	{
		if (_player != null && _eMoveMode == UpdateMode.kUser)
		{
			/* Only pan when in manual mode. */
			{
				/* Only pan when the player is not within the keep-on-screen region. */
				Vector3 p = (_player.transform.position + Vector3.back * _range) - _p0;
					
				// Half-extents of the keep-on-screen zone. With orthographicSize 10 and a zone y
				// of 0.5, ks0 is 5, so a player 7 units above centre moves the target up by 2.
				float ks0 = camera.orthographicSize * Tuning.Instance.Camera_KeepOnScreenZone.y;
				float ks1 = camera.orthographicSize * camera.aspect * Tuning.Instance.Camera_KeepOnScreenZone.x;

				if (p.x < -ks1)
				{
					// The target moves only by the overshoot, which puts the player back on the
					// zone edge rather than at the centre.
					_p1.x += p.x + ks1;
				}
				else if (p.x > ks1)
				{
					_p1.x += p.x - ks1;
				}

				if (p.y < -ks0)
				{
					_p1.y += p.y + ks0;
				}
				else if (p.y > ks0)
				{
					_p1.y += p.y - ks0;
				}
			}
		}
	}

	/* Switch camera target to given GameObject. */
	public void FollowPlayer(GameObject player)
	{
		// While the outro runs, its coroutine owns the followed player.
		if (!OutroRunning)
		{
			_player = player;
			_eMoveMode = UpdateMode.kAuto;
		}
	}

	/* Switch camera target to 'playerObject' and 'zoom 2 fit'.
	 * This method is used where split-screen viewing space is required to be
	 * shown on screen, e.g. relatively far apart on-screen players.
	 */
	private float _savedZoom = 1f;
	public void ZoomPlayer(GameObject playerObject)
	{
		if (Misc.isSP && LevelData.Instance.GetPlayer().gameObject != playerObject)
		{
			return;
		}
		
		if (!OutroRunning)
		{
			_player = playerObject;
			_eMoveMode = UpdateMode.kAuto;
			
			if (Tuning.Instance.Camera_ZoomOnGap)
			{
				// Stores the zoom that UnzoomPlayer puts back.
				_savedZoom = _orthoFrac1;
				_orthoFrac1 = Mathf.Clamp(Tuning.Instance.Camera_OrthoZoomGap, OrthoFracMin, OrthoFracMax);
			}
		}
	}

	/* Switch camera back to local player and zoom factor before gap.
	 * This method is invoked if the local player is exposed to oneself,
	 * for example where the remote player is just visible because the
	 * local player is low on screen height and the remote player is high.
	 */
	public void UnzoomPlayer()
	{
		if (Misc.isSP)
		{
			return;
		}
		
		if (!OutroRunning)
		{
			if (Tuning.Instance.Camera_ReturnToLocalOnGap)
			{
				_player = LevelData.Instance.GetPlayer().gameObject;
				_eMoveMode = UpdateMode.kAuto;
			}
			
			if (Tuning.Instance.Camera_ZoomOnGap)
			{
				_orthoFrac1 = _savedZoom;
			}
		}
	}

	void Update()
	{
		// ot and pt are per-frame blend factors. For example, a smoothDeltaTime of 0.016 and a
		// catchup of 5 give 0.08, so 8% of the remaining gap closes each frame. The outro rate
		// overrides the sequence rate, which overrides the default.
		float ot = Mathf.Clamp(Time.smoothDeltaTime * Tuning.Instance.Camera_OrthoFracCatchup, 0f, 1f);
		float pt = Mathf.Clamp(Time.smoothDeltaTime * Tuning.Instance.Camera_OrthoFracCatchup, 0f, 1f);
		
		if (_eMoveMode == UpdateMode.kSequence && sequenceCameraSettings != null)
		{
			ot = Mathf.Clamp(Time.smoothDeltaTime * sequenceCameraSettings.orthoFracCatchup, 0f, 1f);
			pt = Mathf.Clamp(Time.smoothDeltaTime * sequenceCameraSettings.orthoFracCatchup, 0f, 1f);
		}
		
		if (OutroRunning)
		{
			ot = Mathf.Clamp(Time.smoothDeltaTime * Tuning.Instance.Outro_Camera_OrthoFracCatchup, 0f, 1f);
			pt = Mathf.Clamp(Time.smoothDeltaTime * Tuning.Instance.Outro_Camera_OrthoFracCatchup, 0f, 1f);
		}
		
		_orthoFrac0 = _orthoFrac0 + (_orthoFrac1 - _orthoFrac0) * ot;
		camera.orthographicSize = _orthoMax * _orthoFrac0;
		
		if (_player != null && _eMoveMode == UpdateMode.kAuto)
		{
			_p1 = _player.transform.position;
			_p1.z = 0;
			_p1 += Vector3.back * _range;
		}
		
		if (_eMoveMode != UpdateMode.kSequence)
		{
			_p1 = Clamp(_p1);
		}
		
		_p0 = Vector3.Lerp(_p0, _p1, pt);

		_p0 = Clamp(_p0);
		
		transform.position = _p0;
	}

	private Vector3 Clamp(Vector3 p)
	{
		// These are basic calcs for a standard camera.
		float h = Mathf.Min(camera.orthographicSize * camera.aspect, (_viewLimitMax.x - _viewLimitMin.x) * 0.5f);
		float v = Mathf.Min(camera.orthographicSize, (_viewLimitMax.y - _viewLimitMin.y) * 0.5f);
		
		p.x = Mathf.Clamp(p.x, _viewLimitMin.x + h, _viewLimitMax.x - h);
		p.y = Mathf.Clamp(p.y, _viewLimitMin.y + v, _viewLimitMax.y - v);

		return p;
	}

	private void OnPlayerReady()
	{
		if (!OutroRunning)
		{
			_player = LevelData.Instance.GetPlayer().gameObject;
		}
	}

	// Handle two-finger zooming.
	private int Touches
	{
		get;
		set;
	}
	/// <summary>
	/// Last known positions of touch IDs 0 and 1, used to measure pinch distance.
	/// </summary>
	private Vector2[] _fingers = new Vector2[2];

	private void OnPress(bool press)
	{
		if (_disableInput)
		{
			return;
		}
		
		// Only the first two touch IDs are tracked; the others are ignored.
		if (UICamera.currentTouchID >= 0 && UICamera.currentTouchID < 2)
		{
			_fingers[UICamera.currentTouchID] = UICamera.currentTouch.pos;
			// Touches counts presses minus releases, so 2 means a pinch is in progress.
			Touches += press ? 1 : -1;
		}
	}
	
	private void OnDrag(Vector2 delta)
	{
		if (_disableInput)
		{
			return;
		}
		
		if (UICamera.currentTouchID >= 0 && UICamera.currentTouchID < 2)
		{
			if (Touches == 2)
			{
				Vector2 oldp = _fingers[1] - _fingers[0];
				_fingers[UICamera.currentTouchID] = UICamera.currentTouch.pos;
				Vector2 newp = _fingers[1] - _fingers[0];

				// Ratio of the old finger spread to the new one. Spreading from 100 to 125 px
				// gives 0.8, which shrinks the zoom fraction and zooms in.
				float z = oldp.magnitude / newp.magnitude;
				Zoom(z);
			}
			else if (Touches == 1)
			{
				// Negated so the view follows the finger. It is scaled by the zoom target, so
				// panning is faster when zoomed out.
				Truck(-delta * Tuning.Instance.Camera_TruckSensitivity * _orthoFrac1);
			}
		}
	}
	
	private void Zoom(float z)
	{
		if (IntroRunning || OutroRunning)
		{
			return;
		}
		
		_orthoFrac1 = Mathf.Clamp(_orthoFrac1 * z, OrthoFracMin, OrthoFracMax);
		ScreenManager.Instance.BroadcastMessage("OnZoomChanged", this, SendMessageOptions.DontRequireReceiver);
	}
	
	private void Truck(Vector3 t)
	{
		if (IntroRunning || OutroRunning)
		{
			return;
		}
		
		// Switching to kUser stops Update from overwriting _p1 with the player's position.
		_eMoveMode = UpdateMode.kUser;
		_p1 += t;
	}

	private void DisableInput(bool disable)
	{
		_disableInput = disable;
		// Touches is reset because presses and releases are dropped while input is disabled, which
		// would otherwise leave the count wrong.
		Touches = 0;
	}
	
	void Sequence_CameraOverride(SequenceCameraSettings settings)
	{
		if (settings != null)
		{
			_eMoveMode = UpdateMode.kSequence;
			sequenceCameraSettings = settings;
			
			_p1 = settings.focusPoint + Vector3.back * _range;
			// A zoom of -1 keeps the current zoom target.
			if (settings.zoom != -1.0f)
			{
				Zoom01 = settings.zoom;
			}
		}
	}
	
	public bool IsCameraMoving()
	{
		// Counts as moving while position differs by more than 0.1 on x or y, or zoom differs by
		// more than 0.001.
		return Mathf.Abs(_p0.x - _p1.x) > 0.1f ||
			Mathf.Abs(_p0.y - _p1.y) > 0.1f ||
			Mathf.Abs(_orthoFrac0 - _orthoFrac1) > 0.001f;
	}

	/* Converts the camera position into a position normalised against the level limits.
	 * Parallax layers use this to determine their offsets.
	 */
	public Vector3 NormalizedCentredLevelPosition()
	{
		float x0 = _viewLimitMax.x - _viewLimitMin.x;
		float y0 = _viewLimitMax.y - _viewLimitMin.y;
		
		// Subtracts half the width and height from the position and divides by the width and
		// height. With a width of 100 and x = 75, x1 is 0.25.
		float x1 = (transform.position.x - x0 / 2.0f) / x0;
		float y1 = (transform.position.y - y0 / 2.0f) / y0;
		
		return new Vector3(x1, y1, 0f);
	}
	
	private Material DebugMaterial
	{
		get
		{
			if (_debugMaterial == null)
			{
				_debugMaterial = new Material(Shader.Find("Custom/Color"));
			}
			return _debugMaterial;
		}
	}
	
	private Material _debugMaterial;

	/* Use this to debug the area of the world covered by this controller */
	void OnDrawGizmos()
	{
		Gizmos.color = Color.magenta;
		// Draws the clamped gameplay rectangle in the editor.
		Gizmos.DrawWireCube((_viewLimitMax - _viewLimitMin) / 2 + _viewLimitMin, _viewLimitMax - _viewLimitMin);
	}

	/* RPC callbacks */
	
	public bool IntroRunning { get; private set; }
	/// <summary>
	/// Registered as an RPC through RegisterRPCs in Awake.
	/// </summary>
	[RPC]
	public void IntroSequence()
	{
		IntroRunning = true;
		StartCoroutine(_Intro());
	}
	
	public bool OutroRunning { get; private set; }
	public void OutroSequence(int numWinners)
	{
		OutroRunning = true;
		StartCoroutine(_Outro(numWinners));
	}
	
	IEnumerator _Intro()
	{
		// Waits until a player is set before zooming.
		while (_player == null)
		{
			yield return 1;
		}
		
		_orthoFrac1 = OrthoFracMin;
		yield return new WaitForSeconds(Tuning.Instance.Camera_Intro_X_Time);
		
		// The increment reaches OrthoFracMax after Camera_Intro_Y_Time seconds. The loop ends only
		// when the smoothed _orthoFrac0 arrives there, and the target keeps rising until then.
		var delta = (OrthoFracMax - _orthoFrac1) / Tuning.Instance.Camera_Intro_Y_Time;
		while (_orthoFrac0 < OrthoFracMax)
		{
			_orthoFrac1 += delta * Time.deltaTime;
			yield return 1;
		}
		
		yield return new WaitForSeconds(Tuning.Instance.Camera_Intro_Z_Time);

		_orthoFrac1 = OrthoFracDefault;
		// Listeners are told the zoom changed, matching what Zoom does after a pinch.
		ScreenManager.Instance.BroadcastMessage("OnZoomChanged", this, SendMessageOptions.DontRequireReceiver);
		IntroRunning = false;
	}
	
	IEnumerator _Outro(int numWinners)
	{
		// The first end-game player gets the camera. With more than one winner, the camera cuts to
		// the second player after the first hold.
		List<EB.Sparx.Player> playerList = Scoring.Instance.GetEndGamePlayers();
		if (playerList != null && playerList.Count > 0)
		{
			Player p = LevelData.Instance.GetPlayer(playerList[0].PlayerId);
			if (p != null)
			{
				_player = p.gameObject;
				_eMoveMode = UpdateMode.kAuto;
				
				_savedZoom = _orthoFrac1;
				_orthoFrac1 = Mathf.Clamp(Tuning.Instance.Outro_Camera_PlayerZoom, OrthoFracMin, OrthoFracMax);	
			}
		}
		
		if (numWinners == 1)
		{
			yield return new WaitForSeconds(Tuning.Instance.Outro_Camera_HoldTime);
		}
		else
		{
			yield return new WaitForSeconds(Tuning.Instance.Outro_Camera_HoldTime1_Team);
			
			if (playerList != null && playerList.Count > 1)
			{
				Player p = LevelData.Instance.GetPlayer(playerList[1].PlayerId);
				if (p != null)
				{
					_player = p.gameObject;
					_eMoveMode = UpdateMode.kAuto;
					
					_savedZoom = _orthoFrac1;
					_orthoFrac1 = Mathf.Clamp(Tuning.Instance.Outro_Camera_PlayerZoom, OrthoFracMin, OrthoFracMax);	
				}
			}
			
			yield return new WaitForSeconds(Tuning.Instance.Outro_Camera_HoldTime2_Team);
		}
		
		OutroRunning = false;
	}
}
