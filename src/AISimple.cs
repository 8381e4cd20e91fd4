using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;
using Terrain;
using static Navigation;

public class AISimple : AIBase
{
    const int longPath = 20;
    const float leftRightProbeLength = 2.0f;
    const float upProbeLength = 4.0f; // including Height
    const float downProbeLength = 1.0f; // including Height

    struct Waypoint
    {
        public FVector2 _p; // the position of the hit
        /// <summary>
        /// Squared distance, so comparisons avoid a square root.
        /// </summary>
        public float _r2;   // the distance squared from _myPositionF2

        public Waypoint(FVector2 p, float r2) { _p = p; _r2 = r2; }
    }

    const float _thinkInterval = 1f;
    const float _probeCellSpacing = 5f;
    const int _probesInY = 5;
    const int _probesInX = 5;

    internal const int _maxWeaponSwitchesPerTurn = 2;

    const float _crateDistanceMax = 20.0f;

    const int _firingSolutionSegs = 16;
    internal const float _repathInterval = 6.0f;
    internal const float _hidePeriod = 6.0f;
    internal const int _solutionAttempts = 10;
    internal const int _goAfterCrateMaxAttempts = 5;
    internal const float _solutionAttemptInterval = .5f;

    const float _cTooClose = 5.0f;
    const float _cTooCloseToFire = 4f;

    /// <summary>
    /// So the bot gets the SAME loadout as the human player
    /// </summary>
    static SinglePlayerPrefab.Loadout[] _sLoadout;

    bool _useAdvancedInventory;


    //Bot loadout
    static SinglePlayerPrefab.Loadout[] _botWeapons = { new SinglePlayerPrefab.Loadout { name = "40 Bomb", count = 10 },
                                                        new SinglePlayerPrefab.Loadout { name = "Blow-It-Up-Fish", count = 10 },
                                                        new SinglePlayerPrefab.Loadout { name = "Grenade", count = 10 },
                                                        new SinglePlayerPrefab.Loadout { name = "Pineapple Trifecta", count = 10 },
                                                        new SinglePlayerPrefab.Loadout { name = "Quatro Bouncers", count = 10 },
                                                        new SinglePlayerPrefab.Loadout { name = "Rocket", count = 10 },
                                                        new SinglePlayerPrefab.Loadout { name = "Teleport Grenade", count = 10 },
                                                        new SinglePlayerPrefab.Loadout { name = "Land Mine", count = 10 },
                                                        new SinglePlayerPrefab.Loadout { name = "Grenade", count = 10 },
                                                        new SinglePlayerPrefab.Loadout { name = "Ricochet Grenade", count = 10 },
                                                        new SinglePlayerPrefab.Loadout { name = "Spear", count = 10 },
                                                        new SinglePlayerPrefab.Loadout { name = "Mo' Betta Rocket", count = 10 } };

    /// <summary>
    /// this is the ONLY way we set a loadout. it comes from campaign menu or the ...
    /// </summary>
    public static void SetLoadout(SinglePlayerPrefab.Loadout[] loadout)
    {
        _sLoadout = loadout;
    }

    public static int _AdvancedInventoryThreshold = 1000;
    public static int _AdvancedInventoryIndex;

    public static bool onlyAttackPlayer;

    public static List<GameObject> _destructablePhysicsObjects = new List<GameObject>();
    public GameObject _PhysicsObjectTarget;

    public class WeaponList
    {
        /// <summary>
        /// Sum of the raw chances in this list. PickAWeapon divides each chance by it to get a
        /// percent share.
        /// </summary>
        public float _chanceMod; //this is the total chances for all weapons. Used to establish weighted chances

        /// <summary>
        /// Parallel lists: slot i of _weaponIndices, _ammo and _isAdvanced describe the same
        /// weapon.
        /// </summary>
        public List<int> _weaponIndices = new List<int>();
        public List<int> _ammo = new List<int>();
        public List<bool> _isAdvanced = new List<bool>();

        public WeaponList()
        {
        }

        public int RandomIdx()
        {
            // Uniform pick that ignores chances. It requires a non-empty list, since index 0 of an
            // empty list throws.
            return _weaponIndices[UnityEngine.Random.Range(0, _weaponIndices.Count)];
        }
    }

    AISimpleStates _simpleStates;
    AIBossStates _bossStates;

    /// <summary>
    /// Have we taken over for a human player?
    /// </summary>
    internal bool IsBot
    {
        get;
        set;
    }

    public bool IsBoss
    {
        get;
        set;
    }

    /// <summary>
    /// Infrequently searching for new states
    /// </summary>
    /// <returns>The think.</returns>
    IEnumerator Start()
    {
        //Check to see what type of personality we should add.
        _p = GetComponent<Player>();
        if (!IsBoss)
        {
            _simpleStates = gameObject.AddComponent<AISimpleStates>();
            _simpleStates._aiScript = this;
            _simpleStates.CreateStates();
        }

        else
        {
            _bossStates = gameObject.AddComponent<AIBossStates>();
            _bossStates._aiScript = this;
            _bossStates.CreateStates();
        }

        _waypoints = new List<Waypoint>();

        //Step 1: Inventory
        if (!ArsenalInitialized && _sLoadout != null)
            OrderArsenal(_sLoadout);

        //Step 2: Start in think state and don't let this object execute until it is unpaused.
        SetState("StateThink");
        // The AI stays idle until Pause(false) starts a round.
        Paused = true;


        _stuckTimer = new Misc.Timer(new Misc.Timer.Callback(OnStuck));
        yield break;
    }

    void OnStuck()
    {
        if (_p.Grounded)
        {
            _jump = true;
        }

        SetState("StateThink");
    }

    void EnableInput(bool bEnable)
    {
        if (bEnable)
            Pause(false);
        else
            Pause(true);
    }


    /// <summary>
    /// will create the WeaponList array from the inventory lists in the menu.  
    /// BECAUSE of the way the arsenal dictionary is ordered - the melee weapons are at the start 
    /// All the other types should line up
    /// </summary>
    /// <param name="weapons"></param>
    public void OrderArsenal(SinglePlayerPrefab.Loadout[] weapons)
    {
        System.Array weaponTypeList = System.Enum.GetValues(typeof(Weapon.Type));

        // One list per Weapon.Type, indexed by (int)_eType, so the enum values must run
        // 0..Length-1 without gaps.
        _myArsenal = new WeaponList[weaponTypeList.Length];

        for (int j = 0; j < weaponTypeList.Length; j++)
        {
            _myArsenal[j] = new WeaponList();
        }

        List<int> advancedlist = new List<int>();

        int kWeaponIndex = 0;
        foreach (SinglePlayerPrefab.Loadout w in weapons)
        {
            int weaponIndex = Arsenal.GetWeaponIndex(w.name);
            if (weaponIndex != -1)
            {
                Weapon curWeapon = Arsenal.WeaponAt(weaponIndex);
                // Teleport Grenade is never stocked from a loadout; PickTeleport adds it on
                // demand.
                if (curWeapon != null && curWeapon.FriendlyName != "Teleport Grenade")
                {
                    _myArsenal[(int)curWeapon._eType]._weaponIndices.Add(weaponIndex);
                    _myArsenal[(int)curWeapon._eType]._ammo.Add(w.count);

                    // kWeaponIndex counts every loadout entry, including unknown and excluded
                    // ones. With _AdvancedInventoryIndex 4, the fourth entry onward is advanced;
                    // with the default 0, every entry is.
                    if (kWeaponIndex >= _AdvancedInventoryIndex - 1)
                        advancedlist.Add(weaponIndex);
                }
            }

            kWeaponIndex++;
        }

        foreach (WeaponList weapon in _myArsenal)
        {
            float totalPercent = 0;

            // Assign AI weapon choices randomly if they haven't been assigned through the editor
            // Adding it all together to determine the chance mod
            weapon._weaponIndices.ForEach((int index) =>
            {
                Weapon w = Arsenal.WeaponAt(index);
                // A negative chance gets a roll of 1..100 that is written onto the shared Weapon,
                // so later orderings of the same weapon keep that value.
                if (w._percentChanceOfAIChoosing < 0)
                    w._percentChanceOfAIChoosing = UnityEngine.Random.Range(1, 101);

                totalPercent += w._percentChanceOfAIChoosing;
            }
            );

            weapon._chanceMod = totalPercent;

            // then sort the weapon list
            weapon._weaponIndices.Sort((int indexA, int indexB)
                                       => Arsenal.WeaponAt(indexB)._percentChanceOfAIChoosing.CompareTo(Arsenal.WeaponAt(indexA)._percentChanceOfAIChoosing)
                                       );
        }

        // Assign the ammo to the ai's inventory list
        foreach (WeaponList wl in _myArsenal)
        {
            int[] ints = new int[wl._weaponIndices.Count];
            bool[] bools = new bool[wl._weaponIndices.Count];

            // Rebuilds _ammo and _isAdvanced in the sorted order. A name listed twice (as
            // "Grenade" is in _botWeapons) appears twice in _weaponIndices, and both slots take
            // the count of the last matching entry.
            for (int i = 0; i < wl._weaponIndices.Count; i++)
            {
                foreach (SinglePlayerPrefab.Loadout l in weapons)
                {
                    if (l.name == Arsenal.WeaponAt(wl._weaponIndices[i]).FriendlyName)
                    {
                        ints[i] = l.count;
                    }
                }

                foreach (var advi in advancedlist)
                {
                    if (advi == wl._weaponIndices[i])
                    {
                        bools[i] = true;
                        break;
                    }
                }
            }

            wl._ammo = new List<int>(ints);
            wl._isAdvanced = new List<bool>(bools);
        }

    }

    public WeaponList[] _myArsenal;
    internal int _curWeaponIndexPos = 0;

    internal int _curWeaponType = 0;
    internal FVector2 _CrateTargetPos;

    private TerrainBody _tb;
    internal FVector2 _targetPositionF2; //Current Locations of some object of importance. Position of the player, etc. The AI needs to go into cover

    internal FVector2 _myPositionF2;

    internal Player _p;
    private float _rangeToTarget;
    internal bool _hitR;
    internal bool _hitL;
    internal bool _hitU;

    internal Player _targetPlayer;
    internal bool _triedToshakePlayerOff;

    /// <summary>
    /// Swapping in a different path restarts the 2-second stuck timer, and clearing it stops the
    /// timer; assigning the same path again leaves the timer running. When the timer expires,
    /// OnStuck jumps if grounded and drops back to StateThink.
    /// </summary>
    internal Node _path; internal Node NavPath { get { return _path; } set { if (!System.Object.ReferenceEquals(value, _path)) { _stuckTimer.Active = false; _path = value; if (!System.Object.ReferenceEquals(_path, null)) _stuckTimer.Start(2f); } } }
    internal bool Teleported { get; set; }
    List<Waypoint> _waypoints;
    bool _leftPlatform;
    bool _rightPlatform;

    internal Vector3 _firingDir;
    internal float _firingMag;
    internal bool _aiming;
    internal bool _goRight;
    internal bool _goLeft;
    internal bool _jump;
    bool _fire; internal bool Fire { get { return _fire; } set { _fire = value; } }
    internal float FiringMag { get { return _firingMag; } set { _firingMag = value; } }

    internal int _weaponSwitchesThisTurn;
    internal int _GoAfterCrateAttempts;

    internal bool _firedThisTurn;
    internal Misc.Timer _stuckTimer;

    private void EndGame()
    {
        enabled = false;
    }

    /// <summary>
    /// If we are pausing, then kill all our processes
    /// Otherwise start a new round
    /// </summary>
    /// <param name="pause">If set to <c>true</c> pause.</param>
    public override void Pause(bool pause)
    {
        // Pausing drops the path, which also stops the stuck timer, then stops coroutines started
        // on this component.
        base.Pause(pause);
        if (pause)
        {
            NavPath = null;
            StopAllCoroutines();
        }
        else
        {
            // Starting a NEW round
            Teleported = false;
            _GoAfterCrateAttempts = 0;
            _weaponSwitchesThisTurn = 0;
            // Range starts at MaxValue so TooClose and TooCloseToFire are false until Update
            // measures it.
            _rangeToTarget = float.MaxValue;
            if (IsBot)
                SetState("StatePretendThink");
            else
                SetState("StateThink");

            // FollowPath is started on the states component, so its coroutine belongs to that
            // component.
            if (!IsBoss)
                _simpleStates.StartCoroutine("FollowPath");
            else
                _bossStates.StartCoroutine("FollowPath");

            _firedThisTurn = false;
            _triedToshakePlayerOff = false;

            if (onlyAttackPlayer)
                _targetPlayer = LevelData.Instance.GetPlayer();
            else
                _targetPlayer = RandomTarget();

        }
    }

    void CheckScoreThreshold()
    {
        int playerScore = Scoring.Instance.GetScoreByPlayer(LevelData.Instance.GetPlayer().PlayerId);
        int AIScore = Scoring.Instance.GetScoreByPlayer(_p.PlayerId);

        int diff = playerScore - AIScore;

        // The lead must strictly exceed the threshold; a lead of exactly 1000 keeps the basic
        // inventory.
        if (diff > _AdvancedInventoryThreshold)
            _useAdvancedInventory = true;
        else
            _useAdvancedInventory = false;
    }

    protected override void Update()
    {
        if (!Paused)
        {
            base.Update();

            // The bot's reference point is raised by its height. This is what _rangeToTarget, the
            // hiding search and the firing solutions measure from.
            _myPositionF2 = _p.MyBody.Position + (FVector2.UnitY * _p.Height);

            if (_targetPlayer != null) // the player we are chasing
                _targetPositionF2 = _targetPlayer.Position(); //moves our target around

            _rangeToTarget = FVector2.Distance(_targetPositionF2, _myPositionF2);
            ProbeImmediate();

            Player.PlayerInstructions pi = new Player.PlayerInstructions();

            pi.aiming = _aiming;
            pi.fireDir = _firingDir;
            pi.fireMag = FiringMag;
            pi.goLeft = _goLeft;
            pi.goRight = _goRight;

            //If the bot is at the top of the level - stop jumping.
            if (!_hitU)
                pi.jump = _jump;

            pi.fire = Fire;

            _p.Move2(pi);

            // Fire and jump are one-shot: they are cleared after each Move2, so a state must set
            // them again to repeat.
            Fire = false;
            _jump = false;
        }
    }

    internal bool CanFire()
    {
        // False only after this turn's shot came from a weapon that ends the turn.
        return !(_firedThisTurn && _p.CurrentWeapon._endsTurn);
    }

    internal bool BotOnTopOfMe()
    {
        Ray ray = new Ray(FSHelper.FVector2ToVector3(_p.MyBody.Position), Vector3.up * 10f);

        RaycastHit hit;

        // Unity physics ray, 10 units straight up. Any other player it hits becomes the target.
        if (Physics.Raycast(ray, out hit, 10f))
        {
            Player p = hit.collider.GetComponent<Player>();
            if (p != null && p.PlayerId != _p.PlayerId)
            {
                _targetPlayer = p;
                return true;
            }
        }

        return false;
    }

    internal bool TooClose()
    {
        return (_rangeToTarget < _cTooClose);
    }

    bool TooCloseToFire()
    {
        return (_rangeToTarget < _cTooCloseToFire);
    }

    /// <summary>
    /// Determines the hiding place.
    /// </summary>
    /// <returns>The hiding place.</returns>
    /// <param name="pos">Position.</param>
    internal bool DetermineHidingPlace(out FVector2 pos)
    {
        FVector2 min = _myPositionF2 - new FVector2(25, 15);
        FVector2 max = _myPositionF2 + new FVector2(25, 15);

        return DetermineHidingPlace(_myPositionF2, min, max, out pos);
    }

    bool DetermineHidingPlace(FVector2 me, FVector2 min, FVector2 max, out FVector2 pos)
    {
        // The function returns an accessible position "from me" that 
        // resides within min/max
        return LevelData.Instance.FreeAccessiblePosition(me, min, max, out pos);
    }

    /// <summary>
    /// Using Farseer method to find a firing solution - taking into account the squish "fudge factor"
    /// We use Player height to adjust our ray positions
    /// </summary>
    /// <returns><c>true</c> if projectile fires; otherwise, <c>false</c>.</returns>
    /// <param name="w">Weapon</param>
    /// <param name="parametricPower">normalized [0,1] power</param>
    /// <param name="theta">normalized [-pi/2,pi/2] angle from horizontal</param>
    internal bool ProjectileFiringSolution(Weapon w, float parametricPower, out float theta, FVector2 fromPos, FVector2 toPos, bool checkforPlayer = true)
    {
        return AIHelp.ProjectileFiringSolution(w.ProjectileSpeed(parametricPower), FSWorldComponent.PhysicsWorld.Gravity.Y * w.GravityScale, out theta, fromPos, toPos, _p.MyBody, checkforPlayer);
    }

    internal bool CanShootDestructableObject(out float theta, out float power)
    {
        theta = 0;

        int numAttempts = _solutionAttempts;
        float attemptInterval = 1f / numAttempts;

        power = 0;

        foreach (GameObject go in _destructablePhysicsObjects)
        {
            power = 0;
            // Power steps 0.0, 0.1 ... 0.9 over the 10 attempts. The first object with any
            // solution wins, and player bodies are not checked for blocking.
            for (int i = 0; i < _solutionAttempts; i++)
            {
                if (ProjectileFiringSolution(_p.CurrentWeapon, power, out theta, _myPositionF2, FSHelper.Vector3ToFVector2(go.transform.position), false))
                {
                    _PhysicsObjectTarget = go;
                    return true;
                }//Try a weaker shot
                power += attemptInterval;
            }
        }

        return false;
    }

    internal string _currentWeaponFiringState()
    {
        switch (_p.CurrentWeapon._eType)
        {
            case Weapon.Type.kBeam:
                return "StateLaserSolution";

            case Weapon.Type.kCarpetBomb:
                return "StateCarpetBombFiringSoulution";

            case Weapon.Type.kMelee:
                return "StateMelee";

            case Weapon.Type.kProjectile:
                return "StateProjectileFiringSolution";
        }

        // Weapon types not listed here map to "error".
        return "error";
    }

    void AddHit(FVector2 p, FVector2 n)
    {
        float r2 = FVector2.DistanceSquared(p, _myPositionF2);
        _waypoints.Add(new Waypoint(p, r2));
    }

    void ProbeImmediate()
    {
        // I think what we want to know is if the RayCast hits something that is not us
        Misc.IgnoreDynamicBodiesInRayCast = true;

        FVector2 pos, normal, point;
        Fixture f;

        // The side and up probes start half a unit above Position() rather than at the
        // height-raised _myPositionF2.
        FVector2 p = _p.Position() + (FVector2.UnitY * 0.5f); //this is where the right and left probe come from
        _hitR = Misc.RayCast(p, FVector2.UnitX * leftRightProbeLength, out pos, out normal, out f, _p.MyBody);
        _hitL = Misc.RayCast(p, -FVector2.UnitX * leftRightProbeLength, out pos, out normal, out f, _p.MyBody);
        _hitU = Misc.RayCast(p, FVector2.UnitY * upProbeLength, _p.MyBody);

        Misc.IgnoreDynamicBodiesInRayCast = false;
    }

    /// <summary>
    /// Determines if there is a platform on the side that we want to jump to or a big gap
    /// </summary>
    /// <returns><c>true</c> if this instance is platform on side the specified dir; otherwise, <c>false</c>.</returns>
    /// <param name="dir">Dir.</param>
    bool ProbeGap(float dir)
    {
        // Looking side-angled down
        return Misc.RayCast(_myPositionF2 + (FVector2.UnitX * 1.0f * dir), -FVector2.UnitY * 2.0f, _p.MyBody);
    }

    /// <summary>
    /// Is there a weapon to use here
    /// </summary>
    bool ArsenalInitialized
    {
        get { return _myArsenal != null; }
    }

    public void OrderBotArsenal()
    {
        OrderArsenal(_botWeapons);
    }

    /// <summary>
    /// Has this arsenal type
    /// </summary>
    /// <returns></returns>
    /// <param name="eWeaponType">Type.</param>
    bool HasWeaponType(Weapon.Type eWeaponType)
    {
        return (_myArsenal[(int)eWeaponType]._weaponIndices.Count > 0);
    }

    /// <summary>
    /// Picks a weapon of the given type
    /// </summary>
    /// <param name="eWeaponType">E weapon type.</param>
    internal void PickAWeapon(Weapon.Type eWeaponType)
    {
        if (IsBot)
        {
            // take the type list, and randomly pull one out...
            WeaponList weaponList = _myArsenal[(int)eWeaponType];
            // note: this is an index into the global Arsenal list
            int weaponIndex = weaponList.RandomIdx();

            Weapon w = Arsenal.WeaponAt(weaponIndex);

            //check and see if we are using a teleport - we don't want the AI to use a teleport.  So we won't let them grab it
            if (!w.name.ToLower().Contains("teleport"))
                _p.SelectWeapon(weaponIndex);
        }

        else
        {
            // Weighted roulette. r is uniform in [0,100) and each weapon's share of that range is
            // its chance over _chanceMod. Each miss subtracts that share from r. With chances 60
            // and 20, _chanceMod is 80 and the shares are 75 and 25; r = 80 misses the first (80
            // >= 75), drops to 5 and takes the second.
            float r = Random.Range(0f, 100f);
            WeaponList weaponList = _myArsenal[(int)eWeaponType];
            int wIndex = 0;

            Weapon CurrentWep = _p.CurrentWeapon;
            Weapon newWeapon = null;

            foreach (int weaponIndex in weaponList._weaponIndices)
            {

                Weapon w = Arsenal.WeaponAt(weaponIndex);

                float percentOfType = (w._percentChanceOfAIChoosing * 100f) / weaponList._chanceMod;

                // This loop effectively creates an inventory that the bots will use from weapons we have assigned and ammo that they actually have
                if (r < percentOfType && wIndex < _myArsenal[(int)eWeaponType]._isAdvanced.Count)
                {
                    if (_myArsenal[(int)eWeaponType]._isAdvanced[wIndex] == false && !_useAdvancedInventory)
                    {
                        _curWeaponIndexPos = wIndex;
                        _curWeaponType = (int)eWeaponType;


                        newWeapon = Arsenal.WeaponAt(weaponIndex);

                        _p.SelectWeapon(weaponIndex);


                        if (!IsBoss)
                            _simpleStates._currentWeaponIndex = weaponIndex;
                        else
                            _bossStates._currentWeaponIndex = weaponIndex;

                        break;
                    }
                    else if (_useAdvancedInventory && _myArsenal[(int)eWeaponType]._isAdvanced[wIndex])
                    {
                        _curWeaponIndexPos = wIndex;
                        _curWeaponType = (int)eWeaponType;


                        newWeapon = Arsenal.WeaponAt(weaponIndex);

                        _p.SelectWeapon(weaponIndex);


                        if (!IsBoss)
                            _simpleStates._currentWeaponIndex = weaponIndex;
                        else
                            _bossStates._currentWeaponIndex = weaponIndex;

                        break;
                    }
                }

                wIndex++;
                // A roll can land on a slot whose advanced flag does not match the current mode.
                // Then r goes negative, every later slot passes the roll, and the first later slot
                // with a matching flag is taken.
                r -= percentOfType;
            }

            // This is a worse-case scenario if the AI rolls an advanced but we are not using an advanced weapon
            // So we feel we need to change our prediction and reroll
            int currentWeaponIndex = IsBoss ? _bossStates._currentWeaponIndex : _simpleStates._currentWeaponIndex;
            // If nothing was picked, the advanced mode is flipped and the pick runs again with the
            // other half of the inventory.
            if (newWeapon == null && !_myArsenal[(int)CurrentWep._eType]._weaponIndices.Contains(currentWeaponIndex))
            {
                _useAdvancedInventory = !_useAdvancedInventory;
                PickAWeapon(eWeaponType);
            }
        }
    }

    internal bool PickTeleport()
    {
        WeaponList w = _myArsenal[0];//melee weapon list 
        // Each call appends another one-ammo teleport slot to list 0. The advanced flag copies the
        // current mode so the roulette can still match it.
        w._weaponIndices.Add(Arsenal.GetWeaponIndex("Teleport Grenade"));
        w._ammo.Add(1);

        w._isAdvanced.Add(_useAdvancedInventory);
        _p.SelectWeapon(Arsenal.GetWeaponIndex("Teleport Grenade"));
        _myArsenal[0] = w;
        return true;
    }

    /// <summary>
    /// Moving this into one common funtion so it's consistent
    /// </summary>
    /// <returns>The position.</returns>
    /// <param name="p">The player.</param>
    public FVector2 TargetingPosition(Player p)
    {
        return p.MyBody.Position + FVector2.UnitY * p.Height;
    }

    /// <summary>
    /// This is for attacking nodes - we need somewhere to go so we can attack them
    /// We should also encourage them to move towards human players with the highest score
    /// </summary>
    public Player BestMoveTarget(FVector2 fromPosition)
    {
        if (!onlyAttackPlayer)
        {
            // Find closest player
            Player closestPlayer = null;
            float minDist = float.MaxValue;

            foreach (Player p in LevelData.Instance.GetPlayers())
            {
                if (!p.IsDead() && p != _p)
                {
                    float d2 = FVector2.DistanceSquared(fromPosition, TargetingPosition(p));
                    // Players inside _cTooClose (squared, 25) are skipped, so a null result can
                    // also mean every live player is too near.
                    if (d2 > (_cTooClose * _cTooClose) && d2 < minDist)
                    {
                        minDist = d2;
                        closestPlayer = p;
                    }
                }
            }

            return closestPlayer;
        }

        return LevelData.Instance.GetPlayer();
    }

    public Player ClosestTarget()
    {
        if (!onlyAttackPlayer)
        {
            float closestDist = float.MaxValue;
            Player closestPlayer = null;

            // Unlike BestMoveTarget, dead players are included.
            foreach (Player p in LevelData.Instance.GetPlayers())
            {
                float dist = FVector2.Distance(_myPositionF2, TargetingPosition(p));
                if (dist < closestDist && p != _p)
                {
                    closestDist = dist;
                    closestPlayer = p;
                }
            }

            return closestPlayer;
        }

        return LevelData.Instance.GetPlayer();
    }

    /// <summary>
    /// For now we will pick the player with the highest score that we can fire at
    /// This can get expensive.There may be a better way to do this by pre attempting the method or creating a matrix
    /// </summary>
    /// <returns>The firing target.</returns>
    /// <param name="fromPosition">From position.</param>
    public Player BestFiringTarget(FVector2 fromPosition, out float theta, out float power)
    {
        if (!onlyAttackPlayer)
        {
            foreach (Player p in LevelData.Instance.GetPlayers())
            {
                // Returns the first player in GetPlayers order that has any solution, along with
                // that solution's theta and power.
                if (CanHitPlayer(p, fromPosition, out theta, out power))
                {
                    return p;
                }
            }
        }

        else
        {
            Player p = LevelData.Instance.GetPlayer();
            if (CanHitPlayer(p, fromPosition, out theta, out power))
            {
                return p;
            }
        }

        theta = 0;
        power = 0;
        return null;
    }

    public Player RandomTarget()
    {
        List<Player> myPlayers = new List<Player>();

        foreach (Player p in LevelData.Instance.GetPlayers())
        {
            if (p != _p)
                myPlayers.Add(p);
        }

        // Needs at least one other player; with none, index 0 of the empty list throws.
        return myPlayers[Random.Range(0, myPlayers.Count)];
    }

    /// <summary>
    /// This shooting at player thingy - we want to throw a dart at a specific player
    /// </summary>
    /// <returns><c>true</c>, if hit player was canned, <c>false</c> otherwise.</returns>
    /// <param name="p">P.</param>
    /// <param name="fromPosition">From position.</param>
    /// <param name="theta">Theta.</param>
    /// <param name="power">Power.</param>
    public bool CanHitPlayer(Player p, FVector2 fromPosition, out float theta, out float power)
    {
        power = 0;

        if (p != null && p != _p && !p.IsDead())
        {
            // Same power sweep as the destructible search, 0.0 up to 0.9. Theta is set to zero
            // again below because the null, self and dead cases never call the solver.
            for (int i = 0; i < _solutionAttempts; i++)
            {
                if (ProjectileFiringSolution(_p.CurrentWeapon, power, out theta, fromPosition, TargetingPosition(p), true))
                {
                    return true;
                }//Try a weaker shot
                power += 0.1f;
            }
        }

        theta = 0;
        return false;
    }

    /// <summary>
    /// Stateless shoot at player function - kind of a first attempt where the player takes over
    /// If the player doesn't take control in a certain amount of time, then
    /// the bot takes over and fires
    /// </summary>
    public void StatelessFireAtPlayer()
    {
        float waitPriorToFire = 2.0f;
        float waitAfterFire = 3.0f;

        StartCoroutine(DoStatelessFireAtPlayer(waitPriorToFire, waitAfterFire));
    }

    IEnumerator DoStatelessFireAtPlayer(float waitPriorToFire, float waitAfterFire)
    {
        // Waits 2 seconds, then unpauses and aims. After a solution it waits 1 second, fires,
        // waits 3 more and pauses again.
        yield return new WaitForSeconds(waitPriorToFire);

        _p.EnableInput(true);
        Paused = false;

        SetState("StateNothing");
        _aiming = true;

        float power = 0;
        _myPositionF2 = _p.MyBody.Position + (FVector2.UnitY * _p.Height);
        _targetPlayer = LevelData.Instance.GetPlayer();

        // If no solution is found in the 10 attempts, the bot stays unpaused in StateNothing.
        if (_targetPlayer != null)
        {
            for (int l = 0; l < _solutionAttempts; l++)
            {
                float theta;
                if (ProjectileFiringSolution(_p.CurrentWeapon, power, out theta, _myPositionF2, TargetingPosition(_targetPlayer), true))
                {
                    _firingDir.x = Mathf.Cos(theta);
                    _firingDir.y = Mathf.Sin(theta);
                    _firingMag = power;

                    //Wait another moment before firing
                    yield return new WaitForSeconds(1f);
                    Fire = true;
                    yield return new WaitForSeconds(waitAfterFire);

                    Paused = true;

                    yield break;
                }//Try a weaker shot
                power += 0.1f;
            }
        }
    }

    internal bool MeleeCanAtack()
    {
        MeleeWeapon mw = _p.CurrentWeapon.weaponPrefab.GetComponent<MeleeWeapon>();

        float meleeDist = 10;

        if (_targetPlayer == null)
        {
            return false;
        }

        if (mw != null)
        {
            // Reach is the weapon's length clamped to 4..10, or 10 when the prefab has no
            // MeleeWeapon.
            meleeDist = Mathf.Clamp(mw._length, 4, 10);
        }

        return FVector2.Distance(_myPositionF2, TargetingPosition(_targetPlayer)) < meleeDist;
    }

    internal bool GetNearestCrate(out FVector2 target)
    {
        target = FVector2.Zero;

        //The target for now will be a map position - this should be the best chance - We can reformat later to include trajectory etc
        float nearestCrate = float.MaxValue;
        int crateIndex = 0;

        // Find the crate that is closest
        for (int i = 0; i < CrateManager.Instance._cratesInScene.Count; i++)
        {
            if (CrateManager.Instance._cratesInScene[i] != null)
            {
                float cratedist = 0;
                FVector2 crateposition = FSHelper.Vector3ToFVector2(CrateManager.Instance._cratesInScene[i].transform.position);

                // Measured from Position(), not the height-raised _myPositionF2.
                cratedist = FVector2.Distance(_p.Position(), crateposition);

                // Objects named "Chest..." count only when the player holds a key.
                if (!CrateManager.Instance._cratesInScene[i].name.StartsWith("Chest"))
                {
                    if (cratedist < nearestCrate)
                    {
                        nearestCrate = cratedist;
                        crateIndex = i;
                        target = crateposition;
                    }
                }

                // Chests can only be opened with a key
                else if (_p.HasKey)
                {
                    if (cratedist < nearestCrate)
                    {
                        nearestCrate = cratedist;
                        crateIndex = i;
                        target = crateposition;
                    }
                }

                else
                    continue;
            }
        }

        // target keeps the nearest crate's position even when it is 20 or more away and false is
        // returned.
        if (nearestCrate < _crateDistanceMax)
            return true;

        return false;
    }

    /// <summary>
    /// Removes the empty weapons.  This happens when a weapon is fired, in the event our weapons count and our ammmo count
    /// do not match, we need to remove the weapon from the list.  Otherwise the bot can get in an infinite loop
    /// </summary>
    internal void RemoveEmptyWeapons()
    {
        // _weaponIndices, _ammo and _isAdvanced must stay the same length and index-aligned, so
        // all three lose the same slot.
        for (int i = 0; i < System.Enum.GetNames(typeof(Weapon.Type)).Length; i++)
        {
            WeaponList w = _myArsenal[i];

            int j = 0;

            foreach (int wl in w._weaponIndices)
            {
                if (_myArsenal[i]._ammo.Count > 0)
                {
                    if (w._ammo[j] == 0)
                    {
                        // Only one slot per type is removed per call. The break is required
                        // because removing from _weaponIndices while foreach walks it would throw
                        // on the next step.
                        _myArsenal[i]._weaponIndices.RemoveAt(j);
                        _myArsenal[i]._ammo.RemoveAt(j);
                        _myArsenal[i]._isAdvanced.RemoveAt(j);
                        break;
                    }
                }
                else
                    break;
                j++;
            }
        }
    }

    internal IEnumerator GetNewWeaponFromArsenal()
    {
        CheckScoreThreshold();
        // Waits one frame after the score check before picking.
        yield return new WaitForEndOfFrame();
        List<string> weaponTypeList = new List<string>();

        for (int i = 0; i < System.Enum.GetNames(typeof(Weapon.Type)).Length; i++)
        {
            WeaponList w = _myArsenal[i];


            foreach (int wl in w._weaponIndices)
            {
                if (weaponTypeList.Count == 0)
                {
                    weaponTypeList.Add(Arsenal.WeaponAt(wl)._eType.ToString());
                }

                else
                {
                    foreach (string s in weaponTypeList)
                    {
                        if (s != Arsenal.WeaponAt(wl)._eType.ToString())
                        {
                            weaponTypeList.Add(Arsenal.WeaponAt(wl)._eType.ToString());
                            break;
                        }
                    }
                }
            }
        }

        if (weaponTypeList.Count != 0)
        {
            // The type names are parsed back into the enum and one list entry is chosen uniformly.
            Weapon.Type weaponType = (Weapon.Type)System.Enum.Parse(typeof(Weapon.Type), (weaponTypeList[Random.Range(0, weaponTypeList.Count)]));
            PickAWeapon(weaponType);
        }

        else
        {
            Debug.LogWarning(_p.PlayerName + " has no more ammo! giving him a new arsenal");
            // With every list empty, the arsenal is rebuilt from the shared loadout.
            OrderArsenal(_sLoadout);
        }
    }

    public float AddInnacuracyForShot(float theta)
    {
        float inaccuracy = Innacuracy() * Mathf.Deg2Rad;//convert to radians

        int playerScore = Scoring.Instance.GetScoreByPlayer(LevelData.Instance.GetPlayer().PlayerId);
        int AIScore = Scoring.Instance.GetScoreByPlayer(_p.PlayerId);

        float diff = playerScore - AIScore;

        // Spread shrinks as the human leads. With a threshold of 1000, a lead of 500 halves it and
        // a lead of 1000 or more removes it. When the AI is ahead the value clamps to 1, giving
        // full spread.
        float of1ofThreshold = 1 - (diff / _AdvancedInventoryThreshold);
        of1ofThreshold = Mathf.Clamp(of1ofThreshold, 0, 1.0f);

        inaccuracy = inaccuracy * of1ofThreshold;

        // The tuning value is in degrees and becomes a uniform offset in [-spread, +spread]
        // radians.
        inaccuracy = UnityEngine.Random.Range(-inaccuracy, inaccuracy);
        theta += inaccuracy;
        return theta;
    }

    float Innacuracy()
    {
        if (StoryManager.Instance._division == 0)
        {
            return Tuning.Instance.MaxInaccuracyforBotsBronze; //Taken from tuning
        }

        if (StoryManager.Instance._division == 1)
        {
            return Tuning.Instance.MaxInaccuracyforBotsSilver; //Taken from tuning
        }

        if (StoryManager.Instance._division == 2)
        {
            return Tuning.Instance.MaxInaccuracyforBotsGold; //Taken from tuning
        }

        // Any division other than 0, 1 or 2 gives no spread.
        return 0;
    }

    void OnDrawGizmos()
    {
    }
}
