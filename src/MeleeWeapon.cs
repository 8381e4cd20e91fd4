/*
 * Drives a short-lived melee hit zone that follows a parent transform. On the owning peer, Start
 * builds a kinematic Farseer rectangle whose collisions only gather hit players into a list.
 * ApplyDamage turns that list into hit RPCs, either when HitsEnabled is switched off (OneShot) or
 * on a timer coroutine (DoT). Attack must run first to store the owner and parent and to schedule
 * destruction; OnDestroy then stops the animation and camera rattle and tells the owner firing has
 * finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

public class MeleeWeapon : MonoBehaviour
{
	public float _width = 5;
	public float _lifetime = 5;
	public float _damageInterval = 1;
	public float _damagePerInterval = 10;
	public float _length = 10;
	public float _kbPower = 0;
	public float _shakeMagnitude = 1;
	public int _shakeCycles = 3;
	public bool _constantShake = false;
	public GameObject _spurty = null;
	public GameObject _thumpy = null;
	const float _cMinWidth = 1f;
	const float _cMaxWidth = 5f;
	public float _effectorOffset = 1;
	public enum MeleeType{OneShot, DoT};
    public MeleeType _meleeType = MeleeType.OneShot;
	public bool _hitUp = false;
	public static bool DebugOn { get; set; }
	public int _pointsPerInterval = 100;

	ReplicationView _view;
	Player _owner;
	string _animationName;
	Transform _parent;
	Vector3 _effectorPos;
	float _effectorAngle;
	List<GameObject> _thingsToApplyDamageTo = new List<GameObject>();
	FarseerPhysics.Dynamics.Body _body;
	bool _hitsEnabled = false;

	private int _weaponHash = -1;
	private int _weaponLevel = -1;

	// Hook up to ReplicationView
	void Awake()
	 {
	 	_view = GetComponent("ReplicationView") as ReplicationView;
	 	if(_view == null)
	 		_view = gameObject.AddComponent<ReplicationView>();
		_view.observed = this;
		_view.stateSynchronization = NetworkStateSynchronization.Off;
	 }

	// Use this for initialization
	void Start () 
	{
		_width = Mathf.Clamp(_width, _cMinWidth, _cMaxWidth);
		
		if(_spurty != null)
			EB.Replication.Manager.RegisterPrefab(_spurty);
		if(_thumpy != null)
			EB.Replication.Manager.RegisterPrefab(_thumpy);
		
		// Only the owning peer gets a physics body, so hits are gathered there; on other peers
		// LateUpdate still moves the transform.
		if(_view.isMine)
		{
			_body = new FarseerPhysics.Dynamics.Body(FSWorldComponent.PhysicsWorld);
			_body.BodyType = FarseerPhysics.Dynamics.BodyType.Kinematic;
			FarseerPhysics.Common.Vertices rectangle = FarseerPhysics.Common.PolygonTools.CreateRectangle(_length / 2f,_width / 2f);
			float halfLength = _length * 0.5f;
			for(int i = 0; i < rectangle.Count; i++)
			{
				FVector2 vertex = rectangle[i];
				// Shifts the centred rectangle forward by half its length so it spans from the
				// body origin out to _length; with _length 10 the X range -5..5 becomes 0..10.
				vertex.X += halfLength;
				rectangle[i] = vertex;
			}
			_body.CreateFixture(new FarseerPhysics.Collision.Shapes.PolygonShape(rectangle, 1f));
			_body.OnCollision += OnCollisionEvent; // Watch who you hit
			_body.CollisionCategories = FarseerPhysics.Dynamics.Category.None;
			_body.CollidesWith = FarseerPhysics.Dynamics.Category.Cat1;
			_body.UserTag = "NoRay";
			_body.Mass = 100;
		}
	}
	
	void OnDestroy()
	{
		if(_body != null)
		{
			_body.OnCollision -= OnCollisionEvent;
			_body.Dispose();
		}
		
		if(!string.IsNullOrEmpty(_animationName))
			_owner.SendMessageUpwards("StopAnim", _animationName, SendMessageOptions.DontRequireReceiver);
		Camera.mainCamera.SendMessage("EndRattle", SendMessageOptions.RequireReceiver);
		_owner.FinishedFiring();
	}

	public void SetInventoryHash(int hash) { _weaponHash = hash; }
	public void SetWeaponLevel(int level) { _weaponLevel = level; }

	public void Attack( Player owner, string animationName, Transform parent)
	{	
		_parent = parent; 
		_owner = owner;
		// The lifetime timer ends the attack, and the DoT coroutine stops with the object.
		Destroy(gameObject, _lifetime);
		
		if(_meleeType == MeleeType.DoT)		// Dirty until we use unity particle
			StartCoroutine(ApplyDamageInterval());

		_animationName = animationName;
		if(_animationName != null)
			owner.PlayAnim(_animationName);
		if(_constantShake)
			Camera.mainCamera.SendMessage("BeginRattle", new CameraShake.ShakeInfo(_shakeMagnitude,_shakeCycles), SendMessageOptions.RequireReceiver);
	}
	
	// only do damage per interval, not per *update* (dirty until particle sys exists)
	IEnumerator ApplyDamageInterval()
	{
		while(true)
		{
			// Damage is applied and the list cleared once per interval, so a target touching the
			// zone throughout is hit once per _damageInterval rather than once per physics step.
			ApplyDamage();
			_thingsToApplyDamageTo.Clear();
			yield return new WaitForSeconds(_damageInterval);
		}
	}
	
	public void SpawnHitEffect()
	{
		if(_thumpy != null)
			EB.Replication.Manager.Instantiate(_thumpy, _effectorPos, Quaternion.identity);
	}
	
	void LateUpdate()
	{
		// Runs after every Update, so the zone and body match the parent's pose for this frame.
		EffectorPosAngle();
		transform.position = _effectorPos;
		transform.rotation = Quaternion.AngleAxis(_effectorAngle * Mathf.Rad2Deg, Vector3.forward);
	
		if(_body != null)
		{
			_body.Position = FSHelper.Vector3ToFVector2(_effectorPos);
			_body.Rotation = _effectorAngle;
		}
	}
	
	void EffectorPosAngle()
	{
		if( _parent != null)
		{
			Matrix4x4 mat = _parent.transform.localToWorldMatrix;
			// The parent's local X axis in world space gives the facing; an upward facing puts the
			// effector _effectorOffset above the parent with an angle of pi/2 radians.
			Vector3 dir = mat.MultiplyVector(Vector3.right); //dir is set using plane rotation
			dir.Normalize(); 
			_effectorPos = _parent.transform.position + dir * _effectorOffset;
			_effectorAngle = Mathf.Atan2(dir.y,dir.x);
		}
	}
	
	bool OnCollisionEvent(FarseerPhysics.Dynamics.Fixture fixtureA,FarseerPhysics.Dynamics.Fixture fixtureB,FarseerPhysics.Dynamics.Contacts.Contact contact)
	{
		// OneShot zones gather only while HitsEnabled, while DoT zones always gather; targets are
		// deduplicated and the owner is excluded.
		if(HitsEnabled || _meleeType == MeleeType.DoT)
		{
			if(fixtureB.Body.UserTag == "Player")
			{
				if(fixtureB.Body.UserData is GameObject )
				{
					GameObject goB = (GameObject)fixtureB.Body.UserData;
					if(goB != null && goB != _owner.gameObject)
					{
						if(!_thingsToApplyDamageTo.Contains(goB))
						 	_thingsToApplyDamageTo.Add(goB);
					}
				}
			}
		}
		// Returning false disables the contact, so the zone never pushes anything physically.
		return false;
	}
	
	public bool HitsEnabled
	{
		get{return _hitsEnabled;}
		set
		{
			// Turning hits off flushes the gathered targets first, so contacts gathered during the
			// window still deal damage.
			if(!value && _hitsEnabled)
			{
				// don't override current hits being checked
				ApplyDamage();
			}
			_hitsEnabled = value;
		}
	}
	
    void ApplyDamage()
    {
		foreach(GameObject goB in _thingsToApplyDamageTo)
		{
			// Knockback points from owner to victim, unless _hitUp replaces it with straight up.
			Vector3 dir = goB.transform.position - _owner.transform.position;
			dir.Normalize();
			EB.Replication.View victimView = goB.GetComponent<EB.Replication.View>();
			

			Misc.HitInfo info = new Misc.HitInfo
			{ 
				_damage = _damagePerInterval, 
				_dir = _hitUp? Microsoft.Xna.Framework.FVector2.UnitY: FSHelper.Vector3ToFVector2(dir), 
				_mag = _kbPower,
				_attackerID = _view.instantiatorId, 
				_points = (short)_pointsPerInterval,
				_weaponLevel = _weaponLevel,
				_weaponHash = _weaponHash
			};
			
			// Bonus points are the base points times the level multiplier, rounded; 100 points at
			// 1.5 give 150 bonus.
			if(info._points > 0)
			{
				float ptsMultiplier = ItemLevelManager.Instance.GetPointsMultiplier(_weaponHash, _weaponLevel);
				info._bonusPoints = (short)Mathf.RoundToInt(info._points * ptsMultiplier);
			}

			// The owner may adjust the hit by reference before it is sent to all peers and
			// buffered for late joiners.
			_owner.ProcessOutgoingHit(ref info);
			victimView.RPC("ApplyHit", RPCMode.AllBuffered, info);
		}
		// Only one _spurty effect spawns, at the first listed target.
		if (_thingsToApplyDamageTo.Count>0 && _spurty != null)
			EB.Replication.Manager.Instantiate(_spurty, _thingsToApplyDamageTo[0].transform.position, Quaternion.identity);
		// DoT lists are cleared by the interval coroutine instead.
		if(_meleeType == MeleeType.OneShot)
			_thingsToApplyDamageTo.Clear();
    }
	
	private void OnDrawGizmos()
	{
		Gizmos.color = Color.cyan;
		Matrix4x4 mat = transform.localToWorldMatrix;
		// Draws a 10-unit line along the local X axis to show the facing in the editor.
		Gizmos.DrawLine(transform.position, transform.position + (mat.MultiplyVector(Vector3.right) * 10));
	}
}
