/*
 * Applies an effect to Player objects that touch this trigger volume. Water volumes start
 * drowning, instant-death volumes kill on contact, and other volumes deal random damage on a
 * timer. Trigger enter and stay add each player to an occupancy list with a last-seen time,
 * trigger exit removes them, and each entry also gets the configured visual effect until it
 * leaves. Only the instance whose ReplicationView is owned locally runs the damage loop. That loop
 * prunes stale or dead occupants and broadcasts buffered ApplyHit RPCs to each remaining one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using EB.Replication;

public class DamageVolume : MonoBehaviour
{
	public float _damageInterval = 3;
	public float _damageMin = 10;
	public float _damageMax = 30;
    public bool _instantDeath = true;

    public PlayerEffects.Type _eVisualEffect;
    public bool _water = false;
    
	private ReplicationView _view;

    public GameObject _entryEffect;

    void Awake()
	{
		// Ensures a ReplicationView exists, adding one if absent, so Start can check isMine; the
		// view observes this component with unreliable sync.
		_view = GetComponent<ReplicationView>();
		if (_view == null)
		{
			_view = gameObject.AddComponent<ReplicationView>();
		}
		_view.stateSynchronization = NetworkStateSynchronization.Unreliable;
		_view.observed = this;
	}
	
	void Start()
	{
		// The damage loop runs only for the owner and only for the plain damage kind; water and
		// instant-death volumes act once, in BeginEffect.
		if (_view.isMine && !_water && !_instantDeath )
			StartCoroutine(ApplyPain());
	}
	
    /// <summary>
    /// Occupant record. It is a struct, so changing one means copying it out of the list, editing
    /// the copy and writing it back, as OnTriggerStay and ApplyPain do.
    /// </summary>
    struct PlayerEntry 
    {
        public Player _p;
        public uint _attacker;
        public float _lastSeenTime;
    }
    /// <summary>
    /// An occupant not refreshed for at least this many seconds is dropped on the next damage tick.
    /// </summary>
    const float MAX_LAST_SEEN_TIME = 1.0f;
	List<PlayerEntry> _occupants = new List<PlayerEntry>();

	void OnSerializeView(EB.BitStream stream)
	{
	}
	
	void OnTriggerEnter(Collider other)
	{
		Player p = other.GetComponent<Player>();
		if (p != null)
		{
            BeginEffect(p);
            _occupants.Add(new PlayerEntry() {
                _p = p,
                _attacker = p.PlayerId,
                _lastSeenTime = Time.realtimeSinceStartup
            });
		}

        if(_entryEffect != null)
        {
            Instantiate(_entryEffect, other.transform.position, Quaternion.identity);
        }
	}

	void OnTriggerStay(Collider other)
	{
		Player p = other.GetComponent<Player>();
        // A touching player with no entry, for example one pruned by ApplyPain while still inside,
        // is added here and gets BeginEffect again.
        int idx = p != null ? _occupants.FindIndex(pe => pe._p == p) : -1;
        if (idx >= 0)
        {
            PlayerEntry entry = _occupants[idx];
            entry._lastSeenTime = Time.realtimeSinceStartup;
            _occupants[idx] = entry;
        }
        if (p != null && idx < 0)
        {
            BeginEffect(p);
            _occupants.Add(new PlayerEntry()
            {
                _p = p,
                _attacker = p.PlayerId,
                _lastSeenTime = Time.realtimeSinceStartup
            });
        }		
	}

	void OnTriggerExit(Collider other)
	{
		Player p = other.GetComponent<Player>();
		if (p != null)
		{
            EndEffect(p);
			// Removes every entry for this player.
			_occupants.RemoveAll(pe => pe._p == p);
		}
	}
	
	void BeginEffect(Player p)
	{
		// Water takes precedence over instant death when both flags are set; the visual effect is
		// added in every case.
		if (_water)
		{
			p.BeginDrown();
		}
        else if(_instantDeath)
        {
			p.InstantDeath();
        }
        p.AddVisualEffect(_eVisualEffect);
	}
	
	void EndEffect(Player p)
	{
        p.RemoveVisualEffect(_eVisualEffect);
	}
	
	IEnumerator ApplyPain()
	{
        Misc.HitInfo hitInfo = new Misc.HitInfo();

        while (true)
        {
            // randomly determine the amount of damage applied
            float damageApplied = UnityEngine.Random.Range(_damageMin, _damageMax);
            // Damage is drawn once per tick and shared by every occupant; with the defaults it
            // lies between 10 and 30, every 3 seconds.
            hitInfo._damage = damageApplied;

            // no point doing this more than once per frame!
            float timeNow = Time.realtimeSinceStartup;

            // if the players are no longer in contact with this volume, then remove them
            _occupants.RemoveAll(pe => 
            {
                float timeSinceLastSeen = timeNow - pe._lastSeenTime;
                // Dying or dead players are dropped as well, so they are not hit again, and their
                // visual effect is removed.
                bool remove = timeSinceLastSeen >= MAX_LAST_SEEN_TIME || pe._p.IsDying || pe._p.IsDead();
                if (remove)
                {
                    EB.Debug.LogWarning("player has not been colliding against volume since " + timeSinceLastSeen + " seconds, removing from occupancy list");
                    EndEffect(pe._p);
                }
                return remove;
            });

            // Occupants without a ReplicationView are skipped but stay in the list.
            for (int i = 0; i < _occupants.Count; ++i)
            {
                PlayerEntry pe = _occupants[i];

                // find the player's ReplicationView
                ReplicationView view = pe._p.GetComponent<ReplicationView>();
                if (view != null)
                {
                    hitInfo._attackerID = pe._attacker;
                    // A hit also sets the entry's last-seen time to this tick's time.
                    pe._lastSeenTime = timeNow;
                    _occupants[i] = pe;
                    // send apply hit to all
                    view.RPC("ApplyHit", RPCMode.AllBuffered, hitInfo);
                }
            }

            // WaitForSeconds uses scaled game time, unlike the real-time last-seen stamps.
            yield return new WaitForSeconds(_damageInterval);
        }
	}
}
