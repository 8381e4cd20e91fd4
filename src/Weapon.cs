using System;
using UnityEngine;

// A weapon of the arsenal: what its prefab's inspector carries, and how it fires its weaponPrefab
// (a RangeWeapon, BeamWeapon, MeleeWeapon or CarpetBomb) for a player.
public class Weapon : InventoryItem
{
	// Projectiles are thrown with power (charged), placed ones are dropped; the rest only aim.
	public enum Type
	{
		kMelee,
		kProjectile,
		kBeam,
		kCarpetBomb,
	}

	const string ProxyName = "projectile_proxy";

	public Type _eType = Type.kProjectile;
	public GameObject weaponPrefab;
	public GameObject _proxyPrefab;				// what the player holds until firing (grenade in hand, ...)
	public string _fireAnim = "bot_shoot";
	public string spriteName;
	public SmoothMoves.TextureAtlas spriteAtlas;
	public Vector2 deviceOffset;				// aim device offset from the weapon bone
	public bool _isPlaced;						// dropped at the player's feet instead of fired
	public bool _endsTurn = true;
	public bool _postActivationAim;				// can still be aimed while firing
	public float _fireImpulse;					// upward push given to the player by a melee swing
	public int _percentChanceOfAIChoosing = -1;	// < 0: the AI picks one at random

	[NonSerialized] public GameObject _currentProxy;
	[NonSerialized] MeleeWeapon _melee;

	RangeWeapon Projectile
	{
		get { return weaponPrefab != null ? weaponPrefab.GetComponent<RangeWeapon>() : null; }
	}

	public float GravityScale
	{
		get { return Projectile != null ? Projectile._gravityScale : 1f; }
	}

	// The type follows what the prefab fires.
	public void Init()
	{
		category = InventoryItem.Category.Weapon;
		if (weaponPrefab == null)
		{
			return;
		}
		if (weaponPrefab.GetComponent<MeleeWeapon>() != null)
		{
			_eType = Type.kMelee;
		}
		else if (weaponPrefab.GetComponent<BeamWeapon>() != null)
		{
			_eType = Type.kBeam;
		}
		else if (weaponPrefab.GetComponent<CarpetBomb>() != null)
		{
			_eType = Type.kCarpetBomb;
		}
		else if (weaponPrefab.GetComponent<RangeWeapon>() != null)
		{
			_eType = Type.kProjectile;
		}
	}

	public float ProjectileSpeed(float power)
	{
		return Projectile != null ? Projectile.PowerToSpeed(power) : 0f;
	}

	// Fires for owner from parent (the weapon bone); false when there is nothing to fire.
	public bool Fire(Vector3 direction, float power, Player owner, Transform parent, int weaponLevel)
	{
		if (weaponPrefab == null)
		{
			owner.FinishedFiring();
			return false;
		}
		int hash = EB.Hash.StringHash(name);
		switch (_eType)
		{
		case Type.kMelee:
			_melee = Spawn(owner, parent.position, Quaternion.identity).GetComponent<MeleeWeapon>();
			_melee.SetInventoryHash(hash);
			_melee.SetWeaponLevel(weaponLevel);
			_melee.Attack(owner, _fireAnim, parent);
			break;
		case Type.kBeam:
			BeamWeapon beam = Spawn(owner, parent.position, Misc.DirectionToQuat(direction)).GetComponent<BeamWeapon>();
			beam.SetInventoryHash(hash);
			beam.SetWeaponLevel(weaponLevel);
			beam.Fire(direction, owner, _fireAnim, parent, owner.gameObject, true);
			beam.CreateMuzzleFlash(parent, false, true);
			break;
		case Type.kCarpetBomb:
			bool aimed = weaponPrefab.GetComponent<CarpetBomb>()._aimedEntryPoint;
			Vector3 at = aimed ? Misc.TopOfScreenIntersectionWorld(owner.transform.position, direction) : owner.transform.position;
			CarpetBomb bomb = Spawn(owner, at, Quaternion.identity).GetComponent<CarpetBomb>();
			bomb.SetInventoryHash(hash);
			bomb.SetWeaponLevel(weaponLevel);
			owner.PlayAnim(_fireAnim);
			bomb.Launch(owner);
			break;
		default:
			int shots = _isPlaced ? 1 : Mathf.Clamp(Projectile._shotCount, 1, RangeWeapon._maxShots);
			RangeWeapon[] projectiles = new RangeWeapon[shots];
			for (int i = 0; i < shots; ++i)
			{
				GameObject go = Spawn(owner, parent.position, parent.rotation);
				projectiles[i] = go.GetComponent<RangeWeapon>();
				projectiles[i].SetInventoryHash(hash);
				projectiles[i].SetWeaponLevel(weaponLevel);
				if (i > 0 && Projectile._shotInterval > 0.1f)
				{
					go.SetActive(false);
				}
			}
			if (_isPlaced)
			{
				Firing.Instance.FireSingle(projectiles[0], direction, owner, power, parent, Misc.CollisionCategory_Projectile, true, _fireAnim);
				owner.FinishedFiring();
			}
			else
			{
				Firing.Instance.FireMulti(projectiles, direction, owner, power, parent, Misc.CollisionCategory_Projectile);
			}
			break;
		}
		return true;
	}

	GameObject Spawn(Player owner, Vector3 position, Quaternion rotation)
	{
		return EB.Replication.Manager.InstantiateAs(owner.PlayerId, weaponPrefab, position, rotation) as GameObject;
	}

	public void CreateProjectileProxy(Transform parent)
	{
		DestroyProjectileProxy(parent);
		if (_proxyPrefab == null)
		{
			return;
		}
		_currentProxy = Instantiate(_proxyPrefab) as GameObject;
		_currentProxy.name = ProxyName;
		EB.Util.Parent(parent.gameObject, _currentProxy);
	}

	public void DestroyProjectileProxy(Transform parent)
	{
		Transform proxy = parent.FindChild(ProxyName);
		if (proxy == null)
		{
			return;
		}
		if (proxy.gameObject == _currentProxy)
		{
			_currentProxy = null;
		}
		proxy.parent = null;
		Destroy(proxy.gameObject);
	}

	public void ShowProjectile(Transform parent, bool show)
	{
		Transform proxy = parent.FindChild(ProxyName);
		if (proxy != null)
		{
			proxy.gameObject.SetActive(show);
		}
	}

	// The proxy may not have been spawned yet when the weapon was selected: it is in hand from the start of aiming.
	public void OnBeginAim(Transform parent)
	{
		if (parent.FindChild(ProxyName) == null)
		{
			CreateProjectileProxy(parent);
		}
		ShowProjectile(parent, true);
	}

	// Nothing to undo: what is in hand stays there until fired.
	public void OnEndAim()
	{
	}

	// Melee swings, driven by the animation events of the player. The wind-up of bot_hack asks nothing of the weapon.
	public void OnStartSwing()
	{
	}

	public void OnHitEvent(Transform parent, float aimAngle)
	{
		if (_melee != null)
		{
			_melee.SpawnHitEffect();
			if (!_melee._constantShake)
			{
				Camera.main.SendMessage("Shake", new CameraShake.ShakeInfo(_melee._shakeMagnitude, _melee._shakeCycles));
			}
		}
	}

	public void OnHitWindowOpen()
	{
		if (_melee != null)
		{
			_melee.HitsEnabled = true;
		}
	}

	public void OnHitWindowClose()
	{
		if (_melee != null)
		{
			_melee.HitsEnabled = false;
		}
	}
}
