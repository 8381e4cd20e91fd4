/*
 * Drives one pooled loot pickup through its life. It sits inactive until SuckTo picks a target
 * player; Spawn then launches its physics body in a random upward direction. After the tuned
 * pre-suck delay, StartSuck switches off physics and Update pulls the pickup toward the player
 * with growing speed. On arrival it sends AddLootRivets or AddLootXp with its Value to the
 * player's object and resets to inactive. Reset is the common exit, also used by Stop and when the
 * target disappears.
 */
using UnityEngine;
using System.Collections;
using FarseerPhysics;

public class Loot : MonoBehaviour
{	
	public enum Type 
	{
		kRivets,
		kXp,
	}

    public Type LootType;
	
	public int Value { get; set; }
	
	GameObject _suckTo;
    enum Phase
    {
        kEmission,
        kSucking
    }
	Phase _ePhase;
	FarseerPhysics.Dynamics.Body _body;
    public AudioEvent _eventBounce;

    void Awake()
	{
		_body = Misc.DiscoverBody(gameObject);
		gameObject.SendMessage("SetZ", -20f);
		
		// Starts inactive with its body disabled; LootPool activates it when spawning.
		gameObject.SetActive(false);
		if (_body != null)
		{
			_body.CollisionCategories = FarseerPhysics.Dynamics.Category.Cat10;
			_body.CollidesWith = FarseerPhysics.Dynamics.Category.Cat2; // solid category
	        _body.UserTag = "NoRay";             
			_body.Enabled = false;
		}
		
        _audioEmitter = GetComponent<AudioEmitter>();
	}
	
    bool OnCollisionEvent(FarseerPhysics.Dynamics.Fixture f1, FarseerPhysics.Dynamics.Fixture f2,
        FarseerPhysics.Dynamics.Contacts.Contact c)
    {
        _audioEmitter.Play(_eventBounce);
        return true;
    }

    void Spawn()
	{	
		StopAllCoroutines();
		// Reset removes this handler again; a new delegate for the same method and target matches
		// the one subscribed here.
		_body.OnCollision += new FarseerPhysics.Dynamics.OnCollisionEventHandler(OnCollisionEvent);
	
		Microsoft.Xna.Framework.FVector2 velocity = FSHelper.Vector2ToFVector2(Random.insideUnitCircle) * 40f;
		// Speed is 40 times a point in the unit circle, so at most 40, and Y is made non-negative
		// so the piece never leaves downward.
		velocity.Y = Mathf.Abs(velocity.Y);
		
		_body.LinearVelocity = velocity;
		_body.Position = FSHelper.Vector3ToFVector2(transform.position);
		_body.Enabled = true;
		
        GetComponent<SimplePhysicsObject>().enabled = true;
        
        StartCoroutine(CallAfter(Tuning.Instance.Loot_PreSuckPeriod, StartSuck));
	}

	public void SuckTo(uint suckToPlayerID)
	{		
		_suckTo = LevelData.Instance.GetPlayer(suckToPlayerID).gameObject;
		Spawn();
	}
	
	public void Stop()
	{
		StopAllCoroutines();
		Reset();
	}
	
	void OnDrawGizmos()
	{
		if (_suckTo != null)
		{
			Gizmos.DrawCube(_suckTo.transform.position, Vector3.one);
		}
	}

	delegate void Fn();		
	IEnumerator CallAfter(float interval, Fn fn)
	{
		yield return new WaitForSeconds(interval);
		fn();
	}
	
	Vector3 _start;
	float _t;
	float _tstep;
	AudioEmitter _audioEmitter;
	void StartSuck()
	{	
		// Reset disables the body and physics and deactivates the object, so the suck phase moves
		// the transform directly once it is reactivated below.
		Reset();
		_ePhase = Phase.kSucking;
		_start = transform.position;
		_t = 0.0f;
		_tstep = 1.0f;
		gameObject.SetActive(true);
	}
	
	void Update()
	{
		switch(_ePhase)
		{
		case Phase.kSucking:
			{
				// The step grows by a factor of 1 + dt each frame, so t follows about e^time - 1
				// and passes 1 after roughly 0.69 seconds, whatever the distance.
				_t += _tstep *Time.smoothDeltaTime;		// normalized interval
                _tstep *= 1.0f + Time.smoothDeltaTime;
			
				if (_suckTo == null)
				{
					Reset();
				} else {
					// Vector3.Lerp clamps t, so the final frame's overshoot past 1 lands exactly
					// on the player.
					transform.position = Vector3.Lerp(_start, _suckTo.transform.position, _t);
					if (_t > 1.0f)
					{
						switch (LootType)
						{
						case Type.kRivets:
							_suckTo.SendMessage("AddLootRivets", Value);
							break;
						case Type.kXp:
							_suckTo.SendMessage("AddLootXp", Value);
							break;
						}
						
						Reset();
						_ePhase = Phase.kEmission;
					}
				}				
			}
			break;
		}
	}

	public void Reset()
	{
		_ePhase = Phase.kEmission;
		_t = 0.0f;
		_body.ResetDynamics();
		_body.Enabled = false;
		SimplePhysicsObject spo = GetComponent<SimplePhysicsObject>();
		spo.enabled = false;
		
		_body.OnCollision -= new FarseerPhysics.Dynamics.OnCollisionEventHandler(OnCollisionEvent);				
		StopAllCoroutines();
		gameObject.SetActive(false);
	}
}
