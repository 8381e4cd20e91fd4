using UnityEngine;

public class RotateByScale : MonoBehaviour
{
	void Start()
	{
		// A flash under a mirrored (negative x scale) parent is turned to face the same way.
		if (transform.lossyScale.x < 0f)
		{
			transform.Rotate(new Vector3(0f, 180f, 0f));
		}
	}
}
