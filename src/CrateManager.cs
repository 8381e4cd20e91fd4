/*
 * Spawns pickups (crates, keys, chests and a vault) in a networked match. The host chooses what to
 * spawn by weighted random draws over the active spawn data, then picks a free crate locator that
 * has terrain below it and no player near it. It then sends an RPC so that every peer instantiates
 * the same prefab at the same place. All peers share which locators are taken, as a map from each
 * crate's ViewId to its locator index, which OnSerializeView replicates together with the key,
 * chest and vault flags. Awake loads and registers the spawn data and sets up the replication view
 * before it calls Init, which places the initial crates and chest; after that, NextTurn drives
 * spawning once per turn.
 */
using EB;
using EB.Replication;
using EB.Sparx;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// Per-turn spawn chance table; Awake applies tuning to it and then copies its rows into the
/// manager.
/// </summary>
[SerializableAttribute(Tag="cscd")]
public class CrateSpawnChanceData : MonoBehaviour
{
  [SerializableAttribute(Tag="tsd")]
  public CrateManager.ChanceToSpawn[] _turnSpawnData;
}

/// <summary>
/// Holds one crate type/item table; it is read from the campaign, private and championship assets
/// and also serves as the temporary carrier in ApplyTuning.
/// </summary>
[SerializableAttribute(Tag="csd")]
public class CrateSpawnData : MonoBehaviour
{
  [SerializableAttribute(Tag="sd")]
  public CrateManager.TypeSpawningData[] _spawnData;
}

public class CrateManager : MonoBehaviour
{
  [System.Serializable]
  [SerializableAttribute(Tag="cts")]
  public class ChanceToSpawn
  {
    [SerializableAttribute(Tag="cis")]
    public int cratesInScene;
    [SerializableAttribute(Tag="c")]
    public float chanceToSpawn;
  }

  [System.Serializable]
  [SerializableAttribute(Tag="isd")]
  public class ItemSpawningData
  {
      [SerializableAttribute(Tag="w")]
      public float itemWeight;

      [NoSerializeAttribute]
      public GameObject itemPrefab;
      [HideInInspector, SerializableAttribute(Tag="n")]
      public string itemPrefabName;
  }

  [System.Serializable]
  [SerializableAttribute(Tag="tysd")]
  public class TypeSpawningData
  {
      [SerializableAttribute(Tag="t")]
      public Crate.Type crateType;
      [SerializableAttribute(Tag="w")]
      public float typeWeight;
      [SerializableAttribute(Tag="d")]
      public ItemSpawningData[] itemData;
  }

  [System.Serializable]
  public class ChestPrefab
  {
      public GameObject Prefab;
      public float Chance = 1.0f;
  }

  /// <summary>
  /// Assigned in Awake; the last CrateManager to wake becomes the instance.
  /// </summary>
  private static CrateManager _instance;

  /// <summary>
  /// Children of Locators/Crates; the index into this array is what RPCs send and what
  /// _occupiedSpawnPoints stores, so every peer must have the same child order.
  /// </summary>
  private Transform[] _spawnPoints;

  private Transform[] _chestSpawnPoints;

  public int initialSpawnMin;

  public int initialSpawnMax;

  public AudioEvent _weaponCrateAudioEvent;

  public AudioEvent _healthPackAudioEvent;

  public AudioEvent _keyAudioEvent;

  public AudioEvent _boostAudioEvent;

  public AudioEvent _chestAudioEvent;

  private AudioEvent _vaultAudioEvent;

  public GameObject spawnChanceData;

  /// <summary>
  /// Sorted ascending by cratesInScene in Awake.
  /// </summary>
  private CrateManager.ChanceToSpawn[] _turnSpawnData;

  public TypeSpawningData[] _spawnData;

  public GameObject campaignSpawnData;

  public GameObject privateSpawnData;

  public GameObject championshipSpawnData;

  private TypeSpawningData[] _campaignSpawnData;

  private TypeSpawningData[] _privateSpawnData;

  private TypeSpawningData[] _championshipSpawnData;

  /// <summary>
  /// Set by the Use*SpawnData methods; SpawnKey and SpawnChest compare it by reference against the
  /// default and championship sets.
  /// </summary>
  private TypeSpawningData[] _activeSpawnData;

  /// <summary>
  /// Maps a spawned object's ViewId to its locator index; keys spawned at an arbitrary transform
  /// are stored with -1; DestroyCrate removes entries.
  /// </summary>
  private Dictionary<ViewId, int> _occupiedSpawnPoints;

  private static bool _initialized;

  private ReplicationView _view;

  public GameObject keyPrefab;

  private bool _keySpawned;

  private bool _chestSpawned;

  private bool _respawnVault;

  /// <summary>
  /// Item index of the last type-5 crate spawned; RespawnVault reuses it.
  /// </summary>
  private int _vaultIndex;

  /// <summary>
  /// Every crate and chest this peer instantiated through the spawn RPCs.
  /// </summary>
  internal List<GameObject> _cratesInScene = new List<GameObject>();

  public ChestPrefab[] chestPrefabs = new ChestPrefab[0];

  /// <summary>
  /// Returns null until some CrateManager has run Awake.
  /// </summary>
  public static CrateManager Instance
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

  /// <summary>
  /// Ascending comparer for System.Array.Sort.
  /// </summary>
  private static int SortByCratesInScene(ChanceToSpawn a, ChanceToSpawn b)
  {
    return a.cratesInScene - b.cratesInScene;
  }

  public static bool DebugOn
  {
    get;
    set;
  }

  // Use this for initialization
  void Awake()
  {
    // Set first so that code reached from Init can already use Instance.
    _instance = this;

    _occupiedSpawnPoints = new Dictionary<ViewId, int>();

    // Prefabs of the default set, including the key, are registered with Manager; null item
    // prefabs are skipped.
    if (this._spawnData != null)
    {
      Manager.RegisterPrefab(this.keyPrefab);

      foreach (CrateManager.TypeSpawningData spawningData in this._spawnData)
      {
        if (spawningData.itemData != null)
        {
          for (int i = 0; i < spawningData.itemData.Length; i++)
          {
            CrateManager.ItemSpawningData itemSpawningData = spawningData.itemData[i];
	    if (itemSpawningData.itemPrefab != null)
            {
              Manager.RegisterPrefab(itemSpawningData.itemPrefab);
            }
          }
        }
      }
    }

    // The private, campaign and championship sets are kept only if their object carries a
    // CrateSpawnData, and their prefabs are registered in the same way.
    if (this.privateSpawnData != null)
    {
        var spawndata = this.privateSpawnData.GetComponent<CrateSpawnData>();

        if (spawndata != null)
        {
            this._privateSpawnData = spawndata._spawnData;
            foreach (CrateManager.TypeSpawningData spawningData in this._privateSpawnData)
            {
                if (spawningData.itemData != null)
                {
                    for (int i = 0; i < spawningData.itemData.Length; i++)
                    {
                        CrateManager.ItemSpawningData itemSpawningData = spawningData.itemData[i];
                        if (itemSpawningData.itemPrefab != null)
                        {
                            Manager.RegisterPrefab(itemSpawningData.itemPrefab);
                        }
                    }
                }
            }
        }
    }

    if (this.campaignSpawnData != null)
    {
        var spawndata = this.campaignSpawnData.GetComponent<CrateSpawnData>();

        if (spawndata != null)
        {
            this._campaignSpawnData = spawndata._spawnData;
            foreach (CrateManager.TypeSpawningData spawningData in this._campaignSpawnData)
            {
                if (spawningData.itemData != null)
                {
                    for (int i = 0; i < spawningData.itemData.Length; i++)
                    {
                        CrateManager.ItemSpawningData itemSpawningData = spawningData.itemData[i];
                        if (itemSpawningData.itemPrefab != null)
                        {
                            Manager.RegisterPrefab(itemSpawningData.itemPrefab);
                        }
                    }
                }
            }
        }
    }

    if (this.championshipSpawnData != null)
    {
        var spawndata = this.championshipSpawnData.GetComponent<CrateSpawnData>();

        if (spawndata != null)
        {
            this._championshipSpawnData = spawndata._spawnData;
            foreach (CrateManager.TypeSpawningData spawningData in this._championshipSpawnData)
            {
                if (spawningData.itemData != null)
                {
                    for (int i = 0; i < spawningData.itemData.Length; i++)
                    {
                        CrateManager.ItemSpawningData itemSpawningData = spawningData.itemData[i];
                        if (itemSpawningData.itemPrefab != null)
                        {
                            Manager.RegisterPrefab(itemSpawningData.itemPrefab);
                        }
                    }
                }
            }
        }
    }

    if (this.spawnChanceData != null)
    {
      CrateSpawnChanceData spawndata = this.spawnChanceData.GetComponent<CrateSpawnChanceData>();
      if (spawndata != null)
      {
          // Tuning is applied under the key "cratespawnchancedata.<object name>" before the table
          // is read.
          Hub.Instance.TuningManager.Apply(spawndata, "cratespawnchancedata." + spawnChanceData.name);
          _turnSpawnData = spawndata._turnSpawnData;
          if (_turnSpawnData != null)
          {
              // Ascending order makes NextTurn's first match the smallest threshold that is still
              // at least the current count.
              System.Array.Sort(_turnSpawnData, SortByCratesInScene);
          }
          else
          {
              // A missing table becomes empty, so NextTurn's chance loop does nothing.
              _turnSpawnData = new CrateManager.ChanceToSpawn[0];
          }
      }
    }

    _view = this.gameObject.GetComponent<ReplicationView>();
    if (_view == null)
      _view = this.gameObject.AddComponent<ReplicationView>();

    // Observing this component makes the view call OnSerializeView to sync the flags and the
    // occupied points.
    _view.observed = this;
    _view.stateSynchronization = NetworkStateSynchronization.ReliableDeltaCompressed;
    _view.migrationSynchronization = NetworkMigrationSynchronization.None;

    // Init runs last because its spawns send RPCs through _view.
    Init();
  }

  // Use this for initialization
  void Start()
  {

  }

  // Update is called once per frame
  void Update()
  {

  }

  /// <summary>
  /// Rebuilds the locator arrays and places the opening crates and chest; in the tutorial it only
  /// collects locators.
  /// </summary>
  public void Init()
  {
    // Don't spawn crates in the Tutorial level
    var gameMode = GameAttributes.GetGameMode();
    bool tutorial = gameMode == GameAttributes.GameModeType.Tutorial;
    // Init always switches back to the default set, so the initial crates come from it, and
    // another set must be chosen after Init.
    UseDefaultSpawnData();

    _respawnVault = false;

    GameObject locators = GameObject.Find("Locators");
    if (locators != null)
    {
      GameObject crateLocators = EB.Util.GetObjectExactMatch(locators, "Crates");
      if (crateLocators != null)
      {
        int numSpawns = crateLocators.transform.GetChildCount();
        _spawnPoints = new Transform[numSpawns];
        for (int i = 0; i < numSpawns; ++i)
        {
          _spawnPoints[i] = crateLocators.transform.GetChild(i);
          Manager.RegisterPrefab(_spawnPoints[i]);
        }

        if (!tutorial)
        {
          // Both bounds are clamped to the locator count. Integer Random.Range excludes its
          // maximum: min 2 and max 5 give 2 to 4 crates, and min equal to max gives exactly min.
          initialSpawnMin = Mathf.Clamp(initialSpawnMin, 0, numSpawns);
          initialSpawnMax = Mathf.Clamp(initialSpawnMax, 0, numSpawns);
          int numToSpawn = UnityEngine.Random.Range(initialSpawnMin, initialSpawnMax);
          for (int i = 0; i < numToSpawn; ++i)
          {
            // Only the host spawns; on other peers SpawnRandomCrate returns without doing
            // anything.
            SpawnRandomCrate();
          }
        }
      }
      GameObject chestLocators = EB.Util.GetObjectExactMatch(locators, "Chests");
      if (chestLocators != null)
      {
        int numSpawns = chestLocators.transform.GetChildCount();
        _chestSpawnPoints = new Transform[numSpawns];
        for (int i = 0; i < numSpawns; ++i)
        {
          _chestSpawnPoints[i] = chestLocators.transform.GetChild(i);
          Manager.RegisterPrefab(_chestSpawnPoints[i]);
        }
        
        if (!tutorial)
        {
          SpawnChest();
        }
      }
    }
  }
  
  /// <summary>
  /// Scales spawn chances by player count: 2 players give 0.5 and 3 give 0.75; any other count,
  /// including 0 or 1, gives 1.
  /// </summary>
  private float GetChanceToSpawnMultiplierByPlayer(int numPlayers)
  {
    switch (numPlayers)
    {
    case 2:
        return 0.5f;
    case 3:
        return 0.75f;
    default: // 4+ players
      return 1f;
    }
  }

  /// <summary>
  /// TuningManager works on a component, so the active array is wrapped in a CrateSpawnData on a
  /// throwaway GameObject, tuned under "cratespawndata.&lt;key&gt;", read back and the object
  /// destroyed. The same array reference is passed in, so any value tuning writes into its elements
  /// also lands in the stored set.
  /// </summary>
  void ApplyTuning(string key)
  {
    key = "cratespawndata." + key;

    TuningManager tm = Hub.Instance.TuningManager;

    GameObject tmp = new GameObject(key);

    CrateSpawnData data = tmp.AddComponent<CrateSpawnData>();
    data._spawnData = _activeSpawnData;

    tm.Apply(data, key);
    _activeSpawnData = data._spawnData;

    GameObject.Destroy(tmp);
  }

  /// <summary>
  /// Falls back to the default set when no campaign asset was loaded; the tuning key is the asset's
  /// object name.
  /// </summary>
  public void UseCampaignSpawnData()
  {
      if (_campaignSpawnData != null)
      {
          _activeSpawnData = _campaignSpawnData;
          ApplyTuning(this.campaignSpawnData.name);
      }
      else
      {
          UseDefaultSpawnData();
      }
  }
  
  public void UseChampionshipSpawnData()
  {
      if (_championshipSpawnData != null)
      {
          _activeSpawnData = _championshipSpawnData;
          ApplyTuning(this.championshipSpawnData.name);
      }
      else
      {
          UseDefaultSpawnData();
      }
  }

  /// <summary>
  /// Default data is tuned under the fixed key "DefaultCrateSpawnData".
  /// </summary>
  public void UseDefaultSpawnData()
  {
      _activeSpawnData = _spawnData;
      ApplyTuning("DefaultCrateSpawnData");
  }

  public void UsePrivateSpawnData()
  {
      if (_privateSpawnData != null)
      {
          _activeSpawnData = _privateSpawnData;
          ApplyTuning(this.privateSpawnData.name);
      }
      else
      {
          UseDefaultSpawnData();
      }
  }

  /// <summary>
  /// Host only, and only with the default or championship set active; the key takes a free crate
  /// locator like any crate.
  /// </summary>
  private void SpawnKey()
  {
    if (_spawnPoints != null && Manager.IsHost == true)
    {
      if (_activeSpawnData == _spawnData || _activeSpawnData == _championshipSpawnData)
      {
        int spawnIndex = GetSpawnIndex(keyPrefab);
        if (spawnIndex >= 0)
        {
          _view.RPC("DoSpawnKey", RPCMode.All, _spawnPoints[spawnIndex].position, _spawnPoints[spawnIndex].rotation, spawnIndex);
        }
      }
    }
  }

  /// <summary>
  /// Weighted pick by Chance. With chances 1 and 3, total is 4; r = 2.5 fails the first cumulative
  /// sum (1) and passes the second (4), giving index 1. The float Random.Range can return total
  /// itself, which is why the test is &lt;=.
  /// </summary>
  private int FindRandomChest()
  {
    float total = 0f;
    foreach (var chest in chestPrefabs)
      total += chest.Chance;

    float r = UnityEngine.Random.Range(0, total);

    float prev = 0f;
    for (int i = 0; i < chestPrefabs.Length; i++)
    {
      var chest = chestPrefabs[i];

      prev += chest.Chance;
      if (r <= prev)
        return i;
    }

    // Reached only if no cumulative sum reached r; picks uniformly.
    return UnityEngine.Random.Range(0, chestPrefabs.Length);
  }

  private void SpawnChest()
  {
    if (Manager.IsHost == true)
    {
      if (_activeSpawnData == _spawnData || _activeSpawnData == _championshipSpawnData)
      {
        // roll to prevent additional chest being spawned
        float spawnRoll = UnityEngine.Random.Range(0f, 1f);

        // player count multiplier to increase chance of spawn
        float chanceToSpawnMultiplierPerPlayer = 1f;
        Game game = Hub.Instance.GameManager.Game;
        if (game != null)
        {
          int numPlayers = game.Players.Count;
          chanceToSpawnMultiplierPerPlayer = GetChanceToSpawnMultiplierByPlayer(numPlayers);
        }

        bool championship = GameAttributes.GetChampionshipMode(GameAttributes.GetValue(GameAttributes.AttributeType.Championship)) == GameAttributes.ChampionshipType.kOn;
        float chance = (championship ? Tuning.Instance.Chest_ChanceToSpawnChampionship : Tuning.Instance.Chest_ChanceToSpawn);
        if (!_chestSpawned && spawnRoll < chance * chanceToSpawnMultiplierPerPlayer)
        {
          if (_chestSpawnPoints != null)
          {
            // Every chest locator starts as a candidate; chests are not recorded in
            // _occupiedSpawnPoints, so occupancy is not checked here.
            List<int> validPoints = new List<int>();
            for (int i = 0; i < _chestSpawnPoints.Length; ++i)
              validPoints.Add(i);

            // now pick a chest type
            int index = FindRandomChest();

            GameObject chestPrefab = chestPrefabs[index].Prefab;
            if (chestPrefab == null)
            {
              EB.Debug.LogError("null chest prefabs at index " + index);
              return;
            }

            Crate chestCrate = chestPrefab.GetComponent<Crate>();
            // widthBuffer becomes the horizontal half-extent of the player box, and depthBuffer is
            // added to the terrain distance to set how far the box reaches down.
            float heightBuffer = 0, halfWidth = 0;
            if (chestCrate)
            {
              heightBuffer = chestCrate.widthBuffer;
              halfWidth = chestCrate.depthBuffer;
            }

            // Find points to fit that chest
            for (int j = 0; j < validPoints.Count;)
            {
              int i = validPoints[j];

              float terrainDistance = TestForTerrain(_chestSpawnPoints[i]);
              if (terrainDistance > 0)
              {
                if (TestForPlayers(_chestSpawnPoints[i], heightBuffer, terrainDistance + halfWidth))
                {
                  EB.Debug.Log("Rejecting spawn point because of player contact!");
                  validPoints.Remove(i);
                }
                else
                  j++;
              }
              else
              {
                EB.Debug.Log("Rejecting spawn point because there's no terrain!");
                validPoints.Remove(i);
              }
            }

            if (validPoints.Count > 0)
            {
              int spawnIndex = validPoints[UnityEngine.Random.Range(0, validPoints.Count)];

              // Both the locator index and the chest index are sent, so each peer builds the same
              // chest from its own chestPrefabs.
              _view.RPC("DoSpawnChest", RPCMode.All, _chestSpawnPoints[spawnIndex].position, _chestSpawnPoints[spawnIndex].rotation, spawnIndex, index);
            }
            else
            {
              EB.Debug.Log("Unable to spawn a chest, no valid spawn points");
            }
          }
        }
      }
    }
  }

  /// <summary>
  /// Spawns the key at an arbitrary transform; locator index -1 never matches a real locator, but
  /// the entry still counts toward NextTurn's crate count.
  /// </summary>
  public void SpawnKey(Transform transform)
  {
    if (Manager.IsHost == true)
    {
      _view.RPC("DoSpawnKey", RPCMode.All, transform.position, transform.rotation, -1);
    }
  }

  /// <summary>
  /// Draws a type, then an item within it, resolves the prefab, and finds a locator that fits that
  /// prefab's buffers.
  /// </summary>
  public void SpawnRandomCrate()
  {
    if (_spawnPoints != null && Manager.IsHost == true)
    {
      int type = GetTypeIndexToSpawn();
      int index = GetItemIndexToSpawn(type);
      GameObject crateToSpawn = GetCrateToSpawn(type, index);

      int spawnIndex = GetSpawnIndex(crateToSpawn);
      if (spawnIndex >= 0)
      {
        // Type and item indices are sent instead of a prefab, so every peer resolves the prefab
        // from its own active set.
        _view.RPC("SpawnCrate", RPCMode.All, type, index, _spawnPoints[spawnIndex].position, _spawnPoints[spawnIndex].rotation, spawnIndex);
      }
    }
  }

  public void SpawnSP()
  {
    if (_spawnPoints != null && Manager.IsHost == true)
    {
      // Always item 0 of type 6, so the active set needs an entry of that type.
      int type = 6; // Championship SP item type
      int index = 0;
      GameObject crateToSpawn = GetCrateToSpawn(type, index);

      int spawnIndex = GetSpawnIndex(crateToSpawn);
      if (spawnIndex >= 0)
      {
        _view.RPC("SpawnCrate", RPCMode.All, type, index, _spawnPoints[spawnIndex].position, _spawnPoints[spawnIndex].rotation, spawnIndex);
      }
    }
  }

  public void SpawnCoin()
  {
    // Type 5 is the id that RespawnVault and SpawnCrate treat as the vault; the item is drawn by
    // weight.
    int type = 5;
    int index = GetItemIndexToSpawn(type);
    GameObject crateToSpawn = GetCrateToSpawn(type, index);

    int spawnIndex = GetSpawnIndex(crateToSpawn);
    if (spawnIndex >= 0)
    {
      _view.RPC("SpawnCrate", RPCMode.All, type, index, _spawnPoints[spawnIndex].position, _spawnPoints[spawnIndex].rotation, spawnIndex);
    }
  }

  /// <summary>
  /// The flag is cleared before trying, so if no locator is free the vault is not retried until
  /// VaultDestroyed sets the flag again.
  /// </summary>
  private void RespawnVault()
  {
    if (_respawnVault)
    {
      _respawnVault = false;
      if (_spawnPoints != null && Manager.IsHost == true)
      {
        int type = 5; // Vault type
        int index = _vaultIndex;
        GameObject crateToSpawn = GetCrateToSpawn(type, index);

        int spawnIndex = GetSpawnIndex(crateToSpawn);
        if (spawnIndex >= 0)
        {
          _view.RPC("SpawnCrate", RPCMode.All, type, index, _spawnPoints[spawnIndex].position, _spawnPoints[spawnIndex].rotation, spawnIndex);
        }
      }
    }
  }

  /// <summary>
  /// Order per turn: a chest if none exists, otherwise a key if none exists, then a pending vault
  /// respawn, then at most one chance-based crate, and finally OnPlayerTurnStart is broadcast to
  /// this object and its children.
  /// </summary>
  public void NextTurn(uint playerId)
  {
    if (!_chestSpawned)
    {
      SpawnChest();
    }
    else if (!_keySpawned)
    {
      SpawnKey();
    }
    if (_respawnVault)
    {
      RespawnVault();
    }
    // Counts every occupied entry, keys and vault included.
    int crateCount = _occupiedSpawnPoints.Keys.Count;
    int i = 0;
    for (; i < _turnSpawnData.Length; i++)
    {
      ChanceToSpawn spawndata = _turnSpawnData[i];
      // Uses the first sorted row whose threshold is at least the current count, then breaks, so
      // there is one roll per turn; if the count exceeds every threshold, nothing spawns.
      if (spawndata.cratesInScene >= crateCount)
      {
        float rand = UnityEngine.Random.Range(0f, 1f);
        float chanceToSpawnMultiplierPerPlayer = 1.0f;
        Game game = Hub.Instance.GameManager.Game;
        if (game != null)
          chanceToSpawnMultiplierPerPlayer = GetChanceToSpawnMultiplierByPlayer(game.Players.Count);

        if (rand < spawndata.chanceToSpawn * chanceToSpawnMultiplierPerPlayer)
        {
          SpawnRandomCrate();
        }
        break;
      }
    }

    this.gameObject.BroadcastMessage("OnPlayerTurnStart", playerId, SendMessageOptions.DontRequireReceiver);
  }

  /// <summary>
  /// Scripted spawn: a local Instantiate with no RPC and no occupancy tracking, at the locator
  /// whose name matches spawnPoint, with a world tutorial arrow added; nothing happens if no name
  /// matches.
  /// </summary>
  public void SequenceSpawnCrate(GameObject prefab, Crate.Type crateType, string spawnPoint, string tutorialId, Vector3 tutorialArrowOffset)
  {
    if (prefab != null)
    {
      Transform spawnLocator = null;
      if (crateType == Crate.Type.kChest)
      {
        // Find the proper locator
        foreach (Transform locator in _chestSpawnPoints)
        {
          if (locator.name == spawnPoint)
          {
            spawnLocator = locator;
            break;
          }
        }
      }
      else
      {
        // Find the proper locator
        for (int i = 0; i < _spawnPoints.Length; ++i)
        {
          Transform locator = _spawnPoints[i];
          if (locator.name == spawnPoint)
          {
            spawnLocator = locator;
            break;
          }
        }
      }

      // Spawn it
      if (spawnLocator != null)
      {
        GameObject crateObject = Instantiate(prefab, spawnLocator.position, spawnLocator.rotation) as GameObject;
        if (crateObject != null)
        {
          UITutorialArrow arrow = crateObject.AddComponent<UITutorialArrow>();
          arrow.tutorialId = tutorialId;
          arrow.offset = tutorialArrowOffset;
          arrow.arrowType = BigArrow.ArrowType.World;
        }
      }
    }
  }

  /// <summary>
  /// Runs on every peer; records the key's view against its locator and sets _keySpawned so
  /// NextTurn stops spawning keys.
  /// </summary>
  [RPC]
  void DoSpawnKey(Vector3 position, Quaternion rotation, int spawnIndex)
  {
    if (keyPrefab != null)
    {
      GameObject crateObject = Instantiate(keyPrefab, position, rotation) as GameObject;
      ReplicationView crateView = crateObject.GetComponent<ReplicationView>();
      if (crateView == null)
        crateView = crateObject.AddComponent<ReplicationView>();

      _occupiedSpawnPoints[crateView.viewId] = spawnIndex;

      _keySpawned = true;
    }
  }

  /// <summary>
  /// chestIndex arrives over the network, so it is bounds-checked before use; the chest is tracked
  /// in _cratesInScene only, so it never blocks crate locators.
  /// </summary>
  [RPC]
  void DoSpawnChest(Vector3 position, Quaternion rotation, int spawnIndex, int chestIndex)
  {
    if (chestPrefabs == null || chestIndex < 0 || chestIndex >= chestPrefabs.Length || chestPrefabs[chestIndex] == null)
    {
      EB.Debug.LogWarning("Invalid chest index " + chestIndex);
      return;
    }

    GameObject chestPrefab = chestPrefabs[chestIndex].Prefab;

    if (chestPrefab != null)
    {
      GameObject crateObject = Instantiate(chestPrefab, position, rotation) as GameObject;
      ReplicationView crateView = crateObject.GetComponent<ReplicationView>();
      if (crateView == null)
        crateView = crateObject.AddComponent<ReplicationView>();

      _cratesInScene.Add(crateObject);

      _chestSpawned = true;
    }
  }

  /// <summary>
  /// Runs on every peer; a type/item pair missing from the local active set gives a null prefab and
  /// spawns nothing. Type 5 is parented under the manager, and its item index is kept for
  /// RespawnVault.
  /// </summary>
  [RPC]
  void SpawnCrate(int crateType, int crateIndex, Vector3 position, Quaternion rotation, int spawnIndex)
  {
    GameObject crateToSpawn = GetCrateToSpawn(crateType, crateIndex);

    if (crateToSpawn != null)
    {
      GameObject crateObject = Instantiate(crateToSpawn, position, rotation) as GameObject;
      ReplicationView crateView = crateObject.GetComponent<ReplicationView>();
      if (crateView == null)
        crateView = crateObject.AddComponent<ReplicationView>();

      _cratesInScene.Add(crateObject);

      _occupiedSpawnPoints[crateView.viewId] = spawnIndex;

      if ( crateType == 5 )
      {
          _vaultIndex = crateIndex;
          crateObject.transform.parent = this.gameObject.transform;
      }
    }
  }

  /// <summary>
  /// Sent in buffered mode, unlike the spawn RPCs, which use All.
  /// </summary>
  public void VaultPickup(bool slotAvailable, string itemName, string playerName)
  {
      _view.RPC("DoVaultPickup", RPCMode.AllBuffered, slotAvailable, itemName, playerName);
  }
  
  /// <summary>
  /// When the vault is full, the picking player sees the local message and everyone else sees the
  /// remote message with that player's name.
  /// </summary>
  [RPC]
  void DoVaultPickup(bool slotAvailable, string itemName, string playerName)
  {
      GameHUD hud = Setup.Instance.GetComponent<HUD>().HudObject.GetComponent<GameHUD>();
      if (slotAvailable)
      {
          string msg = Crate.GetPickupMessage(playerName, itemName, 1);
          hud.ShowMessage2(msg, Tuning.Instance.Timer_CratePickup);
      }
      else
      {
          Player localPlayer = LevelData.Instance.GetPlayer();
          if (localPlayer.PlayerName == playerName)
              hud.ShowMessage2(Localizer.Format("ID_GAME_MESSAGE_VAULT_FULL_LOCAL"), Tuning.Instance.Timer_CratePickup);
          else
              hud.ShowMessage2(Localizer.Format("ID_GAME_MESSAGE_VAULT_FULL_REMOTE", playerName), Tuning.Instance.Timer_CratePickup);
      }
  }
  
  /// <summary>
  /// Candidates are locators not present among the occupied values; each must then have terrain
  /// below it and no player in its box. The result is a uniform pick among the survivors, or -1.
  /// For example, with 4 locators, point 1 occupied and point 3 over empty space, the pick is 0 or
  /// 2.
  /// </summary>
  private int GetSpawnIndex(GameObject cratePrefab)
  {
    List<int> availablePoints = new List<int>();

    for (int i = 0; i < _spawnPoints.Length; ++i)
    {
      bool occupied = false;
      foreach (int occupiedPoint in _occupiedSpawnPoints.Values)
      {
        if (occupiedPoint == i)
        {
          occupied = true;
        }
      }

      if (!occupied)
      {
        availablePoints.Add(i);
      }
    }

    Crate crate = cratePrefab.GetComponent<Crate>();
    float heightBuffer = 0, halfWidth = 0;
    if (crate)
    {
      heightBuffer = crate.widthBuffer;
      halfWidth = crate.depthBuffer;
    }

    // The same remove-or-advance loop as in SpawnChest: i only advances when a point is kept.
    for (int i = 0; i < availablePoints.Count; )
    {
      int index = availablePoints[i];

      float terrainDistance = TestForTerrain(_spawnPoints[index]);
      if (terrainDistance > 0)
      {
        if (TestForPlayers(_spawnPoints[index],heightBuffer,terrainDistance+halfWidth))
        {
          EB.Debug.Log("Rejecting spawn point because of player contact!");
          availablePoints.Remove(index);
        }
        else
          i++;
      }
      else
      {
        EB.Debug.Log("Rejecting spawn point because there's no terrain!");
        availablePoints.Remove(index);
      }
    }

    if (availablePoints.Count > 0)
    {
      return availablePoints[UnityEngine.Random.Range(0, availablePoints.Count)];
    }
    
    return -1;
  }

  // tests if there is any terrain within range, returns the distance in that case or -1
  private float TestForTerrain(Transform spawnPoint)
  {
    // Casts 1000 units along the locator's negative up axis in the 2D world and returns the
    // distance to the nearest non-player fixture, or -1 if there is none.
    FVector2 start = FSHelper.Vector3ToFVector2(spawnPoint.position);
    FVector2 dir = FSHelper.Vector3ToFVector2(spawnPoint.up) * -1;

    float distance = 1000; // limit length

    FarseerPhysics.Dynamics.World world = FSWorldComponent.PhysicsWorld;
    bool hit = false;
    FVector2 hitPoint = FVector2.Zero;
    // Returning fraction clips the ray, so each later hit is closer and the final hitPoint is the
    // nearest one; returning -1 skips player fixtures.
    world.RayCast((fixture, point, normal, fraction) =>
                  {
                      if (fixture.Body.UserTag != "Player")
        {
          hit = true;
          hitPoint = point;

          return fraction;
        }

        return -1;
    }
    , start, start + dir * distance);

    if (hit)
    {
      return (hitPoint - start).Length();
    }

    return -1f;
  }

  private bool TestForPlayers(Transform spawnPoint,float width,float length)
  {
    // Axis-aligned box from x-width to x+width that reaches length units below the locator and
    // ends at its height.
    FVector2 min = new FVector2(spawnPoint.position.x - width, spawnPoint.position.y - length);
    FVector2 max = new FVector2(spawnPoint.position.x + width,spawnPoint.position.y);

    bool playerHit = false;
    FarseerPhysics.Collision.AABB aabb = new FarseerPhysics.Collision.AABB(min,max);
    // The callback returns false on the first player fixture to stop the query early.
    FSWorldComponent.PhysicsWorld.QueryAABB(fixture => 
    {
      if (fixture.Body.UserTag == "Player")
      {
        playerHit = true;
        return false;
      }
      return true;
    },ref aabb);

    return playerHit;
  }

  /// <summary>
  /// Weighted pick over typeWeight that returns the crateType value, not the array index. With
  /// weights 2, 1, 1 and rand 2.5, the running sums are 2 (fails) and 3 (passes), so the second
  /// type is chosen. When all weights are zero, nothing exceeds rand, and the result is -1 with a
  /// warning.
  /// </summary>
  private int GetTypeIndexToSpawn()
  {
    float maxWeight = 0.0f;
    foreach (TypeSpawningData typeData in _activeSpawnData)
    {
      maxWeight += typeData.typeWeight;
    }

    float rand = UnityEngine.Random.Range(0.0f, maxWeight);
    float currentWeight = 0.0f;

    for (int i = 0; i < _activeSpawnData.Length; ++i)
    {
      TypeSpawningData typeData = _activeSpawnData[i];
      currentWeight += typeData.typeWeight;

      if (currentWeight > rand)
      {
        return (int)_activeSpawnData[i].crateType;
      }
    }

    EB.Debug.LogWarning("Something strange happened here, none of the types were picked? Random = "+rand);
    return -1;
  }

  /// <summary>
  /// Finds the first entry of the requested type and draws an item by weight the same way; returns
  /// -1 with an error if no entry has that type.
  /// </summary>
  private int GetItemIndexToSpawn(int typeIndex)
  {
    int indexInActiveTypes = -1;
    for (int i = 0; i < _activeSpawnData.Length; ++i)
    {
      if ((int)_activeSpawnData[i].crateType == typeIndex)
      {
        indexInActiveTypes = i;
        break;
      }
    }
    if (indexInActiveTypes != -1)
    {
      TypeSpawningData typeData = _activeSpawnData[indexInActiveTypes];
      ItemSpawningData[] itemData = typeData.itemData;
      float maxWeight = 0.0f;
      foreach (ItemSpawningData item in itemData)
      {
        maxWeight += item.itemWeight;
      }

      float rand = UnityEngine.Random.Range(0.0f, maxWeight);
      float currentWeight = 0.0f;

      for (int i = 0; i < itemData.Length; ++i)
      {
        ItemSpawningData item = itemData[i];
        currentWeight += item.itemWeight;

        if (currentWeight > rand)
        {
          return i;
        }
      }

      EB.Debug.LogWarning("Something strange happened here, none of the items in type "+typeIndex+" were picked? Random = " + rand);
      return -1;
    }

    EB.Debug.LogError("Attempting to use an out of bounds typeIndex " + typeIndex + ", there are "+_activeSpawnData.Length+" types in the data!");

    return -1;
  }

  /// <summary>
  /// Matches the first entry of the given type and returns the item prefab, or null when the type
  /// is missing or the index is out of range.
  /// </summary>
  private GameObject GetCrateToSpawn(int type, int index)
  {
    int indexInActiveTypes = -1;
    for (int i = 0; i < _activeSpawnData.Length; ++i)
    {
      if ((int)_activeSpawnData[i].crateType == type)
      {
        indexInActiveTypes = i;
        break;
      }
    }
    if (indexInActiveTypes != -1)
    {
      TypeSpawningData typeData = _activeSpawnData[indexInActiveTypes];
      if (index < typeData.itemData.Length && index >= 0)
      {
        return typeData.itemData[index].itemPrefab;
      }
    }

    return null;
  }

  /// <summary>
  /// Frees the object's locator on this peer; only the owning peer destroys a replicated object
  /// through Manager, and objects without a view are destroyed locally.
  /// </summary>
  public void DestroyCrate( GameObject obj )
  {
      ReplicationView crateView = obj.GetComponent<ReplicationView>();

      if ( crateView != null )
      {
          _occupiedSpawnPoints.Remove(crateView.viewId);

          if ( crateView.isMine )
              Manager.Destroy(obj);
      }
      else
         Destroy(obj);
  }

  /// <summary>
  /// Lets the next NextTurn spawn a key again.
  /// </summary>
  public void KeyDestroyed()
  {
    _keySpawned = false;
  }

  /// <summary>
  /// Re-enables chest rolls in NextTurn.
  /// </summary>
  public void ChestDestroyed()
  {
    _chestSpawned = false;
  }

  /// <summary>
  /// Queues a vault respawn for the next NextTurn.
  /// </summary>
  public void VaultDestroyed()
  {
    _respawnVault = true;
  }

  /// <summary>
  /// Writes the three flags in a fixed order, then ViewId/index pairs until the stream ends; the
  /// reader clears its map first, so it matches the writer's map exactly.
  /// </summary>
  void OnSerializeView(EB.BitStream stream)
  {
    stream.Serialize(ref _keySpawned);
    stream.Serialize(ref _chestSpawned);
    stream.Serialize(ref _respawnVault);

    if (stream.isReading)
    {
        _occupiedSpawnPoints.Clear();
        while (stream.DataAvailable)
        {
            ViewId viewId = new ViewId();
            int spawnIndex = 0;

            stream.Serialize(ref viewId);
            stream.Serialize(ref spawnIndex);

            _occupiedSpawnPoints[viewId] = spawnIndex;
        }
    }
    else
    {
        foreach (var pair in _occupiedSpawnPoints)
        {
            ViewId viewId = pair.Key;
            int spawnIndex = pair.Value;

            stream.Serialize(ref viewId);
            stream.Serialize(ref spawnIndex);
        }
    }
  }
}
