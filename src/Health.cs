/*
 * Tracks a character's hit points. Players keep them in a private field seeded from
 * AttributesManager, and every other character uses the public hitPoints field. Initialize builds
 * the maximum from the recipe's parts or an attribute override, fills health to it and applies any
 * percentage queued by SetByPostInit. ApplyHit scales damage by recipe armor, self-damage and
 * client armor, subtracts it and broadcasts "OnDamage", which this component's own OnDamage
 * handles for death. Update clamps health to the maximum each frame, and Serialize streams
 * whichever field backs _hitPoints.
 */
using UnityEngine;
using System.Collections;

public class Health : MonoBehaviour 
{
	/// <summary>
	/// Routes to _playerHitPoints or hitPoints by IsPlayer, which Awake sets; any access before
	/// Awake goes to hitPoints.
	/// </summary>
	public float _hitPoints
	{
		get
		{
			if (IsPlayer)
			{
				return _playerHitPoints;
			}
			else
			{
				return hitPoints;
			}
		}
		set
		{
			if (IsPlayer)
			{
				_playerHitPoints = value;
			}
			else
			{
				hitPoints = value;
			}
		}
	}
	
	public float FractionalHealth
	{
		get
		{
			// Ratio of current to maximum health, e.g. 30 of 120 gives 0.25.
			return _hitPoints/MaxHP;
		}
	}
	
	public float MaxHP
	{
		get{
			return _max_hp;
		}
	}

	void Awake()
	{
		IsPlayer = GetComponent<Player>() != null;
		if (IsPlayer)
		{
			_playerHitPoints = AttributesManager.instance._currentHealth;
		}
	}

	public void Initialize(CharacterDB.Recipe recipe, System.Collections.Hashtable attribs)
	{
		_constantRecipe = recipe;
		
		// The maximum starts from the current hit points and adds each part's health attribute at
		// its upgrade progress, so parts and UpgradeProgress are read as parallel arrays; e.g. 50
		// plus parts worth 20 and 30 gives 100.
		_max_hp = _hitPoints;
		for(int i=0; i<recipe.parts.Length; ++i)
		{
			int partId = recipe.parts[i];
			float upgradeProgress = recipe.UpgradeProgress[i];
			_max_hp += PartManager.Instance.GetPartAttributeValue(partId, RobotAttribute.RobotAttributeType.Health, upgradeProgress);
		}
		
		// special override?
		int attribHealth = EB.Dot.Integer("health", attribs, 0);
		// A positive "health" attribute replaces the computed maximum; a missing value or 0 keeps
		// it.
		if(attribHealth > 0)
		{
			_max_hp = attribHealth;	
		}
		
		_hitPoints = _max_hp;
		_baseHitPoints = _hitPoints;
		
		// The default of -1 means SetByPostInit was never called, so no percentage is applied.
		if(_deferredToPostInitHealthPercent >= 0.0f)
			SetBy(_deferredToPostInitHealthPercent);			
	}

	public void RegisterHealthbar(GameObject go)
	{
		_healthBar = go;
	}

	// Use this for initialization
	void Start () 
	{
		// Whatever _hitPoints holds when Start runs becomes both the maximum and the respawn
		// value.
		_max_hp = _baseHitPoints = _hitPoints;
		_view = GetComponent<ReplicationView>();
	}
	
	public void ApplyHit(Misc.HitInfo hitInfo)
	{
		if (_amDead)
			return;
	
		// Armor is a percentage: 25 turns 40 damage into 30. Without a recipe no armor applies.
		float effectiveArmorPercentage = _constantRecipe == null ? 0 : PartManager.Instance.GetTotalAttributeValue(_constantRecipe, RobotAttribute.RobotAttributeType.Armor);
		hitInfo._damage *= (1 - effectiveArmorPercentage * 0.01f);

		if(_view == null)
		{
			_view = GetComponent<ReplicationView>();
		}
		// A hit counts as self-damage when the attacker id equals the id of whoever instantiated
		// this view.
		bool isSelfDamage = _view != null && _view.instantiatorId == hitInfo._attackerID;
		
		Misc.DamageInfo di;
		di.attackerID = hitInfo._attackerID;

		if (isSelfDamage)
		{
			// Damage is multiplied by the percentage over 100, so the default 50 keeps half of it.
			float percentageReduction = _selfDamageReductionPercentage / 100;
			hitInfo._damage *= percentageReduction;
		}

		// client side armor
		// this is a bit hack already, this should be server side instead.
		if (IsPlayer && !GetComponent<Player>().IsAI)
		{
			// Here armor is a fraction: 0.2 removes 20% of what is left.
			hitInfo._damage -= hitInfo._damage * AttributesManager.instance._currentArmor;
		}

		_hitPoints -= hitInfo._damage;
		
		// Zero counts as dead.
		di.dead = _hitPoints <= 0;
		di.damage = hitInfo._damage;
		di.bullet = hitInfo._bullet;
		di.weaponHash = hitInfo._weaponHash;
		di.weaponLevel = hitInfo._weaponLevel;

		if (!_amDead)
		{
			gameObject.SendMessage("OnDamage", di, SendMessageOptions.RequireReceiver);
		}
		
		// Health bar, loot, scoring, the death flag and the damage sequence event are handled here
		// only for players taking positive damage; other characters get _amDead from OnDamage.
		if(IsPlayer && hitInfo._damage > 0.0f)
		{
			if(_healthBar != null && _healthBar.active)
			{
				_healthBar.SendMessage("OnDamage", di);
			}
		
			// uint.MaxValue marks a hit without an attacker, which spawns no loot.
			if(hitInfo._attackerID != uint.MaxValue && !isSelfDamage)
			{
				LootManager.Instance.SpawnLoot(FSHelper.Vector3ToFVector2( transform.position), ref hitInfo);
			}

			// record scoring variables using attacker playerId 
			if(_view.isMine && di.dead  )
			{
				Scoring.Instance.PlayerDied(_view.instantiatorId, di.attackerID);
			}

			_amDead = di.dead;
			
			EB.Sequence.Component.Activate(gameObject, _view.instantiatorId, typeof(SequenceEvent_DamageTaken));
		}
	}

	void Update()
	{
		_hitPoints = Mathf.Min(_hitPoints, MaxHP);
	}

	public void ApplyHeal(float health)
	{
		// Healing is capped at MaxHP, but the health bar receives the requested amount.
		_hitPoints = Mathf.Min(_hitPoints + health, MaxHP);
		if (_healthBar != null)
		{
			_healthBar.SendMessage("OnHeal", health);
		}
	}
	
	public bool IsDead{get{return _amDead;}}
	
	/// <summary>
	/// Receives this object's own "OnDamage" message. Particles spawn 10 units along negative z
	/// from the object.
	/// </summary>
	void OnDamage(Misc.DamageInfo dmgInfo)
	{
		if (dmgInfo.dead)
		{
			if (_autoDestroy)
			{
				GameObject.Destroy(_healthBar);
				GameObject.Destroy(this.gameObject);
			}
			if (_deathParticles != null)
			{
				Instantiate(_deathParticles, transform.position + Vector3.back * 10, Quaternion.identity);
			}
			_amDead = true;
		}
	}
	
	public void OnDrown()
	{
		OnInstantDeath(false);
	}
	
	public void OnInstantDeath(bool playDeathParticles)
	{
		if (_autoDestroy)
		{
			GameObject.Destroy(this.gameObject);
		}
		_hitPoints = 0;
		_amDead = true;
		
		if (playDeathParticles && _deathParticles != null) { Instantiate(_deathParticles, transform.position + Vector3.back * 10, Quaternion.identity); }
	}
	
	public void OnRespawn()
	{
		// Respawn restores the base hit points, not the current maximum.
		_hitPoints = _baseHitPoints;
		_amDead = false;
	}

	public void Serialize(EB.BitStream stream)
	{
		if (IsPlayer)
		{
			stream.Serialize(ref _playerHitPoints);
		}
		else
		{
			stream.Serialize(ref hitPoints);
		}
	}
	
	/// <summary>
	/// Stored and applied at the end of the next Initialize, after the base hit points exist.
	/// </summary>
	public void SetByPostInit(float percent)
	{
		_deferredToPostInitHealthPercent = percent;
	}
	
	// care ONLY for boss
	public void SetBy(float percent)
	{
		// Percent of base: 40 with a base of 500 gives 200.
		_hitPoints = _baseHitPoints * percent * 0.01f;
	}
	
	/// <summary>
	/// Send EndGame message to health bar
	/// </summary>
	private void EndGame()
	{
		if (_healthBar != null)
		{
			_healthBar.SendMessage("EndGame");
		}
	}

	public GameObject _deathParticles;
	public bool _autoDestroy = true;
	public float _selfDamageReductionPercentage = 50.0f;
	public float hitPoints;

	private float _deferredToPostInitHealthPercent = -1.0f;
	private float _playerHitPoints;
	private float _baseHitPoints;
	private GameObject _healthBar = null;
	private ReplicationView _view = null;
	private float _max_hp;
	private bool _amDead;
	private bool IsPlayer { get; set; }
	private CharacterDB.Recipe _constantRecipe = null;
}
