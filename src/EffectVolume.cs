/*
 * Creates a lingering area that changes the speed and gravity of players inside it and shows a
 * visual effect on them. Start waits 0.2 s, adds a trigger capsule and a non-colliding physics
 * circle, and casts a fan of rays to place blobs on nearby surfaces. On the owning client it
 * removes other overlapping volumes, then deals periodic damage to occupants by RPC and destroys
 * itself after its lifetime. A static list tracks active volumes for ResetAll, and any ApplyHit
 * RPC destroys the volume.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using EB;
using EB.Replication;

using UnityEngine;
using Microsoft.Xna.Framework;

using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Factories;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics.Joints;
using FarseerPhysics.Collision;
using FarseerPhysics.Common.PolygonManipulation;
using FarseerPhysics.SpriteBatchExtension;

public class EffectVolume : MonoBehaviour 
{
	const int _cBlobCount = 5;

	public GameObject _blob;
	public GameObject _downBlob;
	
	public float _modifier_speed = 1.0f;
	public float _modifier_gravity = 1.0f;
	public float _radius = 5.0f;
	public int _lifetimeSeconds = 5;
	public float _damageInterval = 3.0f;
	public float _damageMin = 10.0f;
	public float _damageMax = 30.0f;
	public PlayerEffects.Type _eVisualEffect;
	public int _points = 10;
	
	int _originatingWeaponHash;
	int _originatingWeaponLevel;
	
	List<Player> _occupants = new List<Player>();		
	
	Body _body;
	Fixture _ignoreFixture;
	FVector2 _dir;
	
	static List<GameObject> _activeEffectVolumes = new List<GameObject>();
	
	public Player Owner { get; set; }
		
	ReplicationView _view;
	
	void Awake()
	{
		_view = GetComponent<ReplicationView>();
		if (_view == null)
		{
			_view = gameObject.AddComponent<ReplicationView>();
		}
		
		_view.stateSynchronization = NetworkStateSynchronization.Unreliable;
		_view.observed = this;
	}
	
	/**
	 * Called every serialize interval
	 */
	private void OnSerializeView(EB.BitStream stream)
	{
	}
	
	private void CreateBody()
	{
		_body = new Body(FSWorldComponent.PhysicsWorld);
		FVector2 pos = FSHelper.Vector3ToFVector2(transform.position);
	
		CircleShape circle = new CircleShape(_radius, 1.0f);
		circle.Position = pos;
		_body.CreateFixture(circle);
		_body.BodyType = BodyType.Static;
		
		// With no collision categories, the circle never collides; ray casts find this GameObject
		// through UserData, and the NoRay tag makes the blob rays in Start skip it.
		_body.CollidesWith = Category.None;
		_body.CollisionCategories = Category.None;
		_body.UserData = gameObject; 
		_body.FixtureList[0].UserTag = "EV";
		_body.UserTag = "NoRay";
	}
	
	static public void ResetAll()
	{
		// Decrementing and incrementing together leaves i at 0, so each pass removes and destroys
		// the first entry until the list is empty.
		for (int i = 0; i < _activeEffectVolumes.Count; --i, ++i)
		{
			GameObject go = _activeEffectVolumes[i];
			_activeEffectVolumes.RemoveAt(i);
			Destroy(go);
		}
	}
	
	public void SetOriginatingWeaponInfo(int hash, int level)
	{
		_originatingWeaponHash = hash;
		_originatingWeaponLevel = level;
	}
	
	IEnumerator Start()
	{
		yield return new WaitForSeconds(0.2f);
		Manager.RegisterRPCs(this);
		CapsuleCollider cc = gameObject.AddComponent<CapsuleCollider>();
		cc.radius = _radius;
		cc.height = 60;
		// Direction 2 lays the capsule along Z, reaching 30 units in front of and behind the
		// centre.
		cc.direction = 2;
		cc.isTrigger = true;
	
		CreateBody();
		
		// Only the sign of the impact direction's Y matters; zero counts as -1.
		float dy = (_dir.Y > 0) ? 1 : -1;
		GameObject blobToSpawn = _blob;
		if (dy > 0 && _downBlob != null)
		{
			blobToSpawn = _downBlob;
		}
		Vector3 dir3D = Vector3.zero;	dir3D.y = dy;

		Vector3 dir0 = (Quaternion.AngleAxis(45, Vector3.forward)) * dir3D;			// floor and ceiling
		Vector3 dir1 = (Quaternion.AngleAxis(-45, Vector3.forward)) * dir3D;
		for (int i = 0; i != _cBlobCount; ++i)
		{
			// t runs 0, 0.2, ..., 0.8, so the five rays sweep from 45° to -27° in 18° steps and
			// never reach -45°.
			Vector3 dir = Vector3.Slerp(dir0, dir1, ((float)i) / (float)_cBlobCount);
			FVector2 dir2D = FSHelper.Vector3ToFVector2(dir) * _radius * 2;
			FVector2 start = new FVector2(transform.position.x, transform.position.y - (_radius * dy));
			FVector2 hitPoint = FVector2.Zero;
			FVector2 hitNormal = FVector2.Zero;
			
			World world = FSWorldComponent.PhysicsWorld;
			bool hit = false;
			world.RayCast(delegate(Fixture fixture, FVector2 point, FVector2 normal, float fraction)
			{
				if (fixture != _ignoreFixture)
				{
					// Only fixtures with category bit 2, not tagged NoRay and not the parent
					// weapon's fixture, count; returning fraction clips the ray so the nearest
					// such hit wins.
					if (fixture.Body.UserTag != "NoRay" && ((int)fixture.CollisionCategories & 2) > 0)
					{					
						hit = true;
						hitPoint = point;
						hitNormal = normal;
						return fraction;
					}
				}

				return -1;
			}, start, start + dir2D);
			
			// A blob is placed only if the point 2 units out along the normal lies outside level
			// polygons; its rotation turns local up onto the normal, so normal (1,0) gives -90°.
			if (hit && !LevelData.Instance.PointInPolygons(hitPoint + hitNormal * 2))
			{
				if (blobToSpawn != null)
				{
					Vector3 pos = hitPoint.ToVector3();
					pos.z = -10;
					GameObject blorb = Instantiate(blobToSpawn, pos, Quaternion.AngleAxis(Mathf.Atan2(-hitNormal.X, hitNormal.Y) * Mathf.Rad2Deg, Vector3.forward)) as GameObject;
					blorb.transform.parent = transform;
				}
			}
		}

		// Only the owning client removes overlapping volumes, deals damage and schedules expiry.
		if (_view.isMine)
		{
			Collider[] overlaps = Physics.OverlapSphere(transform.position, _radius);
			foreach (Collider overlapped in overlaps)
			{
				if (overlapped.gameObject != gameObject && overlapped.GetComponent<EffectVolume>())
				{
					DestroyEffectVolume(overlapped.gameObject);
				}
			}
			
			StartCoroutine(ApplyPain());
			StartCoroutine(Destroy());
		}
	}
	
	IEnumerator Destroy()
	{
		yield return new WaitForSeconds(_lifetimeSeconds);
		Manager.Destroy(gameObject);
	}
	
	void DestroyEffectVolume(GameObject effectVolumeObject)
	{
		_activeEffectVolumes.Remove(effectVolumeObject);
		Manager.Destroy(effectVolumeObject);
	}
	
	public RangeWeapon Parent
	{
		set
		{
			Body b = value.MyBody;
			if (b != null)
			{
				_ignoreFixture = b.FixtureList[0];
			}
		}
	}
	
	public Vector3 ImpactDir
	{
		set
		{
			_dir = FSHelper.Vector3ToFVector2(value);	// impact dir
		}
	}
	
	void OnTriggerEnter(Collider other)
	{		
		Player p = other.GetComponent<Player>();
		if (p != null)
		{
			BeginEffect(p);
			_occupants.Add(p);
		}
	}
	
	void OnTriggerStay(Collider other)
	{
		Player p = other.GetComponent<Player>();
		if (p != null)
		{
			// Enter adds without checking, while Stay picks up any player not yet listed, such as
			// one already inside when the trigger was added.
			if (!_occupants.Contains(p))
			{
				BeginEffect(p);
				_occupants.Add(p);
			}
		}
	}
	
	void OnTriggerExit(Collider other)
	{
		Player p = other.GetComponent<Player>();
		if (p != null)
		{
			EndEffect(p);
			_occupants.Remove(p);
		}
	}
	
	void OnEnable()
	{
		_activeEffectVolumes.Add(gameObject);
	}
	
	void OnDisable()
	{
		foreach (Player p in _occupants)
		{
			if (p != null)
			{
				EndEffect(p);
			}
		}
		_occupants.Clear();
	}
	
	void OnDestroy()
	{
		if (_body != null && FSWorldComponent.IsValid)
		{
        	_body.Dispose();
		}
	}

	void BeginEffect(Player p)
	{
		p.Modifier_Speed = _modifier_speed;
		p.Modifier_Gravity = _modifier_gravity;
		p.AddVisualEffect(_eVisualEffect);
	}
	
	void EndEffect(Player p)
	{
		// Resets to 1, not to any value the player had before.
		p.Modifier_Speed = 1.0f;
		p.Modifier_Gravity = 1.0f;
		p.RemoveVisualEffect(_eVisualEffect);
	}
	
    IEnumerator ApplyPain() 
	{
		Misc.HitInfo hitInfo = new Misc.HitInfo();
		hitInfo._attackerID = _view.instantiatorId;
		while (true) 
		{
			float damageApplied = UnityEngine.Random.Range(_damageMin, _damageMax);
			hitInfo._damage = damageApplied;
			// Overwrites the instantiator ID set above, so Owner must be assigned before the first
			// tick; one damage roll is shared by all occupants that tick.
			hitInfo._attackerID = Owner.PlayerId;
			hitInfo._points = (short)_points;
			hitInfo._weaponHash = _originatingWeaponHash;
			hitInfo._weaponLevel = _originatingWeaponLevel;
			
			if (hitInfo._points > 0)
			{
				float multiplier = ItemLevelManager.Instance.GetPointsMultiplier(_originatingWeaponHash, _originatingWeaponLevel);
				hitInfo._bonusPoints = (short)Mathf.RoundToInt(hitInfo._points * multiplier);
			}
			
			foreach (Player p in _occupants)
			{
				if (p != null)
				{
					ReplicationView view = p.GetComponent<ReplicationView>();
					if (view != null)
					{
						view.RPC("ApplyHit", RPCMode.AllBuffered, new object[]{ hitInfo });
					}
				}
			}
            
            yield return new WaitForSeconds(_damageInterval);
        }
    }	
	
	void OnDrawGizmos()
	{
		foreach (Player p in _occupants)
		{
			Gizmos.DrawLine(collider.bounds.center, p.transform.position);
		}
		
		
		if (collider is BoxCollider)
		{
			Gizmos.DrawWireCube(transform.position, collider.bounds.size);
			
		}
		else if (collider is SphereCollider)
		{
			Gizmos.DrawWireSphere(transform.position, collider.bounds.extents.x);
		}
	}	
	
	[RPC]
	private void ApplyHit(object hitInfo)
	{
		// Any hit received removes this volume; the hit's contents are ignored.
		DestroyEffectVolume(gameObject);
	}	
}
