/*
 * Builds and runs a destructible 2D battle level as a single scene-wide component. Awake reads the
 * serialized collision regions and nav grid into TerrainBody objects and a NavWorld, creates a
 * paused Farseer world and a camera-parented background, and registers networking. Update polls
 * until every session player has registered and then calls StartGame; the RPC methods then drive
 * turns, deaths, celebration and the end-of-game rewards. Each BlastHole feeds two collections:
 * Update drains _holes one per frame to erase texels from the visual terrain and clear nav cells,
 * while the Booler coroutine drains _holeBuffer every _boolInterval seconds, subtracting circles
 * from the terrain polygons and rebuilding their physics bodies.
 */
using UnityEngine;
using Transform = UnityEngine.Transform;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using FarseerPhysics.Common;
using System.IO;
using EB.Sparx;
using EB.Sequence;
using EB.Replication;
using System;
using FarseerPhysics.Collision;
using Terrain;
using Microsoft.Xna.Framework;
using FarseerPhysics.Dynamics;

/// <summary>
/// Awake stores the instance in the static _this that Instance returns, so a later LevelData
/// replaces the earlier one as the shared instance.
/// </summary>
public class LevelData : MonoBehaviour
{
    #region CONSTANTS
    // Magic number: this scales pixels to the world, important for physics and Unity
    public const float Px2World = 0.1f;
    
    // Just the reciprocal. Handy for scaling in reverse, if need be.
    public const float World2Px = 10.0f;
    
    /// <summary>
    /// Starting gameplay width in world units. With the fixed GameplayAspect of 2, GameplayHeight
    /// comes out at 51.2.
    /// </summary>
    private const float cGameplayWidth = 102.4f;
    /// <summary>
    /// Upper bound on visible height; Awake caps the camera's OrthoMax at half of it, 38.4 units.
    /// </summary>
    private const float maxViewHeight = 76.8f;

    public const float DefaultGameplayWidth = cGameplayWidth;
    /// <summary>
    /// Matches the eight entries in the default spawnPoints array.
    /// </summary>
    public const int _maxSpawnPoints = 8; 
    /// <summary>
    /// Awake places the background this far along the camera's local forward axis, behind the
    /// terrain, and UpdateBG leaves the z value alone.
    /// </summary>
    public const float _backgroundDistance = 100.0f;
    #endregion

    #region PUBLIC FIELDS

    // Editor Serialized
    [HideInInspector]
    public int collisionRegionsInX, collisionRegionsInY;
    /// <summary>
    /// One entry per collision region in row-major order with X varying fastest.
    /// BuildCollisionFromSerialized turns entry i into the TerrainBody for column i %
    /// collisionRegionsInX and row i / collisionRegionsInX.
    /// </summary>
    [HideInInspector]
    public CollisionRegionInfo[] _collisionRegions;
    /// <summary>
    /// Size of the navigation grid. _navCells is its flat cell array, and _cellDim is the side of
    /// one cell; BuildNavWorldFromSerialized passes all of them to NavWorld unchanged.
    /// </summary>
    [HideInInspector]
    public int _cellsInX, _cellsInY;
    [HideInInspector]
    public float _cellDim;
    [HideInInspector]
    public int[] _navCells;
    /// <summary>
    /// Texture that CreateBackground puts on the background quad.
    /// </summary>
    public Texture2D background;
    [HideInInspector]
    public string collisionTextureGUID;
    [HideInInspector]
    public string visualTextureGUID;
    /// <summary>
    /// GPU subtraction material. Start leaves it null when the shader is unsupported or the render
    /// texture can't be created, and a null value sends RenderNextHole down the CPU path.
    /// </summary>
    private Material _subtraction;
    /// <summary>
    /// Render target that holds the damaged visual terrain on the GPU path. CreateLevel prefers it
    /// over visualTexture as the level's main texture.
    /// </summary>
    private RenderTexture _rt;
    private GameObject _backgroundObject, _player;
    private static LevelData _this;
    private Body _body;
    /// <summary>
    /// Taken from the renderer's material in Awake. On the CPU path Start swaps it for an
    /// instantiated copy so that SetPixel edits the copy, and OnDestroy destroys it only when its
    /// name contains "Clone".
    /// </summary>
    private Texture2D visualTexture;
    /// <summary>
    /// Set once in Awake from the screen size in pixels times Px2World, so it does not follow later
    /// camera zoom.
    /// </summary>
    private float _viewWidth;
    private float _viewHeight;

    public float CellDim { get { return _cellDim; } }
    private FSWorldComponent _world;
    public static LevelData Instance
    {
        get
        {
            return _this;
        }
    }

    /// <summary>
    /// World units per screen pixel: the orthographic size doubled is the visible height. For
    /// example, size 25.6 on a 512-pixel-high screen gives 0.1.
    /// </summary>
    public float ScreenScale
    {
        get { return Camera.mainCamera.orthographicSize * 2 / Screen.height; }
    }
    #endregion

    #region PRIVATE FIELDS
    // Should we respawn dead players?
    public bool enableRespawn, enableLocalPlayerRespawn;
    /// <summary>
    /// Set in Awake from the game attributes. When true, SpawnPlayer and SpawnAI skip the shuffled
    /// Campaign+ spawn list.
    /// </summary>
    private bool isChampionship = false;
    private float _gameplayWidth = cGameplayWidth;
    private float _bgHeight;
    private float _bgWidth;
    private bool _started = false;
    /// <summary>
    /// Session player count seen on the previous TryToStartGame poll; 0 until the first poll.
    /// </summary>
    private int NumOfPlayers;
    /// <summary>
    /// One body per collision region. Loops over it check for null entries before use.
    /// </summary>
    private TerrainBody[] _terrainBodies;
    private List<Vertices> _revisedVerts;	// Holds land with holes in it.
    private int _myPlayerIndex;
    /// <summary>
    /// Spawn points shuffled by DetermineSpawnPoints, one per replication player. SpawnPlayer and
    /// SpawnAI take and remove entries from the front.
    /// </summary>
    private List<SpawnPoint> _sp_SpawnPoints;
    private Navigation.NavWorld _navWorld;
    private List<Vertices> _intermediateHulls;

    // Serialized resources.
    public float _worldScale = 1.1f;
    /// <summary>
    /// Width-to-height ratio of the background quad built by CreateBackground.
    /// </summary>
    private float _backgroundAspect = 2.0f;
    /// <summary>
    /// Extra scale on the background so that it covers slightly more than the visible area;
    /// UpdateBG multiplies it in each frame.
    /// </summary>
    private float _backgroundScale = 1.1f;
    /// <summary>
    /// Positions are normalized gameplay coordinates. x 0.02 and 0.98 at y 1.0 map to (2.048, 51.2)
    /// and (100.352, 51.2) with the default 102.4 width: the top-left and top-right corners. The
    /// first four entries are primary and the last four are not, alternating left and right.
    /// </summary>
    public SpawnPoint[] spawnPoints = new SpawnPoint[]{new SpawnPoint{_primary=true, _pos= new Vector2(0.02f,1.0f)}, new SpawnPoint{_primary=true, _pos= new Vector2(0.98f, 1.0f)}, 
                                                       new SpawnPoint{_primary=true, _pos= new Vector2(0.02f,1.0f)}, new SpawnPoint{_primary=true, _pos= new Vector2(0.98f, 1.0f)}, 
                                                        new SpawnPoint{_pos= new Vector2(0.02f,1.0f) }, new SpawnPoint{_pos= new Vector2(0.98f, 1.0f)}, 
                                                          new SpawnPoint{_pos= new Vector2(0.02f,1.0f)}, new SpawnPoint{_pos= new Vector2(0.98f, 1.0f)}};
    /// <summary>
    /// Intended count of spawn points in use, within [0, _maxSpawnPoints].
    /// </summary>
    [HideInInspector]
    public int _activeSpawnPoints = 4;      //[0, _maxSpawnPoints]

    /// <summary>
    /// Registered players keyed by their ReplicationView instantiatorId, which is the id the RPCs
    /// pass as playerId.
    /// </summary>
    private Dictionary<uint, Player> _playerMap = new Dictionary<uint, Player>();
    /// <summary>
    /// Holes waiting to be erased from the visual terrain and nav grid. Update dequeues one per
    /// frame.
    /// </summary>
    private Queue<Hole> _holes = new Queue<Hole>();
    /// <summary>
    /// Seconds between Booler passes, so physics terrain changes in batches rather than on every
    /// blast.
    /// </summary>
    private float _boolInterval = 0.2f;
    /// <summary>
    /// Holes waiting to be cut from the physics polygons. Booler drains all of them in one pass and
    /// then clears the list.
    /// </summary>
    private List<Hole> _holeBuffer = new List<Hole>();
    private List<AABB> _BOOL_CANDIDATES = new List<AABB>();
    /// <summary>
    /// Rolling log of at most _maxTimeInfos entries, with the oldest dropped first by AddTimeEntry.
    /// </summary>
    private List<TimeInfo> _timeInfos = new List<TimeInfo>();
    /// <summary>
    /// Objects registered for DestructibleRangeQuery; the list may contain destroyed (null) objects
    /// and duplicates.
    /// </summary>
    private List<GameObject> _hitReceivers = new List<GameObject>();
    #endregion

    #region PUBLIC METHODS
    /// <summary>
    /// Maps normalized [0,1] coordinates to gameplay units. GameplayMin is the origin, so this is a
    /// plain scale: (0.5, 0.5) becomes (51.2, 25.6) at the default width.
    /// </summary>
    public Vector2 GameplayNormalizedToGameplay(Vector2 v)
    {
        return new Vector2(v.x * GameplayWidth + GameplayMin.x, v.y * GameplayHeight + GameplayMin.y);
    }

    /// <summary>
    /// Inverse of GameplayNormalizedToGameplay: (51.2, 25.6) becomes (0.5, 0.5) at the default
    /// width.
    /// </summary>
    public Vector2 GameplayToGameplayNormalized(Vector2 v)
    {
        return new Vector2((v.x - GameplayMin.x) / GameplayWidth, (v.y - GameplayMin.y) / GameplayHeight);
    }

    public float GameplayWidth
    {
        get { return _gameplayWidth; }
        set { _gameplayWidth = value; }
    }
    /// <summary>
    /// Height always follows the width through the fixed aspect of 2, so changing GameplayWidth
    /// also changes the height and every normalized mapping.
    /// </summary>
    public float GameplayHeight
    {
        get { return GameplayWidth / GameplayAspect; }
    }
    /// <summary>
    /// Gameplay width enlarged by _worldScale. At the defaults that is 102.4 x 1.1 = 112.64 wide
    /// and 56.32 high.
    /// </summary>
    public float WorldWidth
    {
        get { return GameplayWidth * _worldScale; }
    }
    public float WorldHeight
    {
        get { return WorldWidth / GameplayAspect; }
    }
    // Gameplay space is the area that defines what % of the map a player can be in
    public Vector2 GameplayMin
    {
        get { return new Vector2(0.0f, 0.0f); }
    }
    /// <summary>
    /// Top-right corner of the gameplay rectangle whose bottom-left corner is the origin.
    /// </summary>
    public Vector2 GameplayMax
    {
        get { return new Vector2(GameplayWidth, GameplayHeight); }
    }

    /// <summary>
    /// Visual width in world units (based on camera size)
    /// </summary>
    public float ViewWidth { get { return _viewWidth; } }

    /// <summary>
    /// Visual height in world units (based on camera size)
    /// </summary>
    public float ViewHeight { get { return _viewHeight; } }
    #endregion
    /// <summary>
    /// Fixed width-to-height ratio shared by the gameplay height and world height calculations.
    /// </summary>
    float GameplayAspect { get { return 2.0f; } }

    #region UNITY METHODS

    /// <summary>
    /// Order matters. _gameplayWidth must be set before BuildCollisionFromSerialized, which divides
    /// it into regions. The physics world starts paused until OnNetworkLoadedLevel, and the
    /// background and terrain exist before Start picks the terrain material.
    /// </summary>
    void Awake()
    {
        _this = this;
        enableRespawn = true;

        // Paired with Arsenal.Unload in OnDestroy.
        Arsenal.Load();
        
        new GameObject("scoring", typeof(Scoring));
        
        // The level may have no renderer; visualTexture then stays null and hole rendering only
        // clears nav cells.
        if (renderer != null)
            visualTexture = renderer.material.mainTexture as Texture2D;
        
        _gameplayWidth = cGameplayWidth;
        // For example, a 1024 x 768 screen gives ViewWidth 102.4 and ViewHeight 76.8.
        _viewWidth = Screen.width * Px2World;
        _viewHeight = Screen.height * Px2World;
        // OrthoMax is a half-height. On a 768-pixel screen both terms are 38.4; on a taller screen
        // the 38.4 cap applies.
        Camera.mainCamera.GetComponent<CameraController>().OrthoMax = Mathf.Min(ViewHeight * 0.5f, maxViewHeight * 0.5f);
                
        // Persist and populate the Farseer World.
        _world = gameObject.AddComponent<FSWorldComponent>();
        // Kept paused until OnNetworkLoadedLevel so that bodies don't simulate before players are
        // spawned.
        _world.Paused = true;
        
        // And create its gravity..!
        FSWorldComponent.PhysicsWorld.Gravity = new FVector2(0, Tuning.Instance.World_Gravity);
        
        // A NetworkView observing nothing, so no state is serialized through it.
        gameObject.AddComponent<NetworkView>().observed = null;
        
        // The background is parented to the camera so that it follows it. UpdateBG then moves only
        // its local x and y for parallax.
        _backgroundObject = CreateBackground();
        _backgroundObject.transform.parent = Camera.mainCamera.transform;
        _backgroundObject.transform.localPosition = Vector3.zero + Vector3.forward * _backgroundDistance;

        BuildCollisionFromSerialized();

        BuildNavWorldFromSerialized();


        // Terrain polygons and the visual mesh are laid out from the gameplay origin, so the level
        // object is held at the world origin with no rotation.
        transform.position = Vector3.zero;
        transform.rotation = Quaternion.identity;

        // Registers this object's [RPC] methods and the resources that StartGame and the spawn
        // methods instantiate over the network.
        Manager.RegisterRPCs(this);
        Manager.RegisterResourceFolder("Prefab_Sequences/GameModes");
        Manager.RegisterResource("Player");
        Manager.RegisterResource("PlayerAI");
        Manager.RegisterResource("CrateManager");

        // LateUpdate turns the terrain renderer on while DrawingTerrain is true.
        DrawingTerrain = true;

        // Setup for Championship play
        {
            isChampionship = GameAttributes.GetChampionshipMode(GameAttributes.GetValue(GameAttributes.AttributeType.Championship)) == GameAttributes.ChampionshipType.kOn;
        }
    }

    /// <summary>
    /// Chooses between GPU and CPU terrain destruction before CreateLevel builds the material,
    /// because CreateLevel uses _rt whenever it exists.
    /// </summary>
    void Start()
    {
        // If a visual texture is set, generate our GPU "destruction" material.
        if (visualTexture != null)
        {
            Shader shader = EB.Assets.Load<Shader>("Shaders/Subtraction");

            // An unsupported shader leaves _subtraction null, which selects the CPU fallback
            // below.
            if (shader.isSupported)
            {
                _subtraction = new Material(shader);
                _subtraction.SetVector("_Params", new Vector4(visualTexture.width, visualTexture.height));
                
                // Create render texture
                // Pass-around buffer for our visual terrain. 
                _rt = new RenderTexture(visualTexture.width, visualTexture.height, 0, RenderTextureFormat.ARGB32, RenderTextureReadWrite.Default);
                
                // Creation can fail; the fallback then clears both objects so that RenderNextHole
                // and CreateLevel see the CPU path consistently.
                bool hasCreated = _rt.Create();
                if (!hasCreated)
                {
                    EB.Debug.LogError("Failed to created render texture, falling back to cpu");
                    _subtraction = null;
                    Destroy(_rt);
                    _rt = null;
                }
                else
                {
                    _rt.wrapMode = TextureWrapMode.Clamp;
                    // Copies the level artwork into the render target once; every later hole is
                    // subtracted from this copy.
                    Graphics.Blit(visualTexture, _rt);
                }
            }

            // The CPU path writes texels directly, so it works on an instantiated copy rather than
            // the texture held by the renderer's material.
            if (_subtraction == null)
            {
                // If we can't do the GPU "photoshop", we need to keep a copy of the original level texture.
                visualTexture = (Texture2D)Instantiate(visualTexture);
            }
        }

        CreateLevel();
    }

    /// <summary>
    /// Only a cloned visual texture is destroyed here; the texture read from the renderer in Awake
    /// is left alone.
    /// </summary>
    void OnDestroy()
    {
        if (visualTexture != null && visualTexture.name.Contains("Clone"))
        {
            Destroy(visualTexture);
        }

        Destroy(_rt);
        Destroy(_subtraction);
        Arsenal.Unload();

    }

    /// <summary>
    /// Builds a new transparent material for the terrain, using the render target when the GPU path
    /// is active and the texture otherwise. Calling it again replaces the shared material with a
    /// fresh one.
    /// </summary>
    public void CreateLevel()
    {
        if (renderer != null)
        {
            Material mainMaterial = new Material(Shader.Find("Custom/TransparentFast"));
            if (_rt)
            {
                mainMaterial.mainTexture = _rt;
            }
            else if (visualTexture)
            {
                mainMaterial.mainTexture = visualTexture;
            }

            GetComponent<MeshRenderer>().sharedMaterial = mainMaterial;
        }
    }
    // This function creates a background of screen-filling dimensions, given ortho camera size.
    public GameObject CreateBackground()
    {
        _bgHeight = 1.0f;
        _bgWidth = _bgHeight * _backgroundAspect;

        Material bgMaterial = new Material(Shader.Find("Custom/OpaqueFast"));

        bgMaterial.renderQueue = 0;
        bgMaterial.mainTexture = background;

        Mesh bgMesh = new Mesh();
        bgMesh.vertices = new Vector3[] { 
            new Vector3(-_bgWidth * 0.5f, -_bgHeight * 0.5f, 0.0f), 
            new Vector3(_bgWidth * 0.5f, -_bgHeight * 0.5f, 0.0f), 
            new Vector3(_bgWidth * 0.5f, _bgHeight * 0.5f, 0.0f), 
            new Vector3(-_bgWidth * 0.5f, _bgHeight * 0.5f, 0.0f)
        };

        bgMesh.uv = new Vector2[] { 
             new Vector2(0f, 0f),
             new Vector2(1f, 0f),
             new Vector2(1f, 1f),
             new Vector2(0f, 1f)
        };

        bgMesh.triangles = new int[] {
            0, 3, 2,
            2, 1, 0
        };

        // The current tick count is appended to the object's name.
        GameObject go = new GameObject("background_" + System.DateTime.Now.Ticks.ToString(),
            typeof(MeshRenderer), typeof(MeshFilter));
        go.GetComponent<MeshFilter>().mesh = bgMesh;
        go.renderer.sharedMaterial = bgMaterial;

        return go;
    }

    #region Player registration
    /// <summary>
    /// Players without a ReplicationView are ignored. Registering a second player with the same
    /// instantiatorId replaces the first.
    /// </summary>
    public void RegisterPlayer(Player p)
    {
        if (p.GetComponent<ReplicationView>() != null)
        {
            _playerMap[p.GetComponent<ReplicationView>().instantiatorId] = p;
        }
    }

    public void UnregisterPlayer(Player p)
    {
        if (p.GetComponent<ReplicationView>() != null)
        {
            _playerMap.Remove(p.GetComponent<ReplicationView>().instantiatorId);
        }
    }

    /// <summary>
    /// Yields lazily from the live dictionary, so registering or unregistering a player while a
    /// caller is still iterating throws InvalidOperationException.
    /// </summary>
    public System.Collections.IEnumerable GetPlayers()
    {
        foreach (Player p in _playerMap.Values)
        {
            yield return p;
        }
    }

    /// <summary>
    /// Returns null for an unknown id; callers such as OnPlayerDied and Celebrate use the result
    /// without a null check.
    /// </summary>
    public Player GetPlayer(uint playerId)
    {
        Player p;
        _playerMap.TryGetValue(playerId, out p);
        return p;
    }

    public bool PlayerIsAI(uint playerId)
    {
        Player p;
        if (_playerMap.TryGetValue(playerId, out p))
        {
            return p.IsAI;
        }

        return false;
    }

    /// <summary>
    /// Returns the first registered player, AI or not, whose tutorialId matches, in dictionary
    /// order, or null when none does.
    /// </summary>
    public Player GetAiPlayer(string tutorialId)
    {
        foreach (Player p in _playerMap.Values)
        {
            if (p.tutorialId == tutorialId)
            {
                return p;
            }
        }
        
        return null;
    }
    #endregion

    /// <summary>
    /// Called from Update every frame until _started is set. It waits for a session to exist and
    /// for all of its players to register through RegisterPlayer.
    /// </summary>
    void TryToStartGame()
    {
        if (_started)
        {
            return;
        }

        Game s = EB.Sparx.Hub.Instance.GameManager.Game;
        if (s == null)
        {
            return;
        }

        // Once a count has been recorded, any change in the session's player count makes this
        // client leave the game.
        if (NumOfPlayers != s.Players.Count && NumOfPlayers != 0)
        {
            s.LeaveGame(string.Empty);
        }

        NumOfPlayers = s.Players.Count;

        bool bTutorial = GameAttributes.IsTutorialGameMode();

        // Example: 3 session players with 2 registered keeps waiting. In a tutorial, one
        // registered player is enough to start.
        if (s.Players.Count == _playerMap.Count || (bTutorial && _playerMap.Count == 1))
        {
            _started = true;

            StartGame();
        }
    }

    /// <summary>
    /// Does nothing when level destruction is disabled in DebugSettings. Each hole goes into both
    /// collections: _holes for the per-frame visual and nav update, and _holeBuffer for the batched
    /// physics update in Booler.
    /// </summary>
    public void BlastHole(FVector2 pt, float radius)
    {
        if (!DebugSettings.LevelDestruction)
            return;

        Hole h = new Hole { pt = pt, radius = radius };
        _holes.Enqueue(h);
        _holeBuffer.Add(h);
    }

    // Feeds in a hole, given a point, a texture. Modifies the texture.
    void RenderNextHole()
    {
        Hole h = _holes.Dequeue();
        Vector2 normalizedPoint = new Vector2(h.pt.X / GameplayWidth, h.pt.Y / GameplayHeight);
        if (visualTexture != null)
        {
            if (_subtraction)
            {
                RenderHoleGPU(visualTexture, h.radius, normalizedPoint);
            }
            else
            {
                RenderHole(visualTexture, h.radius, normalizedPoint);
            }
        }

        _navWorld.Clear(h.pt, h.radius);
    }

    /// <summary>
    /// The radius is normalized by gameplay height, so radius 5.12 becomes 0.1. The x parameter is
    /// scaled by the texture aspect so that the circle stays round. The render target is then
    /// blitted onto itself through the subtraction material.
    /// </summary>
    void RenderHoleGPU(Texture2D texture, float radius, Vector2 normalizedPoint)
    {
        DateTime dt = DateTime.Now;
        float normRadius = radius / (GameplayHeight);

        Vector4 shaderParams = new Vector4(normalizedPoint.x * texture.width / texture.height,
                               normalizedPoint.y,
                               normRadius,
                               (float)(texture.width / texture.height));

        bool yFlipped = texture.texelSize.y < 0;
        if (yFlipped)
        {
            // Adjust for the inversion hack.
            shaderParams.y = texture.width - shaderParams.y;
        }

        // Half-extents of the hole in UV space. Horizontally the radius is scaled by height over
        // width, so a 2048 x 1024 texture with normRadius 0.1 gives 0.05 across and 0.1 up, each
        // clamped to [0,1].
        float effectWidth = normRadius * texture.height / (float)texture.width;
        float effectHeight = normRadius;
        float minX = Mathf.Clamp01(normalizedPoint.x - effectWidth);
        float maxx = Mathf.Clamp01(normalizedPoint.x + effectWidth);
        float minY = Mathf.Clamp01(normalizedPoint.y - effectHeight);
        float maxy = Mathf.Clamp01(normalizedPoint.y + effectHeight);
        Rect clipBounds = Rect.MinMaxRect(minX, minY, maxx, maxy);
        RenderTexture.active = _rt;
        _subtraction.mainTexture = _rt;
        _subtraction.SetVector("_Params", shaderParams);
        Graphics.Blit(_rt, _rt, _subtraction);
    }

    /// <summary>
    /// Draws one immediate-mode quad over the clip rectangle at depth Px2World. invertY swaps the V
    /// coordinates of the bottom and top edges while the vertex positions stay the same.
    /// </summary>
    public static void DrawQuad(bool invertY, Rect clip)
    {
        GL.Begin(GL.QUADS);
        float a, b;

        if (invertY)
        {
            a = clip.yMax;
            b = clip.yMin;
        }
        else
        {
            b = clip.yMax;
            a = clip.yMin;
        }

        float minX = clip.xMin;
        float maxX = clip.xMax;

        GL.TexCoord2(minX, a);
        GL.Vertex3(minX, clip.yMin, Px2World);

        GL.TexCoord2(maxX, a);
        GL.Vertex3(maxX, clip.yMin, Px2World);

        GL.TexCoord2(maxX, b);
        GL.Vertex3(maxX, clip.yMax, Px2World);

        GL.TexCoord2(minX, b);
        GL.Vertex3(minX, clip.yMax, Px2World);

        GL.End();
    }

    // The fell-back version of the texture subtract algorithm, in case you can't GPU accelerate for manifold reasons.
    void RenderHole(Texture2D texture, float radius, Vector2 normalizedPoint)
    {
        DateTime dt = DateTime.Now;
        Vector2 point = new Vector2(normalizedPoint.x * texture.width, normalizedPoint.y * texture.height);
        float texelRadius = radius / (GameplayHeight) * texture.height;
        float r2 = texelRadius * texelRadius;
        for (int x = (int)Mathf.Max(0, point.x - texelRadius); x <= (int)Mathf.Min(texture.width - 1, point.x + texelRadius); x++)
        {
            for (int y = (int)Mathf.Max(0, point.y - texelRadius); y <= (int)Mathf.Min(texture.height - 1, point.y + texelRadius); y++)
            {
                float dist = (new Vector2(x, y) - point).sqrMagnitude;
                if (dist <= r2)
                {
                    Color pixel = texture.GetPixel(x, y);
                    pixel.a = 0;
                    texture.SetPixel(x, y, pixel);
                }
            }
        }

        texture.Apply();
    }

    /// <summary>
    /// Keeps at most _maxTimeInfos entries by dropping the oldest before adding a new one.
    /// </summary>
    private void AddTimeEntry(string tex, double time)
    {
        if (_timeInfos.Count == _maxTimeInfos)
        {
            _timeInfos.RemoveAt(0);
        }

        _timeInfos.Add(new TimeInfo { _tex = tex, _time = time });
    }


    /// <summary>
    /// Returns one gift-wrapped convex hull per input polygon, in the same order.
    /// </summary>
    private System.Collections.Generic.List<Vertices> CalculateHulls(List<Vertices> polys)
    {
        List<Vertices> hulls = new List<Vertices>(polys.Count);
        foreach (Vertices v in polys)
        {
            hulls.Add(ConvexHull.GiftWrap.GetConvexHull(v));
        }
        return hulls;
    }

    /// <summary>
    /// Returns one axis-aligned box per polygon, in the same order.
    /// </summary>
    private List<AABB> CalculateBoxes(List<Vertices> polys)
    {
        List<AABB> boxes = new List<AABB>(polys.Count);
        foreach (Vertices v in polys)
        {
            boxes.Add(Misc.ComputeAABB(v));
        }
        return boxes;
    }

    /// <summary>
    /// Runs from OnNetworkLoadedLevel until StopWorld stops all coroutines. Physics is paused while
    /// polygons are cut, and every non-null terrain body is rebuilt, so contacts never see
    /// half-updated terrain. Holes added after a pass wait for the next one, _boolInterval seconds
    /// later.
    /// </summary>
    IEnumerator Booler()
    {
        while (true)
        {
            if (_holeBuffer.Count > 0)
            {
                _world.Paused = true;

                foreach (Hole h in _holeBuffer)
                {
                    Rebool(h.pt, h.radius);
                }

                foreach (TerrainBody tb in _terrainBodies)
                {
                    if (tb != null)
                    {
                        tb.CreateBody();
                    }
                }
                _holeBuffer.Clear();

                _world.Paused = false;
            }

            yield return new WaitForSeconds(_boolInterval);
        }
    }

    /// <summary>
    /// Turns one hole into a circle polygon at the blast point and passes it, with its bounding
    /// box, to every non-null terrain body.
    /// </summary>
    void Rebool(FVector2 pt, float radius)
    {
        Misc.IntermediateTimer _2tm;
        _2tm = new Misc.IntermediateTimer();
        _2tm.Start();

        // Make a poly out of the pooper.
        int iter = Mathf.RoundToInt(Mathf.Clamp(radius, 8f, 20f));
        // Segment count is the radius rounded and clamped to 8..20: radius 3 gives 8, 12.4 gives
        // 12, and 50 gives 20.
        Vertices v = PolygonTools.CreateCircle(radius, iter);
        v.Translate(pt);

        AABB pooperBox = Misc.ComputeAABB(v);

        foreach (TerrainBody terrain in _terrainBodies)
        {
            if (terrain != null)
            {
                terrain.Bool(v, pooperBox);
            }
        }
    }


    /// <summary>
    /// Steps run in order: UI blockers are cleared, physics is unpaused, and spawn points are
    /// shuffled before SpawnPlayer and SpawnAI take from them. Only the host spawns AI, and only
    /// outside tutorials; the Booler coroutine starts last.
    /// </summary>
    private void OnNetworkLoadedLevel()
    {
        ScreenManager.Instance.EnableTransitionBlocker(false);
        EBUI_TransitionManager.Instance.Clear();
        
        // Figure out player index from lobby data
        _myPlayerIndex = Manager.LocalPlayerIndex;

        _world.Paused = false;

        DetermineSpawnPoints();
        SpawnPlayer();

        if (!GameAttributes.IsTutorialGameMode())
        {
            // AI is host driven
            if (Manager.IsHost)
            {
                SpawnAI();
            }
        }

        LootManager.Instance.Init();
        
        StartCoroutine(Booler());
    }

    /// <summary>
    /// Set by StartGame on the host only; TerminateGame kills and destroys it when present.
    /// </summary>
    GameObject ActiveMatchSequenceObject
    {
        get;
        set;
    }

    /// <summary>
    /// Stops the match sequence if this client created one, hides the HUD, and shuts the world down
    /// through StopWorld.
    /// </summary>
    public void TerminateGame()
    {
        if (ActiveMatchSequenceObject != null)
        {
            Sequence util = ActiveMatchSequenceObject.GetComponent<Sequence>();
            util.KillSequence();
            Destroy(ActiveMatchSequenceObject);
        }

        GameHUD.Instance.Visible = false;
        StopWorld();
    }

    /// <summary>
    /// Called once from TryToStartGame. On the host the sequence prefab comes from the game mode
    /// attribute: a mode value of "DeathMatch" loads
    /// Prefab_Sequences/GameModes/sequence_deathmatch, unless the tutorial override flag selects
    /// the tutorial deathmatch sequence.
    /// </summary>
    public void StartGame()
    {
        Profile.Instance.ClearSessionData();

        LootManager.Instance.EnableLoot = true;

        if (Manager.IsHost)
        {
            GameAttributes.GameModeType game_type = GameAttributes.GetGameMode();
            string sequence = "Prefab_Sequences/GameModes/sequence_";
            if ( game_type == GameAttributes.GameModeType.DeathMatch &&
                 GameAttributes.IsAuxFlagSet(GameAttributes.AuxFlagsType.kTutorialOverride) )
            {
                sequence += "tutorialdeathmatch";
            }
            else
            {
                sequence += GameAttributes.GetValue(GameAttributes.AttributeType.GameMode).ToLower();
            }

            UnityEngine.Object loadedObject = EB.Assets.Load(sequence);
            ActiveMatchSequenceObject = Manager.Instantiate(loadedObject, Vector3.zero, Quaternion.identity) as GameObject;

            // instantiate CrateManager
            UnityEngine.Object o = EB.Assets.Load("CrateManager");
            Manager.Instantiate(o, Vector3.zero, Quaternion.identity);
        }

        string mode = GameAttributes.GetValue(GameAttributes.AttributeType.Mode);
        if (GameAttributes.GetMode(mode) == GameAttributes.ModeType.SP)
        {
            StartCoroutine(StartSP());
        }

        // Which crate spawning data source should we use?
        if (CrateManager.Instance != null)
        {
            Game game = EB.Sparx.Hub.Instance.GameManager.Game;
            if (game.IsPrivate)
            {
                CrateManager.Instance.UsePrivateSpawnData();
            }
            else if (GameAttributes.GetChampionshipMode(GameAttributes.GetValue(GameAttributes.AttributeType.Championship)) == GameAttributes.ChampionshipType.kOn)
            {
                CrateManager.Instance.UseChampionshipSpawnData();
            }
            else
            {
                if (game.Network.IsLocal)
                    CrateManager.Instance.UseCampaignSpawnData();
                else
                    CrateManager.Instance.UseDefaultSpawnData();
            }
        }

        // Fade in the background and trigger a "GameStart" GameEvent
        ScreenManager.Instance.FadeIn(() =>
        {
            ScreenManager.Instance.HideLoadingScreen();
            if (_this != null)
            {
                EB.Sequence.Component.Activate(gameObject, "GameStart", typeof(SequenceEvent_GameEvent));
            }
            ScreenManager.Instance.FadeOut(null);
            IsReady = true;
        });
        
        // Toggle on detonation visualization!
        WeaponMonitor.VisEnable(GameAttributes.IsAuxFlagSet(GameAttributes.AuxFlagsType.kDetonationVis));
    }

    /// <summary>
    /// Loot is enabled only for a logged-in hub. The coroutine waits one fixed update, then starts
    /// the campaign sequence named by the game's sp_prefab attribute and logs an error when that
    /// attribute is missing or empty.
    /// </summary>
    System.Collections.IEnumerator StartSP()
    {
        bool isLoggedIn = Hub.Instance.State == HubState.LoggedIn;
        LootManager.Instance.EnableLoot = isLoggedIn;

        yield return new WaitForFixedUpdate();

        System.Collections.Hashtable gameAttribs = Hub.Instance.GameManager.Game.Attributes;
        string prefabName = gameAttribs["sp_prefab"] as string;
        if (!string.IsNullOrEmpty(prefabName))
        {
            EB.Sequence.Component.Activate(gameObject, prefabName, typeof(SequenceEvent_CampaignStartedEvent));
        }
        else
        {
            EB.Debug.LogError("missing sp_prefab name!");
        }
    }

    /// <summary>
    /// Becomes true only inside StartGame's fade-in callback; nothing here sets it back to false.
    /// </summary>
    public bool IsReady { get; private set; }

    /// <summary>
    /// Returns the local player's object created by SpawnPlayer, or null before it exists.
    /// </summary>
    public GameObject GetPlayerObject()
    {
        return _player;
    }

    public Player GetPlayer()
    {
        return (_player != null) ? _player.GetComponent<Player>() : null;
    }

    public int GetPlayerCount()
    {
        return _playerMap.Count;
    }

    /// <summary>
    /// Picks points at random without replacement, one per replication player. With more players
    /// than spawn points, Random.Range(0, 0) returns 0, which fails the index check, so the extra
    /// players get no entry.
    /// </summary>
    void DetermineSpawnPoints()
    {
        _sp_SpawnPoints = new List<SpawnPoint>();

        List<SpawnPoint> availableSpawnPoints = new List<SpawnPoint>();
        foreach(var p in this.spawnPoints)
        {
            availableSpawnPoints.Add(p);
        }

        List<EB.Sparx.Player> players = EB.Replication.Manager.Players;
        foreach (EB.Sparx.Player ebPlayer in players)
        {
            int index = UnityEngine.Random.Range(0, availableSpawnPoints.Count);
            if (index < availableSpawnPoints.Count)
            {
                _sp_SpawnPoints.Add(availableSpawnPoints[index]);
                availableSpawnPoints.RemoveAt(index);
            }
        }
    }

    /// <summary>
    /// The default is the point at the local index modulo the array length, so index 9 with 8
    /// points uses spawnPoints[1]. In SP mode, Campaign+ takes the front of the shuffled list
    /// unless this is a tutorial or championship; otherwise the point named by sp_spawnpoint is
    /// used when one matches.
    /// </summary>
    public void SpawnPlayer()
    {
        // Make sure it's only spawned on the host or it will be overwritten by a network spawn

        SpawnPoint point = spawnPoints[_myPlayerIndex % spawnPoints.Length];

        string mode = GameAttributes.GetValue(GameAttributes.AttributeType.Mode);
        if (GameAttributes.GetMode(mode) == GameAttributes.ModeType.SP)
        {
            // Campaign+ spawn points
            if (CampaignData.Instance.IsCampaignPlus() && _sp_SpawnPoints.Count > 0 && 
                !GameAttributes.IsTutorialGameMode() && !isChampionship)
            {
                point = _sp_SpawnPoints[0];
                _sp_SpawnPoints.RemoveAt(0);

            }
            else
            {
                System.Collections.Hashtable gameAttribs = Hub.Instance.GameManager.Game.Attributes;
                string spName = gameAttribs["sp_spawnpoint"] as string;

                foreach (SpawnPoint p in spawnPoints)
                {
                    if (!string.IsNullOrEmpty(spName) && p._name == spName)
                    {
                        point = p;
                        break;
                    }
                }
            }
        }

        // The local player is instantiated only once; later calls only repeat the OnPlayerReady
        // broadcast.
        if (this._player == null)
        {
            this._player = Manager.Instantiate(Resources.Load("Player"), GameplayNormalizedToGameplay(point._pos), Quaternion.identity) as GameObject;
            this._player.name += "_" + _myPlayerIndex;
        }

        // Alert existing objects that player is ready
        var objs = GameObject.FindObjectsOfType(typeof(GameObject));
        foreach (GameObject obj in objs)
        {
            obj.SendMessage("OnPlayerReady", SendMessageOptions.DontRequireReceiver);
        }
    }

    /// <summary>
    /// In SP mode outside championships, AI players get the current mission's inventory as their
    /// loadout. Each replication player whose "ai" attribute is true is then spawned with its
    /// "ai_sp" spawn point name.
    /// </summary>
    public void SpawnAI()
    {
        GameAttributes.ModeType modeType = GameAttributes.GetMode(GameAttributes.GetValue(GameAttributes.AttributeType.Mode));
        if (modeType == GameAttributes.ModeType.SP)
        {
            GameAttributes.ChampionshipType modeChamp = GameAttributes.GetChampionshipMode(GameAttributes.GetValue(GameAttributes.AttributeType.Championship));
            if (modeChamp == GameAttributes.ChampionshipType.kOff)
            {
                // Set AI loadout to local player
                AISimple.SetLoadout(CampaignData.Instance.CurrentMissionPrefab().Inventory);
            }
        }

        List<EB.Sparx.Player> players = EB.Replication.Manager.Players;
        foreach (EB.Sparx.Player ebPlayer in players)
        {
            // Determine if AI
            if (EB.Dot.Bool("ai", ebPlayer.Attributes, false))
            {
                string ai_sp = EB.Dot.String("ai_sp", ebPlayer.Attributes, string.Empty);
                SpawnAI(ebPlayer, ai_sp);
            }
        }
    }

    /// <summary>
    /// aiIndex counts only AI players, in dictionary enumeration order. With the entries [human,
    /// ai, ai], aiIndex 1 selects the third entry.
    /// </summary>
    public void AIFireAtPlayer(int aiIndex)
    {
        int i = 0;
        foreach (Player p in _playerMap.Values)
        {
            if (p.IsAI && i == aiIndex)
            {
                AISimple ai = p.GetComponent<AISimple>();
                if (ai != null)
                {
                    ai.StatelessFireAtPlayer();
                }
            }

            if (p.IsAI)
            {
                i++;
            }
        }
    }

    /// <summary>
    /// playerIndex counts only AI players among the replication players. The first matching one is
    /// spawned at its index-modulo point, or at the named point when the name matches, and the loop
    /// stops there.
    /// </summary>
    public void SpawnAI(int playerIndex, string spawnPointName, string tutorialId,
        Vector3 tutorialArrowOffset, float healthPercent)
    {
        int index = 0;
        List<EB.Sparx.Player> players = EB.Replication.Manager.Players;

        foreach (EB.Sparx.Player ebPlayer in players)
        {
            // Determine if AI
            if (EB.Dot.Bool("ai", ebPlayer.Attributes, false))
            {
                if (index == playerIndex)
                {
                    SpawnPoint point = spawnPoints[ebPlayer.Index % spawnPoints.Length];
                    if (!string.IsNullOrEmpty(spawnPointName))
                    {
                        foreach (SpawnPoint p in spawnPoints)
                        {
                            if (p._name == spawnPointName)
                            {
                                point = p;
                                break;
                            }
                        }
                    }

                    // The returned object may be null, so the tutorial setup only runs when an
                    // object was created.
                    GameObject go = Manager.InstantiateAs(ebPlayer.PlayerId, Resources.Load("PlayerAI"), GameplayNormalizedToGameplay(point._pos), Quaternion.identity) as GameObject;
                    if (go != null)
                    {

                        Player player = go.GetComponent<Player>();
                        if (player)
                        {
                            player.tutorialId = tutorialId;
                            player.SendMessage("DoRespawnFX");
                        }

                        UITutorialArrow tutorialArrow = go.AddComponent<UITutorialArrow>();
                        tutorialArrow.tutorialId = tutorialId;
                        tutorialArrow.offset = tutorialArrowOffset;
                        tutorialArrow.arrowType = BigArrow.ArrowType.World;

                        Health health = go.GetComponent<Health>();
                        if (health != null)
                        {
                            // Health is set as a percentage after the object is initialized.
                            health.SetByPostInit(healthPercent);
                        }

                    }
                    break;
                }
                index++;
            }
        }
    }

    /// <summary>
    /// Campaign+ shuffled points take precedence over a named point. In Deathmatch the spawned AI
    /// is marked as a bot at creation.
    /// </summary>
    public void SpawnAI(EB.Sparx.Player player, string spawnPointName)
    {
        SpawnPoint point = spawnPoints[player.Index % spawnPoints.Length];

        // Campaign+ spawn points
        if (CampaignData.Instance.IsCampaignPlus() && _sp_SpawnPoints.Count > 0 && 
            !GameAttributes.IsTutorialGameMode() && !isChampionship)
        {

            point = _sp_SpawnPoints[0];
            _sp_SpawnPoints.RemoveAt(0);
        }
        else if (!string.IsNullOrEmpty(spawnPointName))
        {
            foreach (SpawnPoint p in spawnPoints)
            {
                if (p._name == spawnPointName)
                {
                    point = p;
                    break;
                }
            }
        }

        GameObject go = Manager.InstantiateAs(player.PlayerId, Resources.Load("PlayerAI"), GameplayNormalizedToGameplay(point._pos), Quaternion.identity) as GameObject;

        GameAttributes.ModeType modeType = GameAttributes.GetMode(GameAttributes.GetValue(GameAttributes.AttributeType.Mode));
        if (modeType == GameAttributes.ModeType.Deathmatch)
        {
            // Bots are not requested over quickmatch, let's set Bot flag at instantiation here:
            AISimple aisBot = go.GetComponent<AISimple>();
            if (aisBot != null)
            {
                aisBot.IsBot = true;
            }
        }
    }

    /// <summary>
    /// Sets the flags that OnPlayerDied checks: respawn for everyone, or for the local player only.
    /// </summary>
    [RPC]
    public void SetPlayerRespawn(bool enable, bool enableLocal)
    {
        enableRespawn = enable;
        enableLocalPlayerRespawn = enableLocal;
    }

    /// <summary>
    /// spawnPos arrives in normalized coordinates and is converted to gameplay units before
    /// OnRespawn. When the local player respawns, every object gets OnPlayerReady again. The
    /// PlayerDied sequence event fires whether or not a respawn happened.
    /// </summary>
    [RPC]
    public void OnPlayerDied(uint playerId, Vector3 spawnPos)
    {
        if (enableRespawn || 
            (enableLocalPlayerRespawn && playerId == EB.Sparx.Hub.Instance.GameManager.Game.LocalPlayer.PlayerId))
        {
            Player p = GetPlayer(playerId);
            p.SendMessage("OnRespawn", GameplayNormalizedToGameplay(spawnPos));
            
            if (playerId == EB.Replication.Manager.LocalPlayerId)
            {
                var objs = GameObject.FindObjectsOfType(typeof(GameObject));
                foreach (GameObject obj in objs)
                {
                    obj.SendMessage("OnPlayerReady", SendMessageOptions.DontRequireReceiver);
                }
            }
        }

        EB.Sequence.Component.Activate(gameObject, (object)playerId, typeof(SequenceEvent_PlayerDied));
    }

    /// <summary>
    /// Zooms the camera onto the player whose turn is about to begin, or logs an error when that id
    /// is not registered. The turn message is shown after the gap.
    /// </summary>
    [RPC]
    void StartGap(uint playerId, float length)
    {
        Player player = Instance.GetPlayer(playerId);
        CameraController camera = Camera.mainCamera.GetComponent<CameraController>();
        if (player != null)
        {
            camera.ZoomPlayer(player.gameObject);
        }
        else
        {
            EB.Debug.LogError("Cant get player " + playerId);
        }

        StartCoroutine(_GapMessage(playerId, length));
    }

    /// <summary>
    /// Counts length down by frame time, then shows a your-turn message to the local player, the
    /// other player's name when Timer_ShowOthersTurn is set, or clears the message otherwise.
    /// Nothing happens without a GameHUD.
    /// </summary>
    IEnumerator _GapMessage(uint playerId, float length)
    {
        GameHUD hud = GameHUD.Instance;
        if (hud != null)
        {
            while (length > 0)
            {
                yield return 1;
                length -= Time.deltaTime;
            }

            if (hud != null)
            {
                if (playerId == Manager.LocalPlayerId)
                {
                    hud.ShowMessage(EB.Localizer.GetString("ID_GAME_MESSAGE_YOUR_TURN"), Tuning.Instance.Timer_ShowYourTurn);
                }
                else if (Tuning.Instance.Timer_ShowOthersTurn)
                {
                    Player curPlayer = GetPlayer(playerId);
                    if (curPlayer != null)
                    {
                        string playerName = curPlayer.PlayerName;
                        string message = EB.Localizer.Format("ID_GAME_MESSAGE_OTHER_TURN", playerName);
                        hud.ShowMessage(message, Tuning.Instance.Timer_ShowYourTurn);
                    }
                }
                else
                {
                    hud.ClearMessage();
                }
            }
        }
    }

    /// <summary>
    /// Undoes the zoom from StartGap.
    /// </summary>
    [RPC]
    void EndGap(uint playerId)
    {
        CameraController camera = Camera.mainCamera.GetComponent<CameraController>();
        camera.UnzoomPlayer();
    }
    
    /// <summary>
    /// CurrentPlayer is assigned before the null check, so an unknown id sets it to null and the
    /// getter falls back to the local player. The local player's input is enabled only on its own
    /// turn, together with scene ownership, the HUD name, a projectile and the camera focus.
    /// </summary>
    [RPC]
    private void NextTurn(uint playerId, float length)
    {
        GameHUD hud = GameHUD.Instance;

        Player p = GetPlayer();
        Player nextPlayer = GetPlayer(playerId);
        CurrentPlayer = nextPlayer;

        if (nextPlayer != null)
        {
            if (playerId == Manager.LocalPlayerId)
            {
                p.SendMessage("EnableInput", true);
                Manager.TransferSceneOwnership();            

                // Update HUD here                
                if (hud != null)
                {
                    hud.UpdateCurrentPlayerName(p.PlayerName, playerId);
                }

                p.SpawnProjectile();
                p.ResetIdle();

                Camera.mainCamera.SendMessage("PlayerMoved", p.gameObject);
            }
            else
            {
                p.SendMessage("EnableInput", false);
                if (hud != null)
                {
                    hud.UpdateCurrentPlayerName(nextPlayer.PlayerName, playerId);
                }
                nextPlayer.SpawnProjectile();
                nextPlayer.ResetIdle();
            }

            // AI has to enable its own input since it can't receive RPCs
            if (nextPlayer.IsAI)
            {
                nextPlayer.SendMessage("EnableInput", true);
            }
        }

        // Only the host advances crate spawning for the new turn.
        if (Manager.IsHost)
        {
            CrateManager.Instance.NextTurn(playerId);
        }

        if (hud != null)
        {
            hud.ShowTurnTimer(length);
        }
    }

    [RPC]
    void SetTurnTimer(float length)
    {
        GameHUD.Instance.ShowTurnTimer(length);
    }

    /// <summary>
    /// Disables input for the ending player and the local player, clears HUD message and timer, and
    /// passes the turn change to every registered player and to the ScreenManager's children.
    /// </summary>
    [RPC]
    private void EndTurn(uint currentPlayerID, uint nextPlayerID)
    {
        Player p = GetPlayer();
        Player currentPlayer = GetPlayer(currentPlayerID);
        if(currentPlayer != null)
        {
            currentPlayer.SendMessage("EnableInput", false, SendMessageOptions.DontRequireReceiver);
        }

        p.SendMessage("EnableInput", false, SendMessageOptions.DontRequireReceiver);

        // Update HUD
        GameHUD hud = GameHUD.Instance;
        if (hud != null)
        {
            hud.ClearMessage();
            hud.ClearTimer();
        }

        foreach (Player player in _playerMap.Values)
        {
            player.EndTurn(currentPlayerID, nextPlayerID);
        }

        // Broadcast to all powerup buttons that a turn has ended
        ScreenManager.Instance.BroadcastMessage("EndTurn", currentPlayerID, SendMessageOptions.DontRequireReceiver);
    }

    [RPC]
    void TurnHudVisible()
    {
        GameHUD.Instance.Visible = true;
    }

    /// <summary>
    /// Unpauses time before stopping the world and releasing players, then works out whether the
    /// local player won. Stars, high scores, XP and rivets depend on mode, championship, Campaign+
    /// and login state; the profile is then saved and the results screen opens.
    /// </summary>
    [RPC]
    private void EndGame(float percentTimeElapsed)
    {
        PauseGame = false;
        StopWorld();
        Setup.Instance.gameObject.GetComponent<HUD>().OnLeaveGame();

        foreach (Player player in _playerMap.Values)
        {
            player.SendMessage("EndGame");
            player.ReleasePlayer();
        }

        // NOTE: this should be driven by server success crediting
        Game game = EB.Sparx.Hub.Instance.GameManager.Game;
        // Without a session, scoring and rewards are skipped after the world has stopped.
        if (game == null)
        {
            return;
        }

        // NOTE: this should be driven by server success crediting
        Scoring.Instance.SortEndGamePlayers();

        // is local player a winner?
        bool win = false;
        var playerList = Scoring.Instance.GetEndGamePlayers();
        GameAttributes.GameModeType gameModeType = GameAttributes.GetGameMode(GameAttributes.GetValue(GameAttributes.AttributeType.GameMode));
        // In SuddenDeath the winner is the first entry of the sorted end-game list; in other modes
        // it is the player ranked 1.
        if (gameModeType == GameAttributes.GameModeType.SuddenDeath)
        {
            EB.Sparx.Player ebPlayer0 = playerList[0];
            if (ebPlayer0 != null && 
                ebPlayer0.PlayerId == game.LocalPlayer.PlayerId)
            {
                win = true;
            }
        }
        else
        {
            if (Scoring.Instance.GetRankByPlayer(EB.Sparx.Hub.Instance.GameManager.Game.LocalPlayer.PlayerId) == 1)
            {
                win = true;
            }
        }

        // update campaign
        GameAttributes.ModeType modeType = GameAttributes.GetMode(GameAttributes.GetValue(GameAttributes.AttributeType.Mode));
        bool championshipFirstTime = false;
        if (win)
        {
            if (modeType == GameAttributes.ModeType.SP)
            {
                if (GameAttributes.GetChampionshipMode(GameAttributes.GetValue(GameAttributes.AttributeType.Championship)) == GameAttributes.ChampionshipType.kOn)
                {
                    // Championship stuff
                    Division.Stage stage = ChampionshipData.Instance.GetSelectedStage();
                    int divisionIndex = ChampionshipData.Instance.GetSelectedDivision();

                    if (stage != null)
                    {
                        // A star state of -1 marks a first clear of this stage, which also resets
                        // the consecutive-loss count.
                        int starState = ChampionshipData.StarState(divisionIndex, stage);
                        championshipFirstTime = (starState == -1);
                        if (championshipFirstTime)
                        {
                            Profile.Instance.ConsecutiveChampionshipLosses = 0;
                        }
                        ChampionshipData.Instance.SetPlayed(divisionIndex, stage, true);

                        // update stars based on number of kills and score
                        int kills = Scoring.Instance.GetKillsByPlayer(GetPlayer().PlayerId);
                        int scoreTotal = Scoring.Instance.GetScoreByPlayer(GetPlayer().PlayerId);
                        ChampionshipData.Instance.UpdateStarState(divisionIndex, stage, scoreTotal, kills);


                        // substitute for success crediting
                        EB.Debug.Log(string.Format("Championship - received score, {0} kills, {1} points", kills, scoreTotal));
                        if (ChampionshipData.Instance.SetHighScore(divisionIndex, stage, scoreTotal, kills))
                        {
                            EB.Debug.Log("Championship - high score recorded!");
                            Profile.Instance.SessionHighScoreAchieved = true;
                        }
                    }
                    else
                    {
                        EB.Debug.LogError("Cannot update Championship stars or high scores because of null Championship stage!");
                    }
                    

                }
                else
                {
                    CampaignData campaign = CampaignData.Instance;
                    if (campaign.SetHighScore(campaign.Missions[campaign.CurrentMission], Scoring.Instance.GetScoreByPlayer(GetPlayer().PlayerId)))
                    {
                        Profile.Instance.SessionHighScoreAchieved = true;
                    }
                }
            }
        }
        else
        {
            if (modeType == GameAttributes.ModeType.SP &&
                GameAttributes.GetChampionshipMode(GameAttributes.GetValue(GameAttributes.AttributeType.Championship)) == GameAttributes.ChampionshipType.kOn )
            {
                // Championship stuff
                Division.Stage stage = ChampionshipData.Instance.GetSelectedStage();
                int divisionIndex = ChampionshipData.Instance.GetSelectedDivision();

                if (stage != null)
                {
                    championshipFirstTime = ChampionshipData.Instance.IsFirstTime(divisionIndex, stage);  
                    ChampionshipData.Instance.SetPlayed(divisionIndex, stage, true);
                }

                // Championship losses are counted only once the "promo_popups" tutorial is done.
                if(Profile.Instance.IsTutorialDone("promo_popups"))
                {
                    ++Profile.Instance.ConsecutiveChampionshipLosses;
                }
                
            }
        }

        // update rewards xp
        RewardsManager.Instance.DidLevel = false;
        // Holds the profile's level (not its XP), which is compared after rewards to set DidLevel.
        int xpBefore = Profile.Instance.Level;

        // Non-SP modes finalize the session. The tutorial override uses the mission's practice
        // rewards; otherwise rewards are calculated from the elapsed-time fraction.
        if (modeType != GameAttributes.ModeType.SP) // MP and Quick Match get xp/rivets
        {
            Profile.Instance.FinalizeSessionData();
            if (GameAttributes.IsAuxFlagSet(GameAttributes.AuxFlagsType.kTutorialOverride))
            {
                SinglePlayerRewards rewards = CampaignData.Instance.GetCurrentMissionRewards();
                if (rewards != null)
                {
                    RewardsManager.Instance.RewardXP = rewards.PracticeRewardXp;
                    RewardsManager.Instance.RewardRivets = rewards.PracticeRewardRivets;
                }
            }
            else
            {
                RewardsManager.Instance.CalculateEndGameRewards(percentTimeElapsed);
            }
        }
        else
        {
            // SP rewards start at zero with empty championship rewards, and only the branches
            // below can raise them.
            RewardsManager.Instance.RewardXP = 0;
            RewardsManager.Instance.RewardRivets = 0;
            RewardsManager.Instance.GrantChampionshipRewards(null, null);

            if (GameAttributes.GetChampionshipMode(GameAttributes.GetValue(GameAttributes.AttributeType.Championship)) == GameAttributes.ChampionshipType.kOn)
            {
                RewardsManager.Instance.ChampionshipFirstTimeAttempt = championshipFirstTime;

                // Championship
                if (win)
                {
                    Division.Stage stage = ChampionshipData.Instance.GetSelectedStage();
                    if (stage != null)
                    {
                        int rivets;
                        int xp;
                        ChampionshipPrefab.Reward[] firstTimeReward = null;
                        ChampionshipPrefab.Reward reward = null;

                        // Score and kills decide the stage's XP and rivets. A first-time clear
                        // uses the first-time reward list; otherwise the regular list is used,
                        // each with an optional UI override reward.
                        stage.GetAwards(Scoring.Instance.GetScoreByPlayer(GetPlayer().PlayerId),
                            Scoring.Instance.GetKillsByPlayer(GetPlayer().PlayerId),
                            out rivets, out xp);

                        EB.Debug.Log(string.Format("Championship - awarding {0} xp, {1} rivets", xp, rivets));
                        RewardsManager.Instance.RewardRivets = rivets;
                        RewardsManager.Instance.RewardXP = xp;

                        if (championshipFirstTime)
                        {
                            firstTimeReward = stage._firstTimeRewards;
                            if (stage.HasFirstTimeRewardUiOverride())
                            {
                                reward = stage._firstTimeRewardUiOverride;
                            }
                        }
                        else
                        {
                            firstTimeReward = stage._regularRewards;
                            if (stage.HasRegularRewardUiOverride())
                            {
                                reward = stage._regularRewardUiOverride;
                            }
                        }

                        RewardsManager.Instance.GrantChampionshipRewards(firstTimeReward, reward);
                        Profile.Instance.FinalizeSessionData();
                    }
                    else
                    {
                        EB.Debug.LogError("Cannot reward Championship XP and rivets because of null Championship stage!");
                    }
                }
                else
                {
                    Profile.Instance.RewardSessionGachaSpins();
                    Profile.Instance.ClearSessionData();
                }
            }
            else // Campaign and Campaign+
            {
                bool isLoggedIn = Hub.Instance.State == HubState.LoggedIn;
                // A plain campaign pays XP only when the mission is won while the next mission is
                // still locked or this is the last mission. Campaign+ pays its plus rewards only
                // for a session high score.
                bool campaignFirstTimeWin = (!CampaignData.Instance.IsCampaignPlus() && win);
                bool campaignPlusFirstTimeHighScore = CampaignData.Instance.IsCampaignPlus() && Profile.Instance.SessionHighScoreAchieved;

                if (campaignFirstTimeWin)
                {
                    // campaign only rewards XP on first win
                    // NOTE: this should be driven by server success crediting
                    if (isLoggedIn)
                    {
                        if (!CampaignData.Instance.IsNextMissionUnlocked() || CampaignData.Instance.IsLastMission())
                        {
                            SinglePlayerRewards rewards = CampaignData.Instance.GetCurrentMissionRewards();
                            if (rewards != null)
                            {
                                Debug.Log(">>>>> Awarding campaign xp " + rewards.PracticeRewardXp);
                                RewardsManager.Instance.RewardXP = rewards.PracticeRewardXp;
                                RewardsManager.Instance.RewardRivets = rewards.PracticeRewardRivets;
                            }
                        }
                    }

                    Profile.Instance.ClearSessionData();
                }
                else if (campaignPlusFirstTimeHighScore && isLoggedIn)
                {
                    Profile.Instance.FinalizeSessionData();
                    SinglePlayerRewards rewards = CampaignData.Instance.GetCurrentMissionRewards();
                    if (rewards != null)
                    {
                        RewardsManager.Instance.RewardXP = rewards.PlusRewardXp;
                        RewardsManager.Instance.RewardRivets = rewards.PlusRewardRivets;
                    }
                }
                else
                {
                    Profile.Instance.ClearSessionData();
                }
             }            
        }

        // Whatever the branches left in RewardsManager is added to the profile and saved,
        // including zero.
        Profile.Instance.AddXP(RewardsManager.Instance.RewardXP);
        Profile.Instance.AddSoftCurrency(RewardsManager.Instance.RewardRivets);
        Profile.Instance.Save();

        // record to tell promo
        StatManager.Instance.IncrementStat(StatManager.Stat.PromoGamesPlayed, 1.0f);

        //update rewards level
        int xpAfter = Profile.Instance.XP;
        int levelAfter = Profile.Instance.Level;
        // Leveled up when the level after rewards differs from the level stored before them.
        RewardsManager.Instance.DidLevel = (xpBefore != levelAfter);

        List<string> nextScreenStack = new List<string>();
        if (RewardsManager.Instance.DidLevel)
        {
            RewardsManager.Instance.GrantLevelUpRewards();
        }

        // Only public Deathmatch games update the hall of fame.
        if (modeType == GameAttributes.ModeType.Deathmatch && !EB.Sparx.Hub.Instance.GameManager.Game.IsPrivate)
        {
            // NOTE: this should be handled as part of success crediting
            Scoring.Instance.UpdateHoF();
        }

        EB.Sparx.Hub.Instance.SaveLoadManager.Save(new ISaveLoadInterface[] { });

        // The results screen is queued inside the fade-in callback, so the switch happens once the
        // screen is covered.
        ScreenManager.Instance.FadeIn(() =>
        {            
            nextScreenStack.Add("ResultsUI");
            Setup.Instance.nextScreenStack = nextScreenStack;
            Setup.Instance.ReturnToFrontendScreen();  
        });

    }

    /// <summary>
    /// Plays the celebration for the top player. In Team Deathmatch, when the top two are on the
    /// same team, both celebrate: a sorted list [A team 1, B team 1, C] gives 2.
    /// </summary>
    [RPC]
    private void Celebrate()
    {
        Scoring.Instance.SortEndGamePlayers();

        // Hide HUD
        if (GameHUD.Instance != null)
        {
            GameHUD.Instance.HideElementsForCeleb();
        }

        int numCelebPlayers = 1;
        var playerList = Scoring.Instance.GetEndGamePlayers();
        if (playerList != null) // check if player even in game or not
        {
            GameAttributes.GameModeType gameModeType = GameAttributes.GetGameMode(GameAttributes.GetValue(GameAttributes.AttributeType.GameMode));
            if (gameModeType == GameAttributes.GameModeType.TeamDeathMatch && playerList.Count > 1)
            {
                numCelebPlayers = (Scoring.Instance.GetTeamId(playerList[1].PlayerId) == Scoring.Instance.GetTeamId(playerList[0].PlayerId) ? 2 : 1);
            }

            if (playerList.Count >= numCelebPlayers)
            {
                for (int i = 0; i < numCelebPlayers; ++i)
                {
                    Player player = Instance.GetPlayer(playerList[i].PlayerId);
                    StartCoroutine(DisplayCelebMessage(player));
                    player.SendMessage("PlayEndGameCelebAnim");
                }
            }
        }
        
        // move camera
        CameraController camController = Camera.main.GetComponent<CameraController>();
        if (camController != null)
        {
            camController.OutroSequence(numCelebPlayers);
        }
    }

    /// <summary>
    /// Waits Outro_CelebMsg_StartDelay seconds before showing the winner's name, and logs a warning
    /// when no GameHUD exists.
    /// </summary>
    private IEnumerator DisplayCelebMessage(Player player)
    {
        yield return new WaitForSeconds(Tuning.Instance.Outro_CelebMsg_StartDelay);
        if (GameHUD.Instance != null)
        {
            string playerName = player.gameObject.GetComponent<Player>().PlayerName;
            GameHUD.Instance.ShowMessage2(EB.Localizer.Format("ID_GAME_MESSAGE_CELEB", playerName));
        }
        else
        {
            Debug.LogWarning("GameHUD is null!");
        }
    }

    #endregion

    /// <summary>
    /// Only one queued hole is drawn per frame: three holes blasted together take three frames to
    /// appear visually. Physics takes all of them in the next Booler pass.
    /// </summary>
    void Update()
    {
        if (_holes.Count > 0)
        {
            RenderNextHole();
        }
        
        if (!_started)
        {
            TryToStartGame();
        }
    }

    /// <summary>
    /// Static, so the setting is shared across instances and persists across level loads.
    /// </summary>
    public static bool DrawingTerrain { get; set; }

    /// <summary>
    /// The renderer's enabled flag is written only when it differs from DrawingTerrain.
    /// </summary>
    void LateUpdate()
    {
        if (renderer != null)
        {
            if (DrawingTerrain && renderer.enabled == false)
            {
                renderer.enabled = true;
            }
            else if (!DrawingTerrain && renderer.enabled == true)
            {
                renderer.enabled = false;
            }
        }

        UpdateBG();
    }

    /// <summary>
    /// Scales the background to the camera and slides it opposite to the camera's position within
    /// its view limits. Zooming in reduces the shift through the parallax factor.
    /// </summary>
    void UpdateBG()
    {
        CameraController camera = Camera.main.GetComponent<CameraController>();
        Vector2 pos = camera.transform.position;

        float camWidth = Camera.main.aspect * Camera.main.orthographicSize;
        // The quad's height becomes 110% of the visible height: orthographic size 20 scales it to
        // 44 units, and its width to 88.
        Vector3 backgroundScale = Camera.main.orthographicSize * 2 * Vector3.one * _backgroundScale;

        _backgroundObject.transform.localScale = backgroundScale;

        // With this factor at 0, the parallax scale reduces to 1 - Zoom01: full shift when fully
        // zoomed out and none when fully zoomed in.
        float _nearToFar = 0.0f * _backgroundScale;
        float _positionParallaxScale = (1.0f - camera.Zoom01) * (1.0f - _nearToFar) + _nearToFar;

        float camMinPos = camera.ViewLimitMin.x;
        float camMaxPos = camera.ViewLimitMax.x;
        float viewX = camMaxPos - camMinPos - 2 * camWidth;
        float camMinPosY = camera.ViewLimitMin.y;
        float camMaxPosY = camera.ViewLimitMax.y;
        float viewY = camMaxPosY - camMinPosY - 2 * Camera.mainCamera.orthographicSize;

        // Camera position as a fraction of its free travel, 0 at the left limit and 1 at the
        // right, then shifted to -0.5..0.5.
        float camPercentX = (pos.x - (camMinPos + camWidth)) / viewX;
        float camPercentY = (pos.y - (camMinPosY + Camera.mainCamera.orthographicSize)) / viewY;

        camPercentX = camPercentX - 0.5f;
        camPercentY = camPercentY - 0.5f;

        // Example: orthographic size 20 and aspect 1.6 give camWidth 32. The 88-wide background
        // has 88 - 64 = 24 units of slack, so at the right limit (+0.5) it shifts by -12.
        float horzOffset = -(_bgWidth * backgroundScale.x - camWidth * 2) * camPercentX;
        float vertOffset = -(_bgHeight * backgroundScale.y - Camera.mainCamera.orthographicSize * 2) * camPercentY;

        Vector3 backgroundPos = _backgroundObject.transform.localPosition;
        backgroundPos.x = horzOffset * _positionParallaxScale;
        backgroundPos.y = vertOffset * _positionParallaxScale;
        _backgroundObject.transform.localPosition = backgroundPos;
    }

    /// <summary>
    /// Probes the segment against every polygon of every terrain body, so the callback can fire
    /// several times for one call.
    /// </summary>
    public void DownProbe(FVector2 p0, FVector2 p1, Terrain.Tools.RayCastCallback fnCB)
    {
        foreach (TerrainBody t in _terrainBodies)
        {
            List<Vertices> lPolys = t.Polys;
            foreach (Vertices v in lPolys)
            {
                Terrain.Tools.DownProbe(p0, p1, v, fnCB);
            }
        }

    }

    /// <summary>
    /// True as soon as any polygon of any non-null terrain body contains the point.
    /// </summary>
    public bool PointInPolygons(FVector2 p)
    {
        foreach (TerrainBody t in _terrainBodies)
        {
            if (t != null)
            {
                List<Vertices> lPolys = t.Polys;
                foreach (Vertices v in lPolys)
                {
                    if (v.PointInPolygonAngle(ref p))
                    {
                        return true;
                    }
                }
            }
        }
        return false ;
    }

    /// <summary>
    /// Polygons stored flat for serialization: _polyElements holds x,y pairs back to back, and
    /// _polyOffsets holds the float index where each polygon starts.
    /// </summary>
    [Serializable]
    public class CollisionRegionInfo
    {
        public int[] _polyOffsets;
        public float[] _polyElements;
		
        public CollisionRegionInfo(int[] offsets, float[] elements)
        {
            _polyOffsets = offsets;
            _polyElements = elements;
        }
		
        public List<FarseerPhysics.Common.Vertices> ToVertexLists()
        {
            int offset;
            List<FarseerPhysics.Common.Vertices> verticesList = new List<Vertices>(_polyOffsets.Length);

            for(int polyIndex = 0; polyIndex < _polyOffsets.Length; ++polyIndex)
            {
                offset = _polyOffsets[polyIndex];
				Vertices vertices = new Vertices();
				
                // Each polygon runs to the next offset, or the last one to the end of the array.
                // With offsets [0, 6] and 14 floats, the first has 6 floats (3 vertices) and the
                // second 8 floats (4 vertices).
                int vertCount = (polyIndex < _polyOffsets.Length - 1) ? _polyOffsets[polyIndex + 1] - offset : _polyElements.Length - offset;
                
                for(int i = offset; i < offset + vertCount; i += 2)
                {
                    vertices.Add(new FVector2(_polyElements[i], _polyElements[i + 1]));
                }
                
                verticesList.Add(vertices);
            }
            return verticesList;
        }
    }

    [Serializable]
    public class SpawnPoint
    {
        public bool _primary;
        public Vector2 _pos;
        public string _name;
    }

    void BuildCollisionFromSerialized()
    {
        // Regions split the gameplay rectangle evenly. With 4 x 2 regions over 102.4 x 51.2 each
        // region is 25.6 square, and entry 5 gets column 1, row 1, with its lower bound at (25.6,
        // 25.6).
        float regionWidth = GameplayWidth / collisionRegionsInX;
        float regionHeight = GameplayHeight / collisionRegionsInY;
        _terrainBodies = new TerrainBody[this.collisionRegionsInX * this.collisionRegionsInY];
        int i = 0;
        foreach(CollisionRegionInfo rangMeta in _collisionRegions)
        {
            AABB tempBox = new AABB();
            tempBox.LowerBound = new FVector2((i % collisionRegionsInX) * regionWidth, (i / collisionRegionsInX) * regionHeight);
            tempBox.UpperBound = tempBox.LowerBound + new FVector2(regionWidth, regionHeight);
            _terrainBodies[i++] = new TerrainBody(rangMeta.ToVertexLists(), tempBox);
        }
    }

    public Navigation.NavWorld NavWorld
    {
        get
        {
            return _navWorld;
        }
    }

    /// <summary>
    /// Built from the serialized grid as-is; RenderNextHole later clears cells as holes appear.
    /// </summary>
    void BuildNavWorldFromSerialized()
    {
        _navWorld = new Navigation.NavWorld(_navCells, _cellsInX, _cellsInY, _cellDim);
    }

    

    /// <summary>
    /// Searches the nav grid from A to B; eRes reports the search outcome.
    /// </summary>
    public Navigation.Node Path(FVector2 A, FVector2 B, out Navigation.PathingResult eRes)
    {
        return Navigation.Search(A, B, _navWorld, out eRes);
    }

    public bool FreeAccessiblePosition(FVector2 fromPos, FVector2 min, FVector2 max, out FVector2 pos)
    {
        return _navWorld.FreeAccessiblePosition(fromPos, min, max, out pos);
    }

    /// <summary>
    /// Compares horizontal distance only, against every registered player including the one
    /// respawning; a distance exactly equal to minDistance is accepted.
    /// </summary>
    private bool CheckSpawnPoint(Vector2 position, float minDistance)
    {
        foreach (Player p in _playerMap.Values)
        {
            float dist = Mathf.Abs(p.transform.position.x - position.x);
            if (dist < minDistance)
            {
                return false;
            }
        }

        return true;
    }

    /// <summary>
    /// Returns a normalized position that callers convert with GameplayNormalizedToGameplay. A
    /// tutorial uses its named point when one matches. Otherwise a random point at least
    /// Respawn_MinDistance horizontally from every player is chosen.
    /// </summary>
    public Vector3 DetermineRespawn(Player respawning)
    {
        if (GameAttributes.IsTutorialGameMode())
        {
            System.Collections.Hashtable gameAttribs = Hub.Instance.GameManager.Game.Attributes;
            string spName = gameAttribs["sp_spawnpoint"] as string;
            if (!string.IsNullOrEmpty(spName))
            {
                foreach (SpawnPoint p in spawnPoints)
                {
                    if (!string.IsNullOrEmpty(spName) && p._name == spName)
                    {
                        return p._pos;
                    }
                }
            }
        }

        float minDistance = Tuning.Instance.Respawn_MinDistance;
        List<Vector3> spawnPositions = new List<Vector3>();

        foreach (SpawnPoint s in spawnPoints)
        {
            if (CheckSpawnPoint(GameplayNormalizedToGameplay(s._pos), minDistance))
            {
                spawnPositions.Add(s._pos);
            }
        }

        if (spawnPositions.Count > 0)
        {
            return spawnPositions[UnityEngine.Random.Range(0, spawnPositions.Count)];
        }

        List<Player> playerList = new List<Player>();
        foreach (Player p in _playerMap.Values)
        {
            if (p != respawning)
            {
                playerList.Add(p);
            }
        }

        // No good points found within raidus
        float minTotalWorst = float.MinValue;
        Vector3 minPoint = spawnPoints[0]._pos;
        foreach (SpawnPoint s in spawnPoints)
        {
            Vector2 position = s._pos;
            float total = 0f;
            foreach (Player player in playerList)
            {
                total += Vector2.Distance(player.transform.position, GameplayNormalizedToGameplay(position));
            }

            if (total > minTotalWorst)
            {
                minTotalWorst = total;
                minPoint = s._pos;
            }
        }

        return minPoint;
    }

    /// <summary>
    /// Stops every coroutine on this component, including Booler and gap messages, tears down the
    /// physics world and game systems, and sets the camera's culling mask to 0 so that it renders
    /// no layers.
    /// </summary>
    private void StopWorld()
    {
        // Kill any coroutines that might be running
        StopAllCoroutines();

        FSWorldComponent.Destroy();
        ProjectileIndicatorManager.Instance.CleanUp();
        WeaponMonitor.Instance.CleanUp();
        LootManager.Instance.ShutDown();
        EffectVolume.ResetAll();

        Camera.mainCamera.cullingMask = 0;
    }

    /// <summary>
    /// Editor drawing only: each candidate box is drawn one unit further back so that overlapping
    /// boxes stay visible, and a cyan box shows the view size.
    /// </summary>
    private void OnDrawGizmos()
    {
        Vector3 offset = Vector3.zero;
        offset = Vector3.back * 50f;
        offset += Vector3.back;

        if (_BOOL_CANDIDATES != null)
        {


            for (int i = 0; i < _BOOL_CANDIDATES.Count; i++)
            {
                DrawBox(_BOOL_CANDIDATES[i], Color.yellow, offset);
                offset += Vector3.back;
            }
        }

        Gizmos.color = Color.cyan;
        Gizmos.DrawWireCube(Camera.mainCamera.transform.position, new Vector3(ViewWidth, ViewHeight, World2Px));

    }

    /// <summary>
    /// Draws an AABB's four edges at the offset's depth, one line per side.
    /// </summary>
    private static void DrawBox(AABB aabb, Color color, Vector3 offset)
    {
        Vector3 ll = new Vector3(aabb.LowerBound.X, aabb.LowerBound.Y, offset.z);
        Vector3 lr = new Vector3(aabb.UpperBound.X, aabb.LowerBound.Y, offset.z);
        Vector3 ur = new Vector3(aabb.UpperBound.X, aabb.UpperBound.Y, offset.z);
        Vector3 ul = new Vector3(aabb.LowerBound.X, aabb.UpperBound.Y, offset.z);

        Debug.DrawLine(ll, lr, color);
        Debug.DrawLine(lr, ur, color);
        Debug.DrawLine(ur, ul, color);
        Debug.DrawLine(ul, ll, color);
    }

    public delegate void PlayerQueryCallback(Player player);
    public delegate void GameObjectQueryCallback(GameObject gameObject);
    /// <summary>
    /// Bit flags for collisionMask; 3 queries both players and mines.
    /// </summary>
    public const int FatRayIntersectionMask_Player = 1;
    public const int FatRayIntersectionMask_Mine = 2;
    /// <summary>
    /// Static, so it is shared across instances. When no player has been set, or NextTurn set null,
    /// it falls back to the local player.
    /// </summary>
    public static Player CurrentPlayer
    {
        get
        {
        if (_currentPlayer == null)
        {
            if (Instance != null)
            {
                return Instance.GetPlayer();
            }
            else
            {
                return null;
            }
        }
        return _currentPlayer;
        }
        set
        {
            _currentPlayer = value;
        }
    }

    /// <summary>
    /// Players are tested through their query fixtures. Mines are children of the WeaponMonitor
    /// root that have a RangeWeapon with a body, tested through the body's first fixture. The
    /// callback receives each match.
    /// </summary>
    public void FatRayGameObjectQuery(GameObjectQueryCallback callback, float range, ref FVector2 origin, ref FVector2 ray, int collisionMask)
    {
        if ((collisionMask & FatRayIntersectionMask_Player) != 0)
        {
            foreach (Player p in _playerMap.Values)
            {
                if (FatRayFixtureQuery(p.QueryFixture, range, ref origin, ref ray))
                {
                    callback(p.gameObject);
                }
            }
        }

        if ((collisionMask & FatRayIntersectionMask_Mine) != 0)
        {
            GameObject weaponMonitorGameObject = WeaponMonitor.Instance.Root;
            foreach (Transform t in weaponMonitorGameObject.transform)
            {
                RangeWeapon weapon = t.GetComponent<RangeWeapon>();
                if (weapon != null && weapon.MyBody != null)
                {
                    if (FatRayFixtureQuery(weapon.MyBody.FixtureList[0], range, ref origin, ref ray))
                    {
                        callback(t.gameObject);
                    }
                }
            }
        }

    }

    /// <summary>
    /// Takes a ray that allows regions of other sides. Whether a fixture crosses this region or not, is determined by finding if the fixture is on the correct side, and then verifying whether the fixture is within plank length center-line distance.
    /// </summary>
    /// <param name="range">Range is the length of the plank.</param>
    /// <param name="origin"></param>
    /// <param name="dir"></param>
    private bool FatRayFixtureQuery(Fixture f, float range, ref FVector2 origin, ref FVector2 dir)
    {
        // Calculate the centroid of the fixture. Unity creates bodies on an per transform basis, really only has single fixture bodies (the Fixture class shouldn't have existed)
        // -- so we use the fixture's AABB center, which should be more or less like a recenter to avoid the translation that's happening between pruning earlier stages and rebooling later.
        AABB aabb;
        // The fixture's AABB center offset by the body position stands in for the fixture's world
        // position.
        f.GetAABB(out aabb, 0);
        FVector2 rayVictim = (aabb.Center + f.Body.Position);
        // A positive dot product with dir keeps only targets ahead of the origin.
        FVector2 vecFromOriginToVictim = rayVictim - origin;
        // Is it behind the origin? If so, reject it.
        if(FVector2.Dot(vecFromOriginToVictim, dir) > 0)          {
            // Compute the normal
            FVector2 normal = new FVector2(-dir.Y, dir.X);
            // Take (not can't) the dot product with this vector to find distance from center-line
            float perpDistance = Mathf.Abs(FVector2.Dot(normal, vecFromOriginToVictim));
            // The perpendicular distance is in world units only when dir has unit length. For
            // example, with dir (1,0) and a target 5 ahead and 3 to the side, the distance is 3,
            // which passes a range of 4.
            return perpDistance < range;
        }
        return false;
        
    }

    /// <summary>
    /// The query fixture's box is moved by the player's transform position before the overlap test.
    /// </summary>
    public void AABBPlayerQuery(PlayerQueryCallback callback, AABB aabb)
    {
        AABB playerAABB = new AABB();

        foreach (Player p in _playerMap.Values)
        {
            p.QueryFixture.GetAABB(out playerAABB, 0);
            FVector2 playerPos = FSHelper.Vector3ToFVector2(p.transform.position);
            playerAABB.LowerBound += playerPos;
            playerAABB.UpperBound += playerPos;

            if (AABB.TestOverlap(playerAABB, aabb))
            {
                callback(p);
            }
        }
    }


    /// <summary>
    /// Uses squared distances to avoid a square root; a player exactly at range is excluded.
    /// </summary>
    public void PlayerRangeQuery(Misc.FixtureRangeQueryCallback callback, FVector2 pos, float range)
    {
        float rangeSq = range * range;

        foreach (Player p in _playerMap.Values)
        {
            float sqDist = FVector2.DistanceSquared(FSHelper.Vector3ToFVector2(p.transform.position), pos);
            if (sqDist < rangeSq)
            {
                callback(p.QueryFixture);
            }
        }
    }

    /// <summary>
    /// Skips destroyed or body-less receivers and passes the first fixture of each body within
    /// range.
    /// </summary>
    public void DestructibleRangeQuery(Misc.FixtureRangeQueryCallback callback, FVector2 pos, float range)
    {
        float rangeSq = range * range;
        foreach (GameObject g in _hitReceivers)
        {
            if (g != null)
            {
                FSBodyComponent c = g.GetComponent<FSBodyComponent>();
                if (c != null)
                {                    
                    float sqDist = FVector2.DistanceSquared(FSHelper.Vector3ToFVector2(g.transform.position), pos);
                    if (sqDist < rangeSq)
                    {
                        callback(c.PhysicsBody.FixtureList[0]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// A duplicate is logged but still added, so its callbacks run twice until it is unregistered
    /// twice; Remove takes out one occurrence per call.
    /// </summary>
    public void RegisterHitReceiver(GameObject g)
    {
        if (_hitReceivers.Contains(g))
        {
            EB.Debug.LogWarning(string.Format("THIS OBJECT {0} HAS ALREADY BEEN REGISTERED! DOES IT HAVE TWO FSSPECIAL SCRIPTS?", g.name));
        }
        _hitReceivers.Add(g);
    }

    public void UnregisterHitReceiver(GameObject g)
    {
        _hitReceivers.Remove(g);
    }

    /// <summary>
    /// Pausing sets Time.timeScale to 0 and pauses all audio; unpausing restores a time scale of 1
    /// rather than any earlier value.
    /// </summary>
    public bool PauseGame
    {
        get { return _paused; }
        set
        {
            _paused = value;
            Time.timeScale = _paused ? 0 : 1;
            AudioListener.pause = _paused;
        }
    }

    private bool _paused = false;

    #region TIME_INFO

    /// <summary>
    /// Cap on _timeInfos entries used by AddTimeEntry.
    /// </summary>
    private const int _maxTimeInfos = 20;

    struct TimeInfo
    {
        public string _tex;
        public double _time;

        public override string ToString()
        {
            return string.Format("Event : {0} took {1}", _tex, _time);
        }
    }

    /// <summary>
    /// Backing field for the static CurrentPlayer.
    /// </summary>
    private static Player _currentPlayer = null;
    /// <summary>
    /// A blast center in gameplay units and its radius, queued by BlastHole.
    /// </summary>
    private struct Hole
    {
        public FVector2 pt;
        public float radius;
    }

    #endregion
}
