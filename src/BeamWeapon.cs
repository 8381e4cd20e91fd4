/*
 * Runs a damaging beam or hitscan bullet: after Fire, a coroutine plays the owner's firing
 * animation, shakes the camera and applies one round of damage each damage interval until the
 * object is destroyed. In beam mode, objects along a wide ray from the emission point are
 * collected and, on the owning client, sent an ApplyHit RPC. In bullet mode only the closest
 * fixture along a thin ray can be hit, and an impact effect is spawned there. An optional muzzle
 * flash follows a transform each LateUpdate unless detached. On destruction the flash is removed
 * and the owner is told to stop the animation and that firing has finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using EB.Replication;

public class BeamWeapon : MonoBehaviour 
{
	/// <summary>
	/// Selects the hit mode: true uses one closest-hit ray and skips texture tiling in Start; false
	/// uses the wide multi-hit query.
	/// </summary>
	public bool _bullet;

	public GameObject _muzzleFlashObject;
	public Vector2 _muzzleFlashOffset;
	GameObject _muzzleFlashInstance;
	public GameObject _impactEffect;

	public float _width = 5.0f;
	public float _lifetime = 5.0f;
	public float _damagePerInterval = 10.0f;
	/// <summary>
	/// Beam reach in world units; it sets both the visual X scale in Start and the bullet ray
	/// length.
	/// </summary>
	float _length = 200.0f;
	public int _pointsPerInterval = 100;
	public float _damageInterval = 0.2f;
	public float _shakeMagnitude = 0.2f;
	public int _shakeCycles = 3;
	
	/// <summary>
	/// Start clamps _width into this range, so a width of 0 becomes 1 and 50 becomes 30.
	/// </summary>
	const float _cMinWidth = 1.0f;
	const float _cMaxWidth = 30.0f;
	
	Transform _muzzleFlashParent;
	ReplicationView _view;
	
	string _animationName;
	Transform _parent;
	bool _detachEffect;
	Player _owner;

	GameObject _emitter;
	bool _stationary = true;

	Vector3 _firePos;
	Vector3 _fireDir;

	int _weaponHash = -1;
	public void SetInventoryHash(int hash)
	{
		_weaponHash = hash;
	}

	int _weaponLevel = -1;
	public void SetWeaponLevel(int level)
	{
		_weaponLevel = level;
	}

	void Awake()
	{
		// Reuses an existing ReplicationView or adds one; state sync is off, and hits are sent by
		// RPC instead.
		_view = GetComponent<ReplicationView>();
		if (_view == null)
		{
			_view = gameObject.AddComponent<ReplicationView>();
		}
		_view.observed = this;
		_view.stateSynchronization = NetworkStateSynchronization.Off;

		if (_impactEffect != null)
		{
			EB.Replication.Manager.RegisterPrefab(_impactEffect);
		}
	}
	
	void Start()
	{
		_width = Mathf.Clamp(_width, _cMinWidth, _cMaxWidth);
		
		Transform beamTransform = transform.FindChild("beam");
		if (_lifetime > 0.0f)
		{
			// Destruction after the lifetime is what ends the endless damage coroutine and runs
			// OnDestroy's cleanup; a lifetime of 0 or less leaves the weapon alive until something
			// else destroys it.
			Destroy(gameObject, _lifetime);
		}	
		if (beamTransform != null)
		{
			beamTransform.localScale = new Vector3(_length, _width, 1.0f);
			
			if (!_bullet)
			{
				Vector2 scale = Vector2.one;
				// Tiles the texture once per tenth of its pixel width: length 200 with a 256-pixel
				// texture gives 200 / 25.6 = 7.8125 repeats along X.
				scale.x = _length / (beamTransform.renderer.material.mainTexture.width * 0.1f);
				beamTransform.renderer.material.mainTextureScale = scale;
			}
		}
	}
	
	public void Fire(Vector3 dir, Player owner, string animationName, Transform parent, GameObject emitter, bool createReplicatedSourceFlash) 
	{
		_animationName = animationName;
		_owner = owner;
		_parent = parent;
		_emitter = emitter;

		// With a parent, the parent's position is paired with the caller's dir; without one, dir
		// is not used and this object's position and local +X axis are taken.
		if (_stationary)
		{
			if (_parent != null)
			{
				_firePos = _parent.transform.position;
				_fireDir = dir;
			}
			else
			{
				_firePos = transform.position;
				_fireDir = transform.rotation * Vector3.right;
			}
		}

		StartCoroutine(ApplyDamage());
	}
	
	/// <summary>
	/// Gives the origin and direction for beam damage: the snapshot from Fire when stationary, the
	/// parent's live pose otherwise, or the world origin pointing +X when there is no parent.
	/// </summary>
	void EmissionPosRot(out Vector3 pos, out Vector3 dir)
	{
		if (_stationary)
		{
			pos = _firePos;
			dir = _fireDir;
		}
		else if (_parent != null)
		{
			Quaternion rot;
			TransformToPosRot(_parent, out pos, out rot, Vector2.zero);
			dir = rot * Vector3.right;
		}
		else
		{
			pos = Vector3.zero;
			dir = Vector3.right;
		}
	}

	void OnDestroy()
	{
		if (_muzzleFlashInstance != null)
		{
			Destroy(_muzzleFlashInstance);
		}
		
		if (_owner != null)
		{
			if (!string.IsNullOrEmpty(_animationName))
			{
				_owner.SendMessageUpwards("StopAnim", _animationName, SendMessageOptions.DontRequireReceiver);
			}
			_owner.FinishedFiring();
		}
	}
	
	IEnumerator ApplyDamage()
	{
		// Runs until the component is destroyed; the first tick happens right away, so the
		// defaults (0.2 s interval, 5 s lifetime) give about 25 ticks.
		while (true)
		{

			if (_animationName != null && _owner != null)
			{
				_owner.PlayAnim(_animationName);
			}
			
			Camera.main.SendMessage("Shake", new CameraShake.ShakeInfo(_shakeMagnitude, _shakeCycles));
			if (_bullet)
			{
				DoApplyBulletDamage();
			}
			else
			{
				DoApplyDamage();
			}
			yield return new WaitForSeconds(_damageInterval);
		}
	}
	
	void DoApplyDamage()
	{
		// list of unique game objects that have been struck

		List<GameObject> hitItems = new List<GameObject>();
		
		Vector3 pos, dir;
		EmissionPosRot(out pos, out dir);
		
		FVector2 fpos = FSHelper.Vector3ToFVector2(pos);
		FVector2 fdir = FSHelper.Vector3ToFVector2(dir);
		fpos -= fdir * 2;
		Misc.HitInfo hitInfo = new Misc.HitInfo();
		hitInfo._damage = _damagePerInterval;
		hitInfo._attackerID = _view.instantiatorId;
		hitInfo._pos = fpos;
		hitInfo._points = (short)_pointsPerInterval;
		hitInfo._dir = fdir;
		hitInfo._bullet = true;
		hitInfo._weaponHash = _weaponHash;
		hitInfo._weaponLevel = _weaponLevel;
		
		if (hitInfo._points > 0)
		{
			float multiplier = ItemLevelManager.Instance.GetPointsMultiplier(_weaponHash, _weaponLevel);
			// Bonus is the base points scaled by the weapon level's multiplier and rounded: 100
			// points at a 1.5 multiplier gives 150.
			hitInfo._bonusPoints = (short)Mathf.RoundToInt(hitInfo._points * multiplier);
		}
		
		// find all hit items
		LevelData.Instance.FatRayGameObjectQuery(delegate(GameObject hitObject) 
		{  
			// The emitter is left out so the beam does not strike the object that fired it; the
			// query radius is half the beam width.
			if (hitObject != _emitter)
			{
				hitItems.Add(hitObject); 
			}
		}, 
		_width * 0.5f, ref fpos, ref fdir, 3);
		
		// Every client runs the query, but only the client owning this view reports hits; the
		// owner adjusts hitInfo once and the same value goes to each struck object that has a
		// ReplicationView.
		if (_view.isMine)
		{
			if (_owner != null)
			{
				_owner.ProcessOutgoingHit(ref hitInfo);
			}
			// here we have a list of unique items that have been hit
			foreach (GameObject hitObject in hitItems)
			{
				ReplicationView view = hitObject.GetComponent<ReplicationView>();
				if (view != null)
				{
					// send RPC to other clients
					view.RPC("ApplyHit", RPCMode.AllBuffered, new object[]{ hitInfo });
				}
			}
		}
	}
	
	void DoApplyBulletDamage()
	{
		// object has been destroyed?
		if (_owner == null)
		{
			return ;
		}
		
		Vector3 pos;
		Quaternion rot;
		// Unlike stationary beam mode, the origin is recomputed each tick from the parent, or from
		// this transform, so a bullet weapon tracks its holder.
		TransformToPosRot(_parent != null ? _parent : transform, out pos, out rot, Vector2.zero);

		FVector2 fpos = FSHelper.Vector3ToFVector2(pos);
		FVector2 fdir = FSHelper.Vector3ToFVector2((rot * Vector3.right));
		fpos -= fdir * 2;
		Misc.HitInfo hitInfo = new Misc.HitInfo();
		hitInfo._damage = _damagePerInterval;
		hitInfo._attackerID = _view.instantiatorId;
		hitInfo._pos = fpos;
		hitInfo._points = (short)_pointsPerInterval;
		hitInfo._dir = fdir;
		hitInfo._bullet = true;
		hitInfo._weaponHash = _weaponHash;
		hitInfo._weaponLevel = _weaponLevel;
		
		if (hitInfo._points > 0)
		{
			float multiplier = ItemLevelManager.Instance.GetPointsMultiplier(_weaponHash, _weaponLevel);
			hitInfo._bonusPoints = (short)Mathf.RoundToInt(hitInfo._points * multiplier);
		}
		
		// find the closest hit item
		FVector2 hit, normal;
		Fixture fixture;
		if (Misc.RayCastForClosest(fpos, fdir * _length, out hit, out normal, out fixture, _owner.MyBody))
		{		
			// Only player bodies take damage, and only from the owning client; any nearest hit,
			// player or not, still gets the impact effect below.
			if (fixture.Body.UserTag == "Player" && _view.isMine)
			{
				GameObject go = fixture.Body.UserData as GameObject;
				ReplicationView view = go.GetComponent<ReplicationView>();
				if (view != null)
				{
					if (_owner != null)
					{
						_owner.ProcessOutgoingHit(ref hitInfo);
					}
					// send RPC to other clients
					view.RPC("ApplyHit", RPCMode.AllBuffered, new object[]{ hitInfo });
				}
			}
			
			if (_impactEffect)
			{
				Manager.Instantiate(_impactEffect, hit.ToVector3(), Quaternion.identity);
			}
		}
	}
	
	float AccumulateHits(FVector2 pos, FVector2 dir, float length, List<GameObject> hits)
	{
		GameObject hit = null;	
		// Returning -1 makes the Farseer ray cast ignore the fixture and continue, so every
		// fixture on the segment is visited and each GameObject is added once; the given length is
		// returned unchanged.
		FSWorldComponent.PhysicsWorld.RayCast(delegate(Fixture fixture, FVector2 point, FVector2 normal, float fraction) 
		{
			object ud = fixture.Body.UserData;
			if (null != ud && ud is GameObject)
			{
				hit = ud as GameObject;
				if (!hits.Contains(hit))
				{
					hits.Add(hit);
				}
			}
			
			return -1;
		}, pos, pos + dir * length);
		
		
		return length;
	}
	
	public void CreateMuzzleFlash(Transform trans, bool detach, bool createReplicated)
	{
		// The detach flag is stored even when no flash is spawned; it decides whether LateUpdate
		// keeps moving the flash.
		_detachEffect = detach;
        if (_muzzleFlashObject != null && DebugSettings.MuzzleFlashOn)
        {
            _muzzleFlashParent = trans;
            Vector3 pos;
            Quaternion rot;

            TransformToPosRot(_muzzleFlashParent, out pos, out rot, _muzzleFlashOffset); 

            if (createReplicated)
            {
                _muzzleFlashInstance = Manager.Instantiate(_muzzleFlashObject, pos, rot) as GameObject;
            }
            else
            {
                _muzzleFlashInstance = Instantiate(_muzzleFlashObject, pos, rot) as GameObject;
            }
        }
	}
	
	void LateUpdate()
	{
		if (_muzzleFlashInstance != null && !_detachEffect)
		{
			Vector3 pos;
			Quaternion rot;
			TransformToPosRot(_muzzleFlashParent, out pos, out rot, _muzzleFlashOffset); 
			
			_muzzleFlashInstance.transform.position = pos;
			_muzzleFlashInstance.transform.rotation = rot;
		}
	}
	
	void TransformToPosRot(Transform trans, out Vector3 pos, out Quaternion rot, Vector2 offset)
	{
		Matrix4x4 m = trans.localToWorldMatrix;
		Vector3 dir = m.MultiplyVector(Vector3.right);
		Vector3 up = m.MultiplyVector(Vector3.up);
		// Forcing the up vector's Y non-negative keeps the vertical offset pointing upward when
		// the transform is mirrored: a flipped parent with up (0,-1,0) and offset (1,2) still
		// places the point 2 units above.
		up.y = Mathf.Abs(up.y);
		dir.Normalize();
		up.Normalize();

        
		pos = trans.position + (dir * offset.x) + (up * offset.y);
		rot = Misc.DirectionToQuat(dir);
	}
}
