/*
 * Sets the material alpha from how squarely the object's up axis faces the camera: 1 when facing
 * it, 0 when side-on or facing away. _reverse inverts this.
 */
using UnityEngine;

public class RimFade : MonoBehaviour
{
    public bool _reverse = false;
    float _alpha = 0.0f;

	void LateUpdate()
	{
        Vector3 myUp     = transform.rotation * Vector3.up;
        Vector3 camFwd   = SinglePlayerUI.WorldCam.transform.forward;
        float alpha = Mathf.Clamp01(Vector3.Dot(myUp, -camFwd));
        if (_reverse) alpha = 1.0f - alpha;

        if (_alpha != alpha)
        {
            _alpha = alpha;
            Color c = renderer.material.color;
            c.a = alpha;
            renderer.material.color = c;
        }
	}
}
