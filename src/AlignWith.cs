/*
 * Each frame, turns the object to face its target camera's forward direction, keeping its own up;
 * idle while no target is set.
 */
using UnityEngine;

public class AlignWith : MonoBehaviour
{
	Camera _target = null;
	public Camera Target { get { return _target; } set { _target = value; } }

	void Update()
	{
		if (_target != null)
			transform.LookAt(transform.position + Target.transform.forward, transform.up); // Camera maintains 'up'
	}
}
