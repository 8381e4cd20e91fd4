/*
 * On start, sets the named clip's speed and normalized time on the target Animation and enables
 * that state, so it plays from that point.
 */
using UnityEngine;

public class AnimationInitializer : MonoBehaviour
{
    public Animation target;
    public string animationName;
    public float normalizedTime = 0f;
    public float speed;

	// Use this for initialization
	void Start ()
    {
        AnimationState state = target[animationName];
        target[animationName].speed = speed;
        state.normalizedTime = normalizedTime;
        state.enabled = true;
	}
}
