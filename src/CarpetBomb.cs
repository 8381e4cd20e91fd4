/*
 * Fires a carpet strike: Launch either spawns one beam above this object or a row of projectiles
 * across a span, then a coroutine launches each projectile in turn with random delays. Once all
 * are launched, the strike destroys itself and tells the owner firing has finished. Awake
 * registers the projectile prefab for replication and adds the strike to WeaponMonitor.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB;
using EB.Replication;

public class CarpetBomb : MonoBehaviour 
{	
	public enum Dir
	{
		kleft,
		kRight,
		kRandom
	}

	public GameObject _projectile;
	public int _numberOfDropPoints = 5;
	public float _deliverySpeedMin;
	public float _deliverySpeedMax = 1;
	public float _intervalMin = 0.1f;
	public float _intervalMax = 1.0f;
	public Dir _dir;
	public float _spread = 10.0f;
	public bool _aimedEntryPoint;
	
	struct BombEntry
	{
		public GameObject _bomb;
		public float _launchPower;
	}
	List<BombEntry> _bombs = new List<BombEntry>();
	
	void Awake()
	{		
		Manager.RegisterPrefab(_projectile);
		WeaponMonitor.Instance.Add(this);
	}
	
	int _inventoryHash = -1;
	public void SetInventoryHash(int hash)
	{
		_inventoryHash = hash;
	}
	
	int _weaponLevel = -1;
	public void SetWeaponLevel(int level)
	{
		_weaponLevel = level;
	}
			
	public void Launch(Player playerOwner)
	{
		// A beam prefab leaves the bomb list empty, so DoLaunch destroys this object and reports
		// firing finished at once.
		if (_projectile.GetComponent<BeamWeapon>() != null)
		{
			CreateBeam(playerOwner);
		}
		else
		{
			CreateBombs();
		}
		
		StartCoroutine(DoLaunch(playerOwner));
	}
	
	void CreateBeam(Player playerOwner)
	{
		Vector3 pos = transform.position;
		pos.y += 75;
		pos.z = -30.0f;
		// With no parent passed, Fire ignores Vector3.down and fires along the instance's own
		// rotated +X axis.
		GameObject o = Instantiate(_projectile, pos, Misc.DirectionToQuat(Vector3.down)) as GameObject;
		BeamWeapon beam = o.GetComponent<BeamWeapon>();
		if (beam != null)
		{
			beam.SetInventoryHash(_inventoryHash);
			beam.SetWeaponLevel(_weaponLevel);
			beam.Fire(Vector3.down, playerOwner, null, null, null, false);
		}
	}
	
	void CreateBombs()
	{
		CameraController cameraController = Camera.main.GetComponent<CameraController>();		
		float canyEdgeHeight = cameraController.ViewLimitMax.y;

		float leftX = LevelData.Instance.GameplayMin.x;
		float rightX = LevelData.Instance.GameplayMax.x;
		float startX, endX;
		if (_aimedEntryPoint)
		{
			startX = transform.position.x - _spread;
			endX = transform.position.x + _spread;
		}
		else
		{
			if (_dir == Dir.kleft)
			{
				startX = rightX;
				endX = leftX;
			}
			else
			{
				startX = leftX;
				endX = rightX;
			}
		}

		// Drop points are evenly spaced: a spread of 10 with 5 points gives steps of 5, at offsets
		// -10, -5, 0, 5 and 10. With one point only startX is used.
		float deltaX = (endX - startX) / (_numberOfDropPoints - 1);

		float curX = startX;
        Vector3 dir = Vector3.zero;
		for (int i = 0 ; i < _numberOfDropPoints; ++i)
		{
			switch (_dir)
			{
				case Dir.kleft:		dir.x = -1;							break;
				case Dir.kRight:	dir.x = 1;							break;
				// Random.Range(0, 100) yields 0 to 99, so this gives -1, 0 or 1, with -1 slightly
				// more likely (34 in 100).
				case Dir.kRandom:	dir.x = Random.Range(0, 100) % 3 - 1;	break;
			}
			
			float speed = Random.Range(_deliverySpeedMin, _deliverySpeedMax);
			dir.x *= speed;
			
			// Speed is applied twice, so the spawn sits speed² × 100 units back against travel:
			// speed 0.5 heading right spawns 25 units left of the drop point.
			float dx = curX - (speed * 100.0f * dir.x);
			
			Quaternion quat = (dir == Vector3.zero) ? Quaternion.identity : Quaternion.LookRotation(dir);
			GameObject bomb = Instantiate(_projectile, new Vector3(dx, canyEdgeHeight, -10.0f), quat) as GameObject;
			if (bomb != null)
			{
				BombEntry bombEntry = new BombEntry();
				bombEntry._bomb = bomb;
				bombEntry._launchPower = speed;
				_bombs.Add(bombEntry);
			}
			else
			{
				EB.Debug.LogError("+++++ CARPET BOMB " + name + " COULD NOT INSTANTIATE " + _projectile);
			}
			curX += deltaX;
		}
	}
	
	IEnumerator DoLaunch(Player playerOwner)
	{	
		foreach (BombEntry bombEntry in _bombs)
		{
			if (bombEntry._bomb != null)
			{
				RangeWeapon rangeWeapon = bombEntry._bomb.GetComponent<RangeWeapon>();
				if (rangeWeapon != null)
				{
					rangeWeapon.SetInventoryHash(_inventoryHash);
					rangeWeapon.SetWeaponLevel(_weaponLevel);
					rangeWeapon.CreateBody();
					rangeWeapon.Launch(bombEntry._launchPower, playerOwner);
				}
				
				// A wait of 0 or less launches the next bomb in the same frame; destroyed bombs
				// are skipped without waiting.
				float wait = Random.Range(_intervalMin, _intervalMax);
				if (wait > 0)
				{
					yield return new WaitForSeconds(wait);
				}
			}
		}
		
		Destroy(gameObject);
		playerOwner.FinishedFiring();
	}
}
