using UnityEngine;

// Spins the object about its axes at a steady speed (degrees a second).
public class RotateAtSpeed : MonoBehaviour
{
	public Vector3 speed = new Vector3(0f, 0f, 90f);

	void Update()
	{
		transform.localRotation = transform.localRotation * Quaternion.Euler(speed * Time.deltaTime);
	}
}
