/*
 * Spawns replicated loot pickups when something takes damage. For XP and for rivets it keeps three
 * pools, one per coin value, each holding five preinstantiated Loot objects. Init registers the
 * RPCs and builds the pools, and must run before loot can spawn. SpawnLoot maps a hit's damage
 * through a table to XP and rivet totals and splits each total into pieces worth 10, 5 and 1. It
 * then activates free pieces, which fly to the attacker. A sound plays once the pre-suck delay
 * after a batch has passed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class LootManager : MonoBehaviour
{	
    private const int numDenominations = 3;
   	private const int numPerDenomination = 5;
	
	static LootManager _instance;
	public GameObject[] _lootXpPrefabs;
	public GameObject[] _lootRivetsPrefabs;
    private ReplicationView _view;

    static bool _initialized = false;
    public bool EnableLoot = false;

    AudioEmitter _audioEmitter;
		
	class LootPool
	{
		List<GameObject> _items = new List<GameObject>();
		
        public LootPool(GameObject prefab, int val, Transform parent)
		{
		    for(int i = 0; i < numPerDenomination; ++i)
			{
				GameObject item = Instantiate(prefab) as GameObject;
				item.GetComponent<Loot>().Value = val;
				item.transform.parent = parent;
				_items.Add(item);
			}
		}
				
		/// <summary>
		/// Spawns fewer than count when not enough items are inactive; busy items are skipped, not
		/// recycled.
		/// </summary>
		public void Spawn(int count, Vector3 pos, uint attackerID) 
		{
			foreach (GameObject item in NextFree(count))
			{
				item.transform.position = pos;
				item.SetActive(true);
				item.SendMessage("SuckTo", attackerID);					
			}
		}

		/// <summary>
		/// Lazy iterator that stops as soon as count inactive items have been yielded.
		/// </summary>
		IEnumerable NextFree(int count)
		{
			for (int i = 0; i < _items.Count && count > 0; ++i)
			{
				if (_items[i] != null && !_items[i].active)
				{
					--count;
					yield return _items[i];
				}
			}
		}
		
		public void Reset()
		{
			foreach (GameObject item in _items)
			{
				if (item != null)
				{
					Loot script = item.GetComponent<Loot>();
					script.Reset();
				}
			}
		}
		
		public void Clear()
		{
			foreach (GameObject item in _items)
			{
				Destroy(item);
			}
		}
	}
	
	LootPool[] _lootXpPools = new LootPool[numDenominations];
	LootPool[] _lootRivetsPools = new LootPool[numDenominations];
		
    /// <summary>
    /// Returns the instance set in Start, so it is null before that Start runs.
    /// </summary>
    public static LootManager Instance
    {
        get
        {
            if (!_initialized)
            {
                _initialized = true;
            }
            return _instance;
        }
    }
	
    void Start()
    {
        _instance = this;
		_audioEmitter = GetComponent<AudioEmitter>();
    }

    bool _initializedRPCs = false;

    public void Init()
    {
        if (!_initializedRPCs)
        {
            EB.Replication.Manager.RegisterRPCs(this);
            _initializedRPCs = true;
        }

        InitPools(_lootXpPools, _lootXpPrefabs);
        InitPools(_lootRivetsPools, _lootRivetsPrefabs);
        
        EnableLoot = true;
    }

    void InitPools(LootPool[] lootPools, GameObject[] prefabs)
    {
        // Both prefab arrays need at least three entries; a null prefab leaves its pool null, and
        // spawning then skips that value.
        for (int i = 0; i < numDenominations; ++i)
        {
            if (prefabs[i] != null)
            {
                lootPools[i] = new LootPool(prefabs[i], _lootValues[i], transform);
            }
            else 
            {
                EB.Debug.LogError("Loot denomination " + i + " is missing a prefab. Will not be able to spawn correct loot amount.");
            }
        }	

    }

    /// <summary>
    /// Each row holds a damage threshold, an XP total and a rivet total.
    /// </summary>
    int[,] _damageLootTable = new int[,] {
		{100,		1,	2},
		{250,		2,	4},
		{500,		4,	10},
		{1000,		8,	20},
		{2000,		13,	35},
		{3000,		20,	50}
	};		
			
	int[] _lootValues = new int[] {10, 5, 1};

	// Host side
    public void SpawnLoot(Microsoft.Xna.Framework.FVector2 pos, ref Misc.HitInfo hitInfo)
	{
        if(EnableLoot)
        {
            
            int row = 0;
            // Picks the first row whose threshold is not below the damage, stopping at the last
            // row: damage 300 passes 100 and 250 and stops at 500, giving 4 XP and 10 rivets; any
            // damage over 2000 uses the last row.
            for (; row < _damageLootTable.GetLength(0) - 1 && _damageLootTable[row, 0] < hitInfo._damage; ++row) ;      // last one is a bonus
            Vector3 lootPos = pos.ToVector3();
            lootPos.z = -20f;
            // Calls the RPC-marked overload directly, on this machine only.
            SpawnLoot(lootPos, hitInfo._dir.ToVector3(), _damageLootTable[row, 1], _damageLootTable[row, 2], hitInfo._attackerID);
        }
	}
	
    void Update()
    {
        // Plays once per batch, the pre-suck period after the batch's first spawn.
        if (SpawnedLoot && (Time.time > _spawnedLootAt + Tuning.Instance.Loot_PreSuckPeriod))
        {
            _audioEmitter.Play();
            SpawnedLoot = false;
        }
    }

    // Everybody end
	[RPC]
	void SpawnLoot(Vector3 pos, Vector3 dir, int xp, int rivets, uint attackerID)
	{
        // An attacker ID of uint.MaxValue suppresses loot.
        if (EnableLoot && attackerID < uint.MaxValue)
        {
            SpawnLoot(pos, xp, _lootXpPools, attackerID);
            SpawnLoot(pos, rivets, _lootRivetsPools, attackerID);
            SpawnedLoot = true;
        }
	}
	
    private bool _spawnedLoot = false;
    private float _spawnedLootAt = 0.0f;
    bool SpawnedLoot
    {
        get
        {
            return _spawnedLoot;
        }
        set
        {
            // The time is stamped only when the flag turns on, so further spawns before the sound
            // plays do not delay it.
            if (value == true && _spawnedLoot == false)
            {
                _spawnedLootAt = Time.time;
            }
            _spawnedLoot = value;
        }
    }

	// Host side
    void SpawnLoot(Vector3 pos, int val, LootPool[] pools, uint attackerID)
    {
        if (EnableLoot)
        {
            int num = _lootValues.Length;
            int remaining = val;
            for (int denom = 0; denom < num; ++denom)
            {
                // Greedy split by value 10, 5, 1: 35 becomes three 10s and one 5. A pool holds
                // five items, so larger counts spawn only five, and remaining still drops by the
                // full count, so the shortfall is not made up with smaller coins.
                int count = remaining / _lootValues[denom];
                if (pools[denom] != null)
                {
                    pools[denom].Spawn(count, pos, attackerID);
                }
                remaining -= count * _lootValues[denom];
            }
        }
    }

    /// <summary>
    /// Destroys the pooled objects but leaves the pool entries in the arrays.
    /// </summary>
    public void ShutDown()
	{
		foreach (LootPool pool in _lootXpPools)
		{
			if (pool != null)
			{
				pool.Clear();
			}
		}
		
		foreach (LootPool pool in _lootRivetsPools)
		{
			if (pool != null)
			{
				pool.Clear();
			}
		}
	}
}
