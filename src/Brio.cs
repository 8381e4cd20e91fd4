/*
 * Plays an idle motion on this object's transform every so often. EnableBrio sets the Rigidbody,
 * if there is one, to kinematic and starts Waiting. Waiting waits a random interval, then runs
 * Animate with a new motion object of the kind set by _eMode, and waits for it to end. Animate
 * moves the motion forward once per physics step. It stops when the motion's Duration has passed
 * or when a collision has made the body non-kinematic. Each motion saves the rest pose when it
 * starts, and Finished puts that pose back.
 */
using UnityEngine;
using System.Collections;

public class Brio : MonoBehaviour
{
	public enum Mode
	{
		kJumpingBean,
		kShiver,
		kWobblyScale
	}
	
	/// <summary>
	/// The mode is read again each time Waiting loops, so a change made at runtime applies to the
	/// next motion.
	/// </summary>
	public Mode					_eMode;
	
	private Rigidbody			_rb = null;
	
	public float				MinInterval = 4.0f;
	public float				MaxInterval = 16.0f;
	
	public float				Duration = 1;
	public float				Oscillations = 3;
	public float				Amplitude = 0.3f;
	
	private bool				Resting
	{ get; set; }
	
	private bool				brioEnabled
	{ get; set; }
	
	void Start()
	{
		EnableBrio(true);
	}

	public void EnableBrio(bool bEnable)
	{
		brioEnabled = bEnable;
		if (brioEnabled)
		{
			_rb = GetComponent<Rigidbody>();
			if (_rb != null)
			{
				_rb.isKinematic = true;
			}
			
			StartCoroutine(Waiting());
		}
		else
		{
			StopAllCoroutines();
		}
	}
	
	private bool Kinematic
	{
		// With no Rigidbody this reads true, so motions always run to their full duration, and the
		// setter does nothing.
		get { return (_rb == null ? true : _rb.isKinematic); }
		set { if (_rb != null) { _rb.isKinematic = value; } }
	}
	
	IEnumerator Waiting()
	{
		while (true)
		{
			yield return new WaitForSeconds(Random.Range(MinInterval, MaxInterval));
			
			switch (_eMode)
			{
				case Mode.kJumpingBean:
					yield return StartCoroutine(Animate<JumpingBean>(new JumpingBean()));
					break;
				case Mode.kShiver:
					yield return StartCoroutine(Animate<Shiver>(new Shiver()));
					break;
				case Mode.kWobblyScale:
					yield return StartCoroutine(Animate<WobblyScale>(new WobblyScale()));
					break;
			}
		}
	}
	
	IEnumerator Animate<T>(T t) where T : ILifeFn
	{
		t.Start(transform, Duration, Amplitude, Oscillations);
		do
		{
			yield return new WaitForFixedUpdate();
		} while (t.Update(Time.fixedDeltaTime) && Kinematic);
	}
	
	private void OnCollisionEnter(Collision collision)
	{
		Kinematic = false;
	}
	
	private void OnCollisionExit(Collision collision)
	{
		Kinematic = true;
	}
	
	/// <summary>
	/// Cubic Hermite weight: 1 at t=0, 0 at t=1, with zero slope at both ends. At t=0.5:
	/// 0.25-0.75+1=0.5. It makes each motion die away smoothly.
	/// </summary>
	private static float H0(float t)
	{
		return 2.0f * t * t * t - 3.0f * t * t + 1.0f;
	}
	
	// interface...
	
	private interface ILifeFn
	{
		void	Start(Transform t, float duration, float amplitude, float oscillations);
		bool	Update(float elapsed);
	}

	// abstract base...

	private abstract class LifeBase : ILifeFn
	{
		protected Vector3	RestPos
		{ get; set; }
		
		protected Quaternion RestRot
		{ get; set; }

		protected Vector3	RestScale
		{ get; set; }
		
		protected float		Duration
		{ get; set; }
		
		protected float		Amplitude
		{ get; set; }
		
		protected float		Oscillations
		{ get; set; }
		
		protected float		Elapsed
		{ get; set; }
		
		protected Transform	Transform
		{ get; set; }
		
		public virtual void Start(Transform t, float duration, float amplitude, float oscillations)
		{
			Remember(t);
			Duration = duration;
			Amplitude = amplitude;
			Oscillations = oscillations;
			Elapsed = 0;
		}
		
		protected void Remember(Transform t)
		{
			RestPos = t.position;
			RestRot = t.rotation;
			RestScale = t.localScale;
			Transform = t;
		}
		
		protected void Restore()
		{
			Transform.position = RestPos;
			Transform.rotation = RestRot;
			Transform.localScale = RestScale;
		}
		
		/// <summary>
		/// Snaps the transform back to the saved rest pose on the step where Elapsed reaches
		/// Duration.
		/// </summary>
		protected bool Finished()
		{
			if (Elapsed >= Duration)
			{
				Restore();
				return true;
			}
			return false;
		}
		
		public abstract bool Update(float elapsed);
	}

	// jumping bean...

	private class JumpingBean : LifeBase
	{
		private Vector3		_vel;
		
		public override bool Update(float elapsed)
		{
			Elapsed += elapsed;
			
			// The sine goes over Oscillations half-cycles across Duration, and Abs turns each one
			// into a hop. With Amplitude 0.3, Oscillations 3 and Duration 1, at Elapsed 0.5:
			// |sin(1.5π)|=1 and H0=0.5, so the height is 0.15.
			float s = Amplitude * Mathf.Abs(Mathf.Sin(Oscillations * Elapsed * Mathf.PI / Duration)) * H0(Elapsed / Duration);
			
			Transform.position = RestPos + new Vector3(0, s, 0);
			
			return !Finished();
		}
	}
	
	// shiver...
	
	private class Shiver : LifeBase
	{
		public override bool Update(float elapsed)
		{
			Elapsed += elapsed;
			
			// Here Oscillations counts full cycles per second, whatever Duration is, and Amplitude
			// is a yaw in degrees applied after the rest rotation.
			float r = Amplitude * Mathf.Sin(Oscillations * Elapsed * Mathf.PI * 2) * H0(Elapsed / Duration);
			
			Transform.rotation = RestRot * Quaternion.Euler(0, r, 0);
			
			return !Finished();
		}
	}
	
	// wobby scale...
	
	private class WobblyScale : LifeBase
	{
		public override bool Update(float elapsed)
		{
			Elapsed += elapsed;
			
			// The scale factor swings around 1 by up to Amplitude times H0. With Amplitude 0.3 it
			// peaks near 1.3 early on and settles to 1.
			float s = 1.0f + Amplitude * (Mathf.Sin(Oscillations * Elapsed * Mathf.PI * 2) * H0(Elapsed / Duration));
			
			Transform.localScale = RestScale * s;
			
			return !Finished();
		}
	}
}
