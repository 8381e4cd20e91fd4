/*
 * Animates a floating debris sprite. Each frame it drifts by a random velocity, spins about Z and
 * fades toward transparent as it nears the centre of the world camera's view. Objects flagged as
 * heads also drive a BoneAnimation on an Expression child, playing a random idle or the dead clip.
 * While alive, a head also blinks at random intervals through a coroutine. InitMovement gives it
 * motion; until then its velocity is zero.
 */
using UnityEngine;
using System.Collections;
using SmoothMoves;

public class DebrisBot : MonoBehaviour 
{
    public enum MainExpression
    {
        kGeneric,
        kBored,
        kCeleb2,
        kEmbarassed,
        kPuking,
        kWoohoo,
        kStunned
    };

    private readonly string _expressionObjectName = "Expression";
    /// <summary>
    /// Random.Range with int bounds excludes the upper bound, so the idle clips chosen are idle_0
    /// to idle_4.
    /// </summary>
    private const int _idleAnimCount = 5;

    public bool _head;
    public bool _dead;
    public float _blinkIntervalMin = 0.0f;
    public float _blinkIntervalMax = 1.0f;
    public MainExpression _main;
    public bool _randomStart = true;
    public bool _randomUpdate = true;
	
    private Vector3 _vel;
    private Quaternion _rot; 
    private string _expression;
    private BoneAnimation _expressionAnim;
    private string _idleAnim;

	// Use this for initialization
	void Start () 
    {
        if (_head)
        {
            if (!_dead)
            {
                // Needs a child named Expression carrying a BoneAnimation; without it these lines
                // throw.
                Transform tform = transform.FindChild(_expressionObjectName);
                _expressionAnim = tform.GetComponent<BoneAnimation>();

                _idleAnim = "idle_" + UnityEngine.Random.Range(0, _idleAnimCount);
                _expressionAnim.Play(_idleAnim);
            }
            else
            {
                Transform tform = transform.FindChild(_expressionObjectName);
                _expressionAnim = tform.GetComponent<BoneAnimation>();

                _idleAnim = "dead";
                _expressionAnim.Play(_idleAnim);
            }
        }
	}
	
	// Update is called once per frame
	void Update () 
    {
        transform.position += _vel * Time.smoothDeltaTime;
        // The rotation is applied once per frame and not scaled by time, so spin speed follows
        // frame rate.
        transform.localRotation *= _rot;

        if (_expressionAnim != null)
        {
            _expressionAnim.Play(_idleAnim, PlayMode.StopSameLayer);
        }

        // try fading as we get close to our destination
        // this is a hack, won't work with other destinations / zoom levels, but it will at least avoid
        // congregating next to the camera's target
        {
            Vector3 pos = SinglePlayerUI.WorldCam.WorldToViewportPoint(transform.position);

            // Maps viewport coordinates from 0..1 to -1..1 so the magnitude is the distance from
            // screen centre: at the centre alpha is 0, at the middle of an edge it is 1, and
            // anything further out clamps to 1.
            pos.x = (2.0f * pos.x - 1.0f) * 1.0f;
            pos.y = (2.0f * pos.y - 1.0f) * 1.0f;
            pos.z = 0.0f;

            Color c = renderer.material.color;
            float a = Mathf.Clamp01(pos.magnitude);
            c.a = a;
            renderer.material.color = c;

            // The expression mesh gets the same alpha on a white tint so face and body fade
            // together.
            c = Color.white;
            c.a = a;
            if (_expressionAnim != null)
            {
                _expressionAnim.SetMeshColor(c);
            }
        }

	}

    /// <summary>
    /// Velocity components lie in -0.2..0.2 units per second; the per-frame Z rotation is 0.5 to 1
    /// degree.
    /// </summary>
    public void InitMovement()
    {
        _vel.x = UnityEngine.Random.Range(-0.2f, 0.2f);
        _vel.y = UnityEngine.Random.Range(-0.2f, 0.2f);
        _rot = Quaternion.Euler(0.0f, 0.0f, UnityEngine.Random.value * 0.5f + 0.5f);
    }
	
	IEnumerator Blink()
    {
        while (true)
        {
            // Each wait is drawn afresh between the min and max interval; with the defaults, up to
            // one second between blinks.
            yield return new WaitForSeconds(UnityEngine.Random.Range(_blinkIntervalMin, _blinkIntervalMax));
            
            if (_expressionAnim != null)
            {
                _expressionAnim.Play("blink", PlayMode.StopSameLayer);
            }
        }
    }

	/// <summary>
	/// Unity calls OnEnable before Start, so on first enable _expressionAnim is still null and only
	/// later re-enables pick a new idle clip; the blink coroutine starts on every enable of a
	/// living head.
	/// </summary>
	void OnEnable()
	{
        if (_head && !_dead)
        {
            if (_expressionAnim != null)
            {
                _idleAnim = "idle_" + UnityEngine.Random.Range(0, _idleAnimCount);
            }
            StartCoroutine(Blink());
        }
    }
}
