/*
 * Moves a background element from the CameraController's view. A non-static layer is shifted from
 * its start position in proportion to the camera's normalised level position. A static layer is
 * parented to the main camera, kept at a fixed viewport point, and scaled with the current zoom.
 */
using UnityEngine;

public class Parallax : MonoBehaviour
{
	public bool _static;
	public float _parallaxinessX = 20;
	public float _parallaxinessY = 10;
	public Vector3 _viewportPosition = new Vector3(0.5f, 0.5f, 0);

	private CameraController _cc;
	private Vector3 _restPosition;
	private Vector3 _restScale;

	void Start()
	{
		_cc = Camera.mainCamera.GetComponent<CameraController>();
		
		if (_static)
		{
			float z = transform.position.z;
			Vector3 p = Camera.mainCamera.ViewportToWorldPoint(_viewportPosition);
			p.z = z;
			transform.position = p;
			// Parenting makes the element travel with the camera. LateUpdate still re-anchors it
			// each frame.
			transform.parent = Camera.mainCamera.transform;
			_restScale = transform.localScale;
        }
		// For a static layer this is the position after anchoring; only its z is used later.
		_restPosition = transform.position;
	}

	void LateUpdate()
	{
		if (!_static)
		{
			Vector3 xy = _cc.NormalizedCentredLevelPosition();
			transform.position = _restPosition + new Vector3(xy.x * _parallaxinessX, xy.y * _parallaxinessY, 0);
		}
		else
		{
			// Scale follows orthographicSize / OrthoMax, so the element keeps the same on-screen
			// size as the camera zooms.
			float s = Camera.mainCamera.camera.orthographicSize / _cc.OrthoMax;
			transform.localScale = s * _restScale;
			Vector3 p = Camera.mainCamera.ViewportToWorldPoint(_viewportPosition);
			p.z = _restPosition.z;
			transform.position = p;
		}
	}
}
