/*
 * Drives one networked robot character from start to death. Start builds a two-fixture Farseer
 * body, loads the animated model through a callback and picks a starting weapon. Each frame,
 * Update tracks boosts, falling and status effects. LateUpdate then copies the physics body into
 * the transform, polls for ground, handles the kill floor, runs UpdateAnim and draws the aim HUD.
 * Input enters through Move2, which fills _move2, merges it into _move2Repl for OnSerializeView,
 * moves the body and may fire. Firing, hits, boosts, shields and weapon changes go out as
 * ReplicationView RPCs so every peer applies them. Damage is handled by ApplyHit, then OnDamage,
 * then Die and PostDie.
 */
using System.Collections;
using System.Collections.Generic;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Common.Decomposition;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;
using SmoothMoves;
using UnityEngine;
using Transform = UnityEngine.Transform;
using EB.Sparx;
using FSBody = FarseerPhysics.Dynamics.Body;
using FSFixture = FarseerPhysics.Dynamics.Fixture;
using FSContact = FarseerPhysics.Dynamics.Contacts.Contact;
using FSContactEdge = FarseerPhysics.Dynamics.Contacts.ContactEdge;

public class Player : MonoBehaviour 
{

	/// <summary>
	/// Model height in SmoothMoves units. The load callback scales the transform by _height divided
	/// by this value, so a _height of 100 gives a scale of 100 / 300, about 0.33.
	/// </summary>
	private const float SmoothMoves_PlayerHeight = 300f;

	/// <summary>
	/// Sizes _activeBoosts. GetFreeBoostSlot returns -1 once all three slots hold a boost, and
	/// CanUseBoost refuses a new boost in that case.
	/// </summary>
	public const int _boostSlotCount = 3;

	/// <summary>
	/// Created in Start and removed from the physics world in CleanUp. LateUpdate copies its
	/// position into the transform, so it is the authority for where the player stands.
	/// </summary>
	private FSBody _body;
	private bool _dying;
	private bool _specialIdle;
	private bool _hitAnticipation;
	private bool _knockback;
	private bool _allowIdle;
	private BoneAnimation _smCharacter;
	private bool _started;
	/// <summary>
	/// Set by SelectWeaponRPC. UpdateAnim reads it on the next LateUpdate, spawns the projectile
	/// proxy and tells the HUD, after the new weapon's texture has been swapped in.
	/// </summary>
	private bool _scheduledSpawnProjectileAndGameHud;
	private ReplicationView _view;
	/// <summary>
	/// True only when the centre ray in PollGround hits. LateUpdate restores full friction only in
	/// that case, not when just a side probe finds ground.
	/// </summary>
	private bool _centreProbe;
	private float _height;
	private float _radius;
	private float _baseJumpSpeed;
	public string tutorialId;
	private bool _hasKey;
	private PlayerEffects _playerEffects;
	private Health _health;
	private Healthbar _healthBar;
	private Shield _shield;
	/// <summary>
	/// uint.MaxValue means no attacker, for example fall damage or a fresh spawn. The kill-floor
	/// check and the drowning scoring credit whoever is stored here.
	/// </summary>
	private uint _lastAttackerID;
	private bool _inputEnabled;
	public ParticleSystem severeDamageParticlesPrefab;
	private ParticleSystem severeDamageParticles;
	public float severeDamageMinDelay;
	public ParticleSystem criticalDamageParticlesPrefab;
	private ParticleSystem criticalDamageParticles;
	private RevengeSaleInfo _revengeSaleInfo;
	/// <summary>
	/// Shots still allowed this turn beyond a turn-ending weapon's single shot. A multiple-shots
	/// boost sets it, and each read of isExtraShot spends one.
	/// </summary>
	private int extraShots;
	private GameObject weaponBone;
	private GameObject _headBone;
	private CharacterDB.Recipe _myRecipe;
	private bool _jumping;
	private Vector3 _userMoveDir;
	/// <summary>
	/// Input state applied on this peer. On the owner it comes from Move2. On other peers it is
	/// overwritten by OnSerializeView.
	/// </summary>
	private Move _move2;
	/// <summary>
	/// Input accumulated for the next outgoing serialization. Move.Merge ORs the fire bit, so a
	/// press between two sends is not lost, and the state is reset after each write.
	/// </summary>
	private Move _move2Repl;
	/// <summary>
	/// Weapon bone position at the last FireRPC. It is only drawn as a gizmo.
	/// </summary>
	private Vector3 LAUNCHPOS;
	private int _scoreLabelID;
	private bool _aiming;
	private int _contactCount;
	private bool _grounded;
	private bool _flying;
	private bool _shieldActive;
	private bool IsShowingProjectile;
	private Transform activeProjectile;
	private float projectileRadius;
	private bool _bInteraction;
	/// <summary>
	/// Calls DoIdle when it runs out. It is advanced in LateUpdate and restarted whenever movement
	/// input cancels a special idle.
	/// </summary>
	private Misc.Timer _idleTimer;
	private bool isUpdatingHealthStateParticles;
	private JetpackMode _jetpackMode;
	private bool _boostAimAssistActive;
	private StatusEffects _statusEffects;
	private bool _falling;
	private float _zenith;
	private bool _bFiringInProgress;
	private bool _selectingWeapon;
	private float _animSpeed;
	private bool _cameraShake;
	/// <summary>
	/// Final multiplier on outgoing damage, read from the "damageMultiplier" player attribute in
	/// Start.
	/// </summary>
	private float _damageMultiplier = 1f;
	public float severeDamagePercentage = 0.5f;
	public float severeDamageMaxDelay = 1f;
	public float criticalDamagePercentage = 0.3f;
	/// <summary>
	/// -1 means no starting weapon is pending. SelectStartingWeaponRPC sets it on remote peers, and
	/// UpdateAnim turns it into ChangeWeaponTo once the level is ready.
	/// </summary>
	private int StartingWeapon = -1;
	private int _currentWeaponIndex = Arsenal.EmptyWeaponIndex;
	/// <summary>
	/// Struct slots start with Boost null, so every slot begins invalid and free.
	/// </summary>
	private ActiveBoost[] _activeBoosts = new ActiveBoost[_boostSlotCount];
	/// <summary>
	/// Per-type cooldown records. While an entry's cooldownTime is above zero, CanUseBoost refuses
	/// any boost of that type. Update counts the entries down through UpdateInactiveBoosts.
	/// </summary>
	public InactiveBoost[] inactiveBoosts = new InactiveBoost[10];
	/// <summary>
	/// While either of these is playing, PlayAnim and PlayAnimWithAudio ignore any request that is
	/// not forced.
	/// </summary>
	private string[] _uninterruptibleAnims = new string[] { "bot_drowning", "bot_death" };
	private string _currentIdle = "bot_idle";
	private string[] _idleAnims = new string[] { "bot_bored_polish_head_idle", "bot_yoga_poses_idle", "bot_worm", "bot_pushups", "bot_moonwalk", "bot_checks_phone" };
	private string[] _attractAnims = new string[] { "bot_running_man_celeb", "bot_dance_celeb", "bot_bodybuilding poses_idle", "bot_james_brown", "bot_karate_kid", "bot_backflip" };
	/// <summary>
	/// Whitelist of animations allowed while Aiming is true. Anything else is dropped by PlayAnim
	/// and PlayAnimWithAudio.
	/// </summary>
	private string[] _canPlayWhileAimingAnims = new string[] { "bot_idle", "bot_run", "bot_run_bk", "bot_jump", "bot_shoot", "bot_blink", "bot_chainsaw", "bot_hack", "bot_hack_fast", "bot_stab", "bot_throw", "bot_drop_object", "bot_death", "bot_drowning", "bot_uppercut" };
	private string[] _shootingAnims = new string[] { "bot_shoot", "bot_throw" };
	private string[] _stunnedAnims = new string[] { "bot_stunned" };
	private string[] _moveAnims = new string[] { "bot_run", "bot_run_bk", "bot_jump", "bot_carry_object" };
	/// <summary>
	/// Candidate bones for the severe-damage particles. One is picked at random each time the
	/// emitter is started.
	/// </summary>
	private string[] _emitterBones = new string[] { "body", "shoulder_R", "arm_R", "head", "upper_leg_R", "lower_leg_R", "upper_leg_L", "lower_leg_L" };
	private float _boostSpeedFactor = 1f;
	/// <summary>
	/// Animations that get a sound. BuildAnimAudio pairs each name with the first entry of
	/// _animationAudioEvents whose lowercased name contains it.
	/// </summary>
	private string[] _audioAnims = new string[] { "bot_hit_reaction", "bot_hit_reaction02", "bot_knockback_reaction", "bot_stab", "bot_bored_polish_head_idle", "bot_jump", "bot_drowning" };
	private Dictionary<string, AudioEvent> _animAudio = new Dictionary<string, AudioEvent>();
	
	public FSBody MyBody
	{
		get { return _body; }
	}
	public FSFixture QueryFixture
	{
		get; private set;
	}

	public FSFixture MyFixture
	{
		// Farseer appends fixtures in creation order, and Start creates the upper fixture first,
		// so this is the upper fixture, not QueryFixture.
		get { return _body.FixtureList[0]; }
	}
	private bool AllowIdle
	{
		// DoIdle plays a special idle only when the player is not firing, not dying and not
		// selecting a weapon.
		get { return !_bFiringInProgress && !_dying && !SelectingWeapon; }
	}
	public float HalfHeight
	{
		get { return _height * 0.5f;}
	}

	public bool HasKey
	{
		get { return _hasKey; }
	}

	public bool IsDying
	{
		get { return _dying; }
	}

	public float Height
	{
		get { return _height; }
	}

	public bool IsInputEnabled
	{
		get { return _inputEnabled; }
	}
	
	public float Modifier_Speed
	{
		get;
		set;
	}
	
	/// <summary>
	/// Write-only wrapper over the body's GravityScale. MoveBody sets 0 while flying upward and 1
	/// otherwise, and SetJetpackMode also sets it.
	/// </summary>
	public float Modifier_Gravity
	{
		set
		{
			_body.GravityScale = value;
		}
	}

	public Move CurrentMove
	{
		get { return _move2; }
	}

	#region STATUS EFFECTS
	//----------------------------------------------
	// STATUS EFFECTS
	//----------------------------------------------

	private float ModifySpeed(float speed)
	{
		// Multiplies all speed sources together. For example, a base of 10, Modifier_Speed 1, a
		// 20% slow (SpeedModifier 0.8) and a speed boost factor of 1.5 give 10 * 0.8 * 1.5 = 12.
		return (speed * Modifier_Speed 
			* _statusEffects.SpeedModifier
			* _boostSpeedFactor);
	}

	/// <summary>
	/// The getter has a side effect: each read that returns true also spends one shot. With
	/// extraShots at 2, the reads return true, true, then false.
	/// </summary>
	private bool isExtraShot
	{
		get
		{
			if (extraShots > 0)
			{
				extraShots--;
				return true;
			}
			return false;
		}
	}
	
	/// <summary>
	/// Records the effect in _statusEffects, which recomputes the slow at once, and then starts its
	/// visual, including the looping animation for fire or poison.
	/// </summary>
	public void AddStatusEffect(StatusEffects.Type eType, PlayerEffects.Type eVisualType, int amount, uint attackerID, 
		int applicationInterval, float durationTurns)
	{
		_statusEffects.Add(eType, eVisualType, amount, attackerID, applicationInterval, durationTurns);
		AddVisualEffect(eVisualType);
	}
	
	/// <summary>
	/// Fire and poison also start a looping reaction animation that is not forced. Other visual
	/// types only go to PlayerEffects.
	/// </summary>
	public void AddVisualEffect(PlayerEffects.Type eVisualType)
	{
		_playerEffects.AddEffect(eVisualType);

		switch (eVisualType)
		{
		case PlayerEffects.Type.kFire:
			PlayAnim("bot_on_fire", PlayMode.StopSameLayer, false);
			break;
		case PlayerEffects.Type.kPoison:
			PlayAnim("bot_puking", PlayMode.StopSameLayer, false);
			break;
		}
	}
	
	/// <summary>
	/// RPC arguments carry the enum as its name. System.Enum.Parse turns it back and throws on a
	/// name that is not a PlayerEffects.Type member.
	/// </summary>
	[ RPC ]
	public void RemoveVisualEffectRPC(string type)
	{
		RemoveVisualEffect((PlayerEffects.Type)System.Enum.Parse(typeof(PlayerEffects.Type), type));
	}
	
	/// <summary>
	/// Mirror of AddVisualEffect: it stops the fire or poison loop that AddVisualEffect started.
	/// </summary>
	public void RemoveVisualEffect(PlayerEffects.Type eVisualType)
	{
		_playerEffects.RemoveEffect(eVisualType);

		switch (eVisualType)
		{
		case PlayerEffects.Type.kFire:
			StopAnim("bot_on_fire");
			break;
		case PlayerEffects.Type.kPoison:
			StopAnim("bot_puking");
			break;
		}
	}
	
	#endregion
	
	/// <summary>
	/// FractionalHealth scaled to 0–100. IsDead treats 0 or less as dead.
	/// </summary>
	public float HealthPercent
	{
		get
		{
			return _health.FractionalHealth * 100f;
		}
	}

	public string PlayerName
	{
		get;
		private set;
	}

	/// <summary>
	/// The id of the peer that instantiated this view. It is used as the player's identity in
	/// scoring, boosts and LevelData lookups.
	/// </summary>
	public uint PlayerId
	{
		get
		{
			return _view.instantiatorId;
		}
	}

	/// <summary>
	/// Creates _statusEffects before any Start runs, so damage or effects arriving early have
	/// somewhere to go.
	/// </summary>
	private void Awake()
	{
		_statusEffects = new StatusEffects(this);
		respawnInstance = null;
	}

	// Use this for initialization
	private void Start ()
	{
		// Registers with LevelData first so the player can be looked up by id (for example in
		// SetBoostEffect) while the rest of setup runs.
		LevelData.Instance.RegisterPlayer(this);
		_view = GetComponent<ReplicationView>();
		_view.migrationSynchronization = EB.Replication.NetworkMigrationSynchronization.Server;
		
		// The local player's recipe is the default. In a networked game it is replaced by the
		// recipe stored in the matching game player's attributes.
		CharacterDB.Recipe recipe = CharacterManager.Instance.LocalPlayer.recipe;
		EB.Sparx.Game game = EB.Sparx.Hub.Instance.GameManager.Game;

		PlayerName = string.Empty;

		Hashtable attrs = null;

		if( game != null )
		{
			// Looks up the game player by the view id, not by instantiatorId. A missing player
			// only logs an error, and setup continues with the defaults.
			uint viewId = _view.viewId.p;
			EB.Sparx.Player player = game.GetPlayer(viewId);
			if( player != null )
			{
				recipe = CharacterManager.Instance.DeserializeRecipe(player.Attributes);
				attrs = player.Attributes;
				PlayerName = player.Attributes["name"] as string;
				if (player.Attributes["aiType"] != null)
				{
					// The "aiType" value is parsed as an int. The cast on the next lines assumes a
					// boolean "bossAnims" attribute comes with every "aiType" entry.
					int aiType = int.Parse(player.Attributes["aiType"].ToString());
					if (aiType == (int)AIArchetype.Boss)
					{
						GetComponent<AISimple>().IsBoss = true;
					}
					UseBossAnims = (bool) player.Attributes["bossAnims"];
				}
			}
			else
			{
				EB.Debug.LogError("player " + viewId + " is null!");
			}
		}
		
		_idleTimer = new Misc.Timer(DoIdle);
		// The first special idle waits a random time between the tuning minimum and maximum.
		// DoIdle restarts the timer the same way after each special idle.
		_idleTimer.Start(Random.Range(Tuning.Instance.Player_SpecialIdleWaitMin, Tuning.Instance.Player_SpecialIdleWaitMax));
		name = "Player_" + _view.instantiatorId;

		// These values are read from attrs, which stays null when there is no game or no matching
		// player. The last argument is the value passed as the default.
		float sizemod = EB.Dot.Single("sizem", attrs, 1f);
		_animSpeed = EB.Dot.Single("animsp", attrs, 1f);
		_cameraShake = EB.Dot.Bool("camsh", attrs, false);

		// For example, Player_Height 200 and a size modifier of 1.5 give a height of 0.1 * 200 *
		// 1.5 = 30 world units.
		_height = 0.1f * (float)Tuning.Instance.Player_Height * sizemod;
		// With a height of 30, a width fraction of 0.5 and a height fraction of 0.8, the radius is
		// 30 * 0.5 * 0.5 * 0.8 = 6.
		_radius = _height * Tuning.Instance.Player_CollisionWidthFrac * 0.5f * Tuning.Instance.Player_CollisionHeightFrac; // make slightly smaller
		Vertices upper;
		Vertices lower;
		// Boss models get two stacked capsules. The upper one is 2.5 times the scaled height and
		// is raised by 60% of its own length. The lower one is 2.5 times the full height, raised
		// by 70%, and twice the radius wide.
		if (UseBossAnims)
		{
			float extraUpperHeight = _height * Tuning.Instance.Player_CollisionHeightFrac * 2.5f;
			float upperDisplace = extraUpperHeight * 0.6f;
			float extraLowerHeight = _height * 2.5f;
			float lowerDisplace = extraLowerHeight * 0.7f;
			upper = FarseerPhysics.Common.PolygonTools.CreateCapsule(extraUpperHeight, _radius * 1.5f, 10);
			lower = FarseerPhysics.Common.PolygonTools.CreateCapsule(extraLowerHeight, _radius * 2f, 15);
			upper.Translate(new FVector2(0, upperDisplace));
			lower.Translate(new FVector2(0, lowerDisplace));
		}
		else
		{
			// Normal models get two circles. With a height of 30, a height fraction of 0.8 and a
			// radius of 6, the upper circle sits at y = 12 with radius 9 and the lower at y = 15
			// with radius 14.4.
			float yoffset = _height * Tuning.Instance.Player_CollisionHeightFrac;
			float upperOffset = yoffset * 0.5f;
			float lowerOffset = _height;
			float lowerOffsetB = lowerOffset * 0.5f;
			upper = FarseerPhysics.Common.PolygonTools.CreateCircle(_radius * 1.5f, 15);
			lower = FarseerPhysics.Common.PolygonTools.CreateCircle(_radius * 2.4f, 15);
			upper.Translate(new FVector2(0, upperOffset));
			lower.Translate(new FVector2(0, lowerOffsetB));
		}

		// Both shapes get density 1, so the body's mass comes from their areas before the size
		// modifier is applied below.
		Shape upperShape = new PolygonShape(upper, 1f);
		Shape lowerShape = new PolygonShape(lower, 1f);

		_body = new Body(FSWorldComponent.PhysicsWorld);
		
		_body.BodyType = BodyType.Dynamic;
		// The upper fixture is created first and so becomes MyFixture. The lower one is kept as
		// QueryFixture and carries the player-to-player collision callbacks.
		Fixture upperFixture = _body.CreateFixture(upperShape);
		QueryFixture = _body.CreateFixture(lowerShape);

		_body.Position = new FVector2(this.transform.position.x, this.transform.position.y);
		// Fixed rotation keeps the character upright. Sleeping is disabled so the velocity
		// MoveBody writes every frame always takes effect. Zero damping leaves all slowing to
		// friction and MoveBody.
		_body.FixedRotation = true;
		_body.SleepingAllowed = false;
		_body.LinearDamping = 0.0f;
		// OnPlayerCollision reads UserData back as a GameObject to find the other Player.
		_body.UserData = this.gameObject;
		// Scales the mass computed from density after the fixtures exist, so a bigger character is
		// also heavier.
		_body.Mass *= sizemod;
		
		// The upper fixture belongs to no category. The lower fixture is both in and filtered to
		// Cat1, which ProcessPush uses to tell players apart from walls.
		upperFixture.CollisionCategories = Category.None;
		upperFixture.CollidesWith = Category.Cat2 | Category.Cat9;
		
		QueryFixture.CollisionCategories = Category.Cat1;
		QueryFixture.CollidesWith = Category.Cat1;
		
		_body.UserTag = "Player";
		upperFixture.UserTag = "NoHit";
		QueryFixture.UserTag = "Player";
		
		// Only the lower fixture reports contacts, so pushing and Pushee tracking depend on that
		// shape alone.
		QueryFixture.OnCollision = OnPlayerCollision;
		QueryFixture.OnSeparation = OnPlayerSeparation;
		
		// Goes through the Friction property, which also resets friction on any existing contacts.
		Friction = 1.0f;

		upperFixture.Restitution = 0.0f;

		_dying = false;
		// Computed by Misc from the tuned jump height (scaled by 0.1 like the body height) and the
		// downward gravity magnitude. The world's Y gravity is negative, hence the minus sign.
		// Debug_UpdateTuningVariables repeats this.
		_baseJumpSpeed = Misc.JumpSpeedRequiredToAttainHeight(Tuning.Instance.Player_JumpHeight * 0.1f, -FSWorldComponent.PhysicsWorld.Gravity.Y);
		Vector3 p = transform.position;
		// The player is kept on the z = 0 plane. PostDie and the respawn effect are the only
		// places that move it off that plane.
		p.z = 0;
		transform.position = p;

		RightFacing = true;

		_lastAttackerID = uint.MaxValue;
		_health = GetComponent<Health>();
		_health.Initialize(recipe, attrs);
		
		_playerEffects = GetComponent<PlayerEffects>();

		_damageMultiplier = EB.Dot.Single("damageMultiplier", attrs, 1.0f);
		
		// The health bar exists only in a networked game. Methods that use it (ApplyShieldRPC,
		// ScoreVisualTreatment) need it to be non-null.
		if (game != null)
		{
			GameObject healthbarPrefab = Resources.Load( "UI/healthbar" ) as GameObject;
			GameObject healthbarObj = Instantiate( healthbarPrefab ) as GameObject;
			GameObject panel = EB.Util.GetObject( ScreenManager.Instance.gameObject, "Panel" );
			healthbarObj.transform.parent = panel.transform;
			healthbarObj.transform.localPosition = Vector3.zero;
			healthbarObj.transform.localScale = Vector3.one;
			_healthBar = healthbarObj.GetComponent<Healthbar>();
			_healthBar.RegisterPlayerObject(gameObject, PlayerName, Scoring.Instance.GetTeamId( _view.instantiatorId ));
		}
		
		// set modifiers
		Modifier_Speed = 1.0f;
		// Must run after _body exists, because the setter writes the body's GravityScale.
		Modifier_Gravity = 1.0f;

		IsShowingProjectile = true;
		
		_hasKey = false;

		// Model setup runs in this callback. Until it sets _smCharacter, the animation methods
		// return early, and LateUpdate's UpdateAnim returns before doing anything.
		CharacterDB.Instantiate(recipe, true, EB.SafeAction.Wrap<GameObject>(this, delegate(GameObject player)
		{
			if (player != null)
			{
				player.transform.parent = transform;
				player.transform.localPosition = Vector3.zero;
				player.transform.localRotation = Quaternion.identity;
				player.transform.localScale = Vector3.one;
				player.SetActive(true);
				_smCharacter = player.GetComponent<BoneAnimation>();
				_smCharacter.HideBone("weapon", false);
				// Scales this transform, and so the physics-independent visuals, so that the
				// model's 300-unit height matches _height.
				var scale = _height / SmoothMoves_PlayerHeight;
				transform.localScale = new Vector3(scale, scale, 1);
				weaponBone = EB.Util.GetObjectExactMatch(gameObject, "gun_flash");
				_headBone = EB.Util.GetObjectExactMatch(gameObject, "head");
				PlayerEffects pe = GetComponent<PlayerEffects>();
				if (pe != null)
				{
					pe.AttachEffects(this);
				}
				// Override inventories take their first stocked item. The local player picks a
				// fallback, stores it on other peers through SelectStartingWeaponRPC, and applies
				// it locally at once. AI players pick their fallback directly.
				if (EB.Sparx.Hub.Instance.InventoryManager.IsOverriden && !IsAI)
				{
					SelectFirstOverrideWeapon();
				}
				else if (PlayerId == EB.Replication.Manager.LocalPlayerId)
				{
					StartingWeapon = FindFallbackWeaponIndex();
					_view.RPC("SelectStartingWeaponRPC", RPCMode.Others, new object[]{ StartingWeapon });
                    SelectWeaponRPC(StartingWeapon);
					// Survival games count as played for the profile as soon as the local player's
					// model is ready.
					if (GameAttributes.GetMode(GameAttributes.GetValue(GameAttributes.AttributeType.Mode)) == GameAttributes.Mode.Survival)
					{
						Profile.Instance.OnGamePlayed();
					}
				}
				else if (IsAI)
				{
					SelectWeaponRPC(FindFallbackWeaponIndex());
				}
				EB.Util.SetLayerRecursive(player, gameObject.layer);
			}

			// These run even if the model failed to load. _animAudio must be filled here before
			// PlayAnim can attach sounds.
			InitAnimEvents();
			BuildAnimAudio();
			ShowProjectile(true);
			// The setter also calls PlayAnim with the empty name. No clip is found for it, so
			// nothing new starts.
			CurrentIdle = string.Empty;

			_ourAnimationComponent = GetComponentInChildren<Animation>();
			
			// The "animsp" attribute scales every clip's playback speed. For example, 1.5 makes a
			// 1-second clip play in about 0.67 seconds.
			if (_animSpeed != 1f)
			{
				foreach (AnimationState state in _ourAnimationComponent)
				{
					state.speed *= _animSpeed;
				}
			}
			
			// Hides the first child for one frame and shows it again at the end of that frame.
			StartCoroutine(UpdatePlayerCac());
		}));

		// The CapsuleCollider lives in local space, so the world-space height and radius are
		// divided by the current local scale. Its centre is half the local height up from the
		// feet.
		CapsuleCollider collider = gameObject.AddComponent<CapsuleCollider>();
		Vector3 colliderCenter = Vector3.zero;
		collider.height = _height / transform.localScale.y; // HACKSCALE
		collider.radius = _radius / transform.localScale.x; // HACKSCALE
		colliderCenter.y += collider.height * 0.5f;
		collider.center = colliderCenter;
		
		_started = true;
		// Spawning keeps TrackFalling from starting a fall, and so from dealing fall damage, until
		// the first grounded frame clears it.
		Spawning = true;

		_audioEmitter = GetComponent<AudioEmitter>();
		if (_audioEmitter == null)
		{
			_audioEmitter = gameObject.AddComponent<AudioEmitter>();
		}
		_audioEmitter.m_PlayMode = AudioEmitter.PlayMode.kWithEffects;

		// AI players are the ones with an AISimple component. CanUseWeapon, Fire and the HUD treat
		// them differently.
		IsAI = GetComponent<AISimple >() != null;
		ChangeWeaponTo = -1;
		_myRecipe = recipe;
		
		RegisterPointLabel();
	}

	/// <summary>
	/// Turns the first child off, waits for the end of the frame, and turns it back on. Both steps
	/// are skipped if there are no children.
	/// </summary>
	private IEnumerator UpdatePlayerCac()
	{
		if (transform.childCount > 0)
		{
			transform.GetChild (0).gameObject.SetActive (false);
		}
		
		yield return new WaitForEndOfFrame ();
		
		if (transform.childCount > 0)
		{
			transform.GetChild (0).gameObject.SetActive (true);
		}
		
		yield break;
	}
	
	/// <summary>
	/// Destroys the loaded model as well as the health bar, physics body and damage particles.
	/// </summary>
	public void ReleasePlayer() 
	{
		if (_smCharacter != null) {
			Destroy(_smCharacter.gameObject);
			_smCharacter = null;
		}
		CleanUp();
	}
	
	/// <summary>
	/// Removes the Farseer body from the world and destroys the health bar and both particle
	/// instances. OnDestroy and ReleasePlayer both use it.
	/// </summary>
	private void CleanUp() 
	{
		if (_healthBar != null) {
			Destroy( _healthBar.gameObject );
			_healthBar = null;
		}
		FSWorldComponent.PhysicsWorld.RemoveBody(MyBody);
		Destroy(criticalDamageParticles);
		Destroy(severeDamageParticles);
	}

	private void OnDestroy()
	{
		LevelData.Instance.UnregisterPlayer(this);
		CleanUp();
	}

	/// <summary>
	/// Enabling input clears the last attacker, re-allows firing, and replaces an unusable current
	/// weapon. Disabling blocks firing, clears the move state (after any shot in progress
	/// finishes), and stops the body.
	/// </summary>
	public void EnableInput(bool enable)
	{
		_inputEnabled = enable;

		if (enable)
		{
			_lastAttackerID = uint.MaxValue;
			CanFire = true;
			if (!CanUseWeapon(_currentWeaponIndex))
			{
				if (EB.Sparx.Hub.Instance.InventoryManager.IsOverriden && !IsAI)
				{
					SelectFirstOverrideWeapon();
				}
				else
				{
					SelectWeapon(Arsenal.EmptyWeaponIndex);
				}
			}
		}
		else
		{
			CanFire = false;
			if( !_bFiringInProgress )
			{
				_move2.Reset();
			}
			else
			{
				// Resetting during a shot would drop the aiming flag mid-fire. The coroutine waits
				// until FinishedFiring clears _bFiringInProgress.
				StartCoroutine(waitToReset());
			}
			ResetLinerVelocity();
		}
	}

	/// <summary>
	/// Checks once per frame at the end of the frame, so the reset happens on the first frame after
	/// firing ends.
	/// </summary>
	private IEnumerator waitToReset()
	{
		while (_bFiringInProgress)
		{
			yield return new WaitForEndOfFrame();
		}
		
		_move2.Reset();
	}

	private void ResetLinerVelocity()
	{
		MyBody.LinearVelocity = new FVector2(0f, 0f);
	}
	
	/// <summary>
	/// Needs the model's "gun_flash" bone. Before the model loads, SelectWeaponRPC's scheduled call
	/// to this method only logs a message.
	/// </summary>
	public void SpawnProjectile()
	{
		if (weaponBone != null)
		{
			CurrentWeapon.CreateProjectileProxy(weaponBone.transform);
		}
		else
		{
			EB.Debug.Log("Trying to spawn a projectile before character loaded - will spawn it later after the character is loaded");
		}
	}
	
	#region BOOST
	//----------------------------------------------
	// BOOSTS
	//----------------------------------------------
	public void ResetIdle()
	{
		// Stops any special idle now and restarts the countdown, so the next one waits a full
		// random interval.
		StopSpecialIdleAnims();
		_idleTimer.Reset();
	}

		
	/// <summary>
	/// Returns the first slot whose Boost is null. For example, with slot 0 in use and slot 1 free
	/// it returns 1; with all in use it returns -1.
	/// </summary>
	public int GetFreeBoostSlot()
	{
		for( int i = 0; i < _activeBoosts.Length; ++i )
		{
			if( !_activeBoosts[i].Valid )
			{
				return i;
			}
		}
		return -1;
	}

	public bool HasAnActiveBoost()
	{
		for (int i = 0; i < _activeBoosts.Length; i++) 
		{
			if (_activeBoosts [i].Valid)
				return true;
		}
		return false;
	}
	
	/// <summary>
	/// Fraction left in the slot's current phase, from 0 to 1. It is 0 for an empty slot.
	/// </summary>
	public float GetActiveBoostRemainingDurationPercentage(int slot)
	{
		return _activeBoosts[slot].RemainingDurationPercentage();
	}
	
	/// <summary>
	/// ActiveBoost is a struct, so this returns a copy. Changes to the result do not reach the
	/// slot.
	/// </summary>
	public ActiveBoost GetActiveBoost(int slot)
	{
		return _activeBoosts [slot];
	}

	public BoostItem GetBoost(int slot)
	{
		return _activeBoosts [slot].Boost;
	}
	
	/// <summary>
	/// Checks, in order: the inventory count (failing without setting errorReason), a free slot, no
	/// active boost with the same name or type, and no cooling-down record of the same type. Each
	/// refusal after the first sets a localized reason.
	/// </summary>
	public bool CanUseBoost( string boostName, ref string errorReason )
	{
		int amount = EB.Sparx.Hub.Instance.InventoryManager.GetCount(boostName);
		if( amount <= 0 ) 
		{
			return false;
		}
		
		if (GetFreeBoostSlot() == -1)
		{
			errorReason = EB.Localizer.GetString("ID_UI_BOOSTS_ALL_BOOST_ALL_SLOTS_IN_USE");
			return false;
		}
		
		BoostItem boost = Arsenal.InventoryItemWithName(InventoryItem.Category.Boost, boostName) as BoostItem;
		
		for( int i = 0; i < _activeBoosts.Length; ++i )
		{
			if( _activeBoosts[i].Valid )
			{
				if( _activeBoosts[i].Boost.name == boost.name )
				{
					errorReason = EB.Localizer.GetString("ID_UI_BOOSTS_BOOST_IN_USE");
					return false;
				}
				// same type
				if (_activeBoosts[i].Boost._type == boost._type)
				{
					errorReason = EB.Localizer.Format("ID_UI_BOOSTS_CATEGORY_SLOT_IN_USE", 
						EB.Localizer.GetString("ID_UI_BOOSTS_CATEGORY_" + boost._type.ToString().ToUpper()),
						_activeBoosts[i].Boost.FriendlyName, boost.FriendlyName);
					return false;
				}
			}
		}

		// can't use a boost that's in the inactive boost list for some amount of time either
		foreach (InactiveBoost inactiveBoost in inactiveBoosts)
		{
			if (inactiveBoost.cooldownTime > 0 && inactiveBoost.boostType == boost._type)
			{
				errorReason = EB.Localizer.GetString("ID_UI_BOOSTS_BOOST_IN_USE");
				return false;
			}
		}

		return true;
	}
	
	/// <summary>
	/// Runs on the owner. It fills the slot on all peers, starts the visual effect if the boost has
	/// one, applies the type's gameplay effect, records the cooldown, and updates HUD icons
	/// everywhere.
	/// </summary>
	public void SetBoost(int slot, string name )
	{
		BoostItem boostItem = Arsenal.InventoryItemWithName(InventoryItem.Category.Boost, name) as BoostItem;

		// Sent buffered, so peers that join later also fill the slot. The inactive-boost record
		// below reads this slot's remaining time, so it relies on SetBoostRPC having already
		// filled the slot here.
		_view.RPC("SetBoostRPC", RPCMode.AllBuffered, name, slot );

		Transform bone = _smCharacter.GetBoneTransform(boostItem._effectBone);
		if( boostItem._effectPrefab != null )
		{
			_view.RPC("SetBoostEffect", RPCMode.All, slot, PlayerId, name );
		}

		// Heal and shield values go out as RPCs to all peers. Jetpack mode, speed factor, aim
		// assist and extra shots stay local to the owner, and CooldownBoost undoes them.
		switch( boostItem._type )
		{
			case BoostItem.Type.kHeal:
				_view.RPC("ApplyHealth", RPCMode.AllBuffered, boostItem._value );
				break;
			case BoostItem.Type.kJetpack:
				if (boostItem._subType == BoostItem.SubType.kJetpackHover)
				{
					SetJetpackMode(JetpackMode.kHoverPack);
				}
				else
				{
					SetJetpackMode(JetpackMode.kJetPack);
				}
				break;
			case BoostItem.Type.kShield:
				_view.RPC("ApplyShieldRPC", RPCMode.All, boostItem._value );
				break;
			case BoostItem.Type.kSpeed:
				// For example, a boost value of 0.5 gives a factor of 1.5, so ModifySpeed makes
				// the player 50% faster.
				_boostSpeedFactor = 1f + boostItem._value;
				break;
			case BoostItem.Type.kAim:
				_boostAimAssistActive = true;
				break;
			case BoostItem.Type.kMultipleShots:
				extraShots = (int)boostItem._value;
				break;
			default:
				break;
		}

		// update our future inactive boosts list
		for (int i = 0; i < inactiveBoosts.Length; i++)
		{
			if (inactiveBoosts[i].cooldownTime <= 0)
			{
				inactiveBoosts[i].cooldownTime = _activeBoosts[slot]._remainingTime;
				inactiveBoosts[i].boostType = _activeBoosts[slot].Boost._type;
				GameHUD.Instance.GetComponent<HUDSubscreenManager>().storeBoostInGameUi.UpdateItems();
				break;
			}
		}
		_view.RPC("UpdateHUDBoostPortraitIconsRPC", RPCMode.AllBuffered, slot, (int)boostItem._type);
	}

	/// <summary>
	/// Loads the boost asset by name from the Boosts resource folder on each peer and marks the
	/// slot active with that boost's duration.
	/// </summary>
	[ RPC ]
	private void SetBoostRPC(string BoostName, int slot)
	{
		BoostItem boostItem = (BoostItem)EB.Assets.Load( "inventory/Boosts/" + BoostName, typeof( BoostItem ) );
		_activeBoosts[slot].Set(boostItem);
	}

	/// <summary>
	/// Finds the target player by instantiator id, plays a pose animation, and parents the effect
	/// prefab to the boost's bone with its offset. The instance is stored in the slot so
	/// StopAndDestroyBoostEffect can remove it.
	/// </summary>
	[ RPC ]
	public void SetBoostEffect(int slot, uint instantitor, string BoostName)
	{
		var boostItem = (BoostItem)EB.Assets.Load( "inventory/Boosts/" + BoostName, typeof( BoostItem ) );
		var ourPlayer = LevelData.Instance.GetPlayer(instantitor);
		var bone = ourPlayer._smCharacter.GetBoneTransform(boostItem._effectBone);
		ourPlayer.PlayAnim("bot_bodybuilding poses_idle");
		Debug.Log("seting boost Effect at bone : " + ourPlayer.gameObject.name);
		GameObject go = (GameObject)Instantiate(boostItem._effectPrefab, Vector3.zero, Quaternion.identity);
		go.transform.parent = bone;
		go.transform.localPosition = Vector3.zero + boostItem._effectOffset;
		ourPlayer._activeBoosts[slot].currentEffect = go;
	}
	
	/// <summary>
	/// Destroys the slot's effect instance on each peer if the player and the effect still exist.
	/// </summary>
	[RPC]
	private void StopAndDestroyBoostEffect(int slot, uint instantitor)
	{
		var ourPlayer = LevelData.Instance.GetPlayer(instantitor);
		if (ourPlayer != null && ourPlayer._activeBoosts[slot].currentEffect != null)
			Destroy(ourPlayer._activeBoosts[slot].currentEffect);
	}

	//broadcast
	[ RPC ]
	private void UpdateHUDBoostPortraitIconsRPC(int slot, int type)
	{
		Hashtable data = new Hashtable ();
		data["slot"] = slot;
		data["playerId"] = PlayerId;
		data["type"] = (BoostItem.Type)type;
		
		ScreenManager.Instance.BroadcastMessage("OnActiveBoostsUpdated", data, SendMessageOptions.DontRequireReceiver);
	}

	/// <summary>
	/// Adds a new Shield component on each call, sets its hit points, and connects it to the health
	/// bar's shield progress bar, so _healthBar must already exist.
	/// </summary>
	[ RPC ]
	private void ApplyShieldRPC( float shieldHP )
	{
		_shield = this.gameObject.AddComponent<Shield>();
		_shield.Initialize( shieldHP );
		_shield.RegisterHealthbar( _healthBar, _healthBar.GetShieldProgressBar() );
		_shield.Activate();
	}

	private void startBoostEffect( Vector2 offset, ParticleSystem ps, string effectBone )
	{
	}
	#endregion

	/// <summary>
	/// Adds the recipe's Damage attribute plus active damage boosts as a percentage, adds the
	/// attack bonus, then applies the player's multiplier. For example, 100 damage with 10 + 5
	/// percent and an attack of 0.2 gives 100 + 15 + 20 = 135, and a multiplier of 2 makes it 270.
	/// </summary>
	public void ProcessOutgoingHit(ref Misc.HitInfo hitInfo)
	{
		float attrModifier = PartManager.Instance.GetTotalAttributeValue(_myRecipe, RobotAttribute.RobotAttributeType.Damage);
		foreach (ActiveBoost boost in _activeBoosts)
		{
			if (boost.IsActive())
			{
				switch (boost.Boost._type)
				{
				case BoostItem.Type.kDamage:
					attrModifier += boost.Boost._value;
					break;
				case BoostItem.Type.kBonusXp:
					// An active bonus-XP boost writes its value, truncated to ushort, into the
					// hit, so the receiver can award extra experience.
					hitInfo._XpBoost = (ushort)boost.Boost._value;
					break;
				}
			}
		}

		float damageFromAttribute = attrModifier * 0.01f * hitInfo._damage;
		float damageFromAttack = hitInfo._damage * AttributesManager.instance._currentAttack;

		hitInfo._damage += damageFromAttribute + damageFromAttack;

		hitInfo._damage *= _damageMultiplier;
	}
	
	/// <summary>
	/// When the local player's turn comes up, this character plays a random celebration, forced
	/// over whatever is running.
	/// </summary>
	public void EndTurn( uint currentPlayerId, uint nextPlayerId )
	{
		if (nextPlayerId == EB.Replication.Manager.LocalPlayerId && !_dying)
		{
			PlayAnim(Misc.RandomString(_attractAnims), PlayMode.StopSameLayer, true);
		}		
	}

	/// <summary>
	/// Teleports the transform and body to the spawn point, clears velocity and dying, and resets
	/// health. The body is re-enabled one second later by EnableBody. A revenge sale stored by
	/// OnDamage is shown once and then cleared.
	/// </summary>
	private void OnRespawn( Vector2 pos )
	{
		Vector3 v = pos;
		v.z = 0;
		transform.position = v;
		_body.Position = FSHelper.Vector2ToFVector2(pos);
		_body.LinearVelocity = Microsoft.Xna.Framework.FVector2.Zero;
		_dying = false;
		_health.OnRespawn();
		
		DoRespawnFX();

		PlayAnim("bot_idle", PlayMode.StopAll, true);

		StartCoroutine(EnableBody());
		
		if (_revengeSaleInfo != null)
		{
			GameHUD.Instance.ShowRevengeSalePopup(_revengeSaleInfo.weaponName, _revengeSaleInfo.attackerName);
			_revengeSaleInfo = null;
		}
	}
	
	/// <summary>
	/// Places the respawn effect 10 units toward the camera on z. It starts its own EnableBody, and
	/// whichever copy runs first destroys the effect instance.
	/// </summary>
	private void DoRespawnFX()
	{
		if (respawnFX != null)
		{
			respawnInstance = Instantiate(respawnFX) as GameObject;
			respawnInstance.transform.position = transform.position + Vector3.back * 10f;
			StartCoroutine(EnableBody());
		}
	}
	
	/// <summary>
	/// Waits one second, then turns physics back on for the body that PreDie disabled.
	/// </summary>
	private IEnumerator EnableBody()
	{
		yield return new WaitForSeconds(1f);
		_body.Enabled = true;
		if (respawnInstance != null)
		{
			Destroy(respawnInstance);
			respawnInstance = null;
		}
	}

	/// <summary>
	/// Clears the death message after the tuned duration, provided the HUD object and its GameHUD
	/// still exist.
	/// </summary>
	private IEnumerator UpdateDeathMessage()
	{
		yield return new WaitForSeconds( Tuning.Instance.DeathMessage_Duration );
		GameObject hudObj = Setup.Instance.GetComponent<HUD>().HudObject;
		if (hudObj != null)
		{
			GameHUD hud = hudObj.GetComponent<GameHUD>();
			if (hud != null)
			{
				hud.ClearMessage2();
			}
		}
	}

	/// <summary>
	/// Filled in OnDamage when a revenge sale roll succeeds. OnRespawn reads it once and then
	/// clears it.
	/// </summary>
	private class RevengeSaleInfo
	{
		public string weaponName;
		public string attackerName;
	}

	public bool RightFacing
	{
		get;
		set;
	}

	/// <summary>
	/// Starting a jump drops friction to 0.002 so the body slides off the ground. LateUpdate clears
	/// the flag once the body falls faster than 1 unit per second, and restores friction on the
	/// next centre-probe ground contact.
	/// </summary>
	private bool Jumping
	{
		get
		{
			return _jumping;
		}
		set
		{
			_jumping = value;
			if (_jumping)
			{
				Friction = 0.002f;
			}
		}
	}

	/// <summary>
	/// Only a real change touches the body. Existing contacts keep the friction they were created
	/// with, so ResetContactFriction recomputes them to make the change apply right away.
	/// </summary>
	private float Friction
	{
		get
		{
			return _body.Friction;
		}
		set
		{
			if( value != _body.Friction )
			{
				_body.Friction = value;
				ResetContactFriction();
			}
		}
	}

	private void ResetContactFriction()
	{
		for( FSContactEdge edge = _body.ContactList; edge != null; edge = edge.Next )
		{
			edge.Contact.ResetFriction();
		}
	}
	
	/// <summary>
	/// Returns true when an uninterruptible animation (death or drowning) is playing. Callers then
	/// refuse any request that is not forced.
	/// </summary>
	private bool PlayingInterruptible()
	{
		if(_smCharacter != null)
		{
			foreach (string p in _uninterruptibleAnims)
			{
				if (_smCharacter.IsPlaying(p)) return true;
			}
		}
		return false;
	}

	/// <summary>
	/// Applies the same gating as PlayAnim, except the sound comes from the caller and the clip is
	/// not checked. A forced request stops the same animation first so it restarts from the
	/// beginning.
	/// </summary>
	private void PlayAnimWithAudio(string animName, PlayMode ePlayMode, AudioEvent audioEvent, bool force)
	{
		if (_smCharacter == null) return;
		
		if (UseBossAnims)
		{
			animName = animName + "_boss";
		}

		if (PlayingInterruptible() && !force)
		{
			// ignore 
			return;
		}

		if (Aiming && !IsCanPlayWhileAiming(animName))
		{
			return;
		}

		if (_smCharacter.IsPlaying(animName) && force)
		{
			StopAnim(animName);
		}
		
		if (!_smCharacter.IsPlaying(animName) || force)
		{
			if (audioEvent != null && audioEvent)
			{
				_audioEmitter.Play(audioEvent);
			}
			_smCharacter.Play(animName, ePlayMode);
		}
	}

	public void PlayAnim(string animName)
	{
		PlayAnim(animName, PlayMode.StopSameLayer, false);
	}

	/// <summary>
	/// Checks, in order: the model is loaded, the boss suffix is added, uninterruptible animations
	/// are respected unless forced, the clip must exist, and aiming restricts the choice. An
	/// already-playing animation restarts only when forced. StopAll clears _currentIdle so PlayIdle
	/// chooses again.
	/// </summary>
	public void PlayAnim(string animName, PlayMode ePlayMode, bool force)
	{			
		if (_smCharacter == null) return;
		
		// For example, "bot_run" becomes "bot_run_boss". Every later lookup, including the aiming
		// whitelist and the audio table, uses the suffixed name.
		if (UseBossAnims)
		{
			animName = animName + "_boss";
		}

		if (PlayingInterruptible() && !force)
		{
			// ignore 
			return;
		}

		Animation anim = _smCharacter.animation;
		if (anim == null)
			return;

		if (Aiming && !IsCanPlayWhileAiming(animName))
		{
			return;
		}

		AnimationClip clip = anim.GetClip(animName);
		if (clip == null)
		{
			return;
		}
		
        if (!_smCharacter.IsPlaying(animName) || force)
        {
			AudioEvent audioEvent;
			// Plays the sound BuildAnimAudio paired with this name, if there is one, at the moment
			// the animation starts.
			if (_animAudio.TryGetValue(animName, out audioEvent) && _audioEmitter != null)
			{
				_audioEmitter.Play(audioEvent);
			}
			if (ePlayMode == PlayMode.StopAll)
			{
				_currentIdle = string.Empty;
			}
			_smCharacter.Play(animName, ePlayMode);
        }
    }

	/// <summary>
	/// Plays the celebration sound and forces the tuned outro animation over everything, including
	/// death or drowning.
	/// </summary>
	public void PlayEndGameCelebAnim()
	{
		_audioEmitter.Play(_eventCelebrate);
		PlayAnim( Tuning.Instance.Outro_CelebAnimName, PlayMode.StopAll, true );
	}

	/// <summary>
	/// Counts the death only for the owning peer, and shows the death text only for named players.
	/// It disables the body so the corpse no longer collides, and triggers the player-died tutorial
	/// sequence under the tutorial id, or "player" when unset.
	/// </summary>
	private void PreDie(string DeathText)
	{
		if( _view.isMine )
		{
			StatManager.Instance.IncrementStat(StatManager.Stat.Deaths, 1.0f);
		}

		GameObject hudObj = Setup.Instance.GetComponent<HUD>().HudObject;
		if (hudObj != null && !string.IsNullOrEmpty(PlayerName))
		{
			var hud = hudObj.GetComponent<GameHUD>();
			hud.ShowMessage2( DeathText );
		}
		
		// display the death message for a fixed amount of time
		StartCoroutine( UpdateDeathMessage() );

		// kill his body!!!
		_body.Enabled = false;

		string tutId = tutorialId;
		if (string.IsNullOrEmpty(tutId)) tutId = "player";

		EB.Sequence.Component.Activate( gameObject, tutId, typeof( SequenceEvent_PlayerDiedTutorial ) );
	}
	
	/// <summary>
	/// With playDeathAnim, DoDying plays the death animation and waits the respawn delay before
	/// PostDie. Without it, PostDie runs at once, as at the end of drowning.
	/// </summary>
	private void Die(string DeathText, bool playDeathAnim)
	{
		PreDie( DeathText );
		_dying = true;
		if (playDeathAnim)
		{
			StartCoroutine( DoDying() );
		}
		else
		{
			PostDie();			
		}
	}
	
	/// <summary>
	/// When respawn is disabled, the player is moved 1000 units back on z and kept at least one
	/// unit above the kill floor, so LateUpdate does not detect another fall. The owner then
	/// announces the death and respawn point, and the local player's active boosts start cooling
	/// down.
	/// </summary>
	private void PostDie()
	{
		if (!LevelData.Instance.enableRespawn)
		{
			Vector3 hidePos = transform.position + Vector3.back * 1000f;
			if (hidePos.y < Tuning.Instance.Player_KillFloor)
			{
				hidePos.y = Tuning.Instance.Player_KillFloor + 1f;
			}
			transform.position = hidePos;
			_body.Position = FSHelper.Vector3ToFVector2(hidePos);
		}
		Vector3 spawnPos = LevelData.Instance.DetermineRespawn(this);
		if (_view.isMine)
		{
			EB.Replication.Manager.RPC("OnPlayerDied", RPCMode.AllBuffered, new object[] { _view.ownerId, spawnPos });
		}

		if (PlayerId == EB.Replication.Manager.LocalPlayerId)
		{
			// go through boost list and kick off any cooldown
			for( int pos = 0; pos < _activeBoosts.Length; ++pos )
			{
				if ((_activeBoosts[pos].Valid) && (_activeBoosts[pos].GetState() == ActiveBoost.State.kActive))
				{
					CooldownBoost( pos );
				}
			}
		}
		
		// Spawning blocks fall detection until the next landing. Clearing Falling drops any fall
		// in progress so it deals no damage.
		Spawning = true;
		Falling = false;
		_dying = false;
	}
	
	
	/// <summary>
	/// Forces the death animation, waits Player_RespawnDelay seconds, then finishes the death in
	/// PostDie.
	/// </summary>
	private IEnumerator DoDying()
	{
		PlayAnim("bot_death", PlayMode.StopAll, true);
			
		yield return new WaitForSeconds( Tuning.Instance.Player_RespawnDelay );
		
		PostDie();
	}

	/// <summary>
	/// Ignores out-of-range or empty slots. For a filled slot it stops the effect, undoes the
	/// type's local effect, and moves the cooldown into inactiveBoosts. The remaining time is read
	/// before Boost is cleared, because the _remainingTime getter returns 0 for an empty slot.
	/// </summary>
	private void CooldownBoost(int slot)
	{
		if (slot < 0 || slot >= _activeBoosts.Length)
		{
			return;
		}

		if (_activeBoosts[slot].Valid)
		{
			_activeBoosts[slot].Cooldown();
			_view.RPC("StopAndDestroyBoostEffect", RPCMode.All, slot, PlayerId);
			_view.RPC("UpdateHUDBoostPortraitIconsRPC", RPCMode.AllBuffered, slot, (int)BoostItem.Type.kMore);

			switch (_activeBoosts[slot].Boost._type)
			{
				case BoostItem.Type.kJetpack:
					SetJetpackMode(JetpackMode.kNone);
					break;

				case BoostItem.Type.kShield:
					_view.RPC("DeactivateShieldRPC", RPCMode.AllBuffered);
					break;

				case BoostItem.Type.kSpeed:
					_boostSpeedFactor = 1f;
					break;

				case BoostItem.Type.kAim:
					_boostAimAssistActive = false;
					break;

				case BoostItem.Type.kMultipleShots:
					extraShots = 0;
					break;

				default:
					break;
			}

			// find a free slot for our inactive beasts
			for (int i = 0; i < inactiveBoosts.Length; i++)
			{
				// Takes the first free record or one already holding this type, so a boost type
				// never ends up with two live records. If none qualifies, the slot keeps its Boost
				// and stays in cooldown until ActiveBoost.UpdateState expires it.
				if ((inactiveBoosts[i].cooldownTime <= 0) || (_activeBoosts[slot].Boost._type == inactiveBoosts[i].boostType))
				{
					inactiveBoosts[i].cooldownTime = _activeBoosts[slot]._remainingTime;
					inactiveBoosts[i].boostType = _activeBoosts[slot].Boost._type;
					_activeBoosts[slot].Boost = null;
					break;
				}
			}

			GameHUD.Instance.GetComponent<HUDSubscreenManager>().storeBoostInGameUi.UpdateItems();

			_view.RPC("UpdateHUDBoostPortraitIconsRPC", RPCMode.AllBuffered, slot, (int)BoostItem.Type.kMore);
		}
	}

	[ RPC ]
	private void DeactivateShieldRPC()
	{
		_shield.Deactivate();
	}
	
	/// <summary>
	/// Counts cooldown records down only while a GameHUD exists. The in-game boost store refreshes
	/// on the frame a record reaches zero, when that boost type becomes buyable again.
	/// </summary>
	private void UpdateInactiveBoosts()
	{
		if (GameHUD.Instance != null)
		{
			for (int i = 0; i < inactiveBoosts.Length; i++)
			{
				if (inactiveBoosts[i].cooldownTime > 0)
				{
					inactiveBoosts[i].cooldownTime -= Time.deltaTime;
		
					if (inactiveBoosts[i].cooldownTime <= 0)
					{
						 GameHUD.Instance.GetComponent<HUDSubscreenManager>().storeBoostInGameUi.UpdateItems();
					}
				}
			}
		}
	}

	/// <summary>
	/// Lists the type of every record still cooling down. The same type can appear more than once
	/// if earlier records were not merged.
	/// </summary>
	public BoostItem.Type[] inactiveBoostTypes()
	{
		List<BoostItem.Type> list = new List<BoostItem.Type>();
		for (int i = 0; i < inactiveBoosts.Length; i++)
		{
			if (inactiveBoosts[i].cooldownTime >0)
			{
				list.Add(inactiveBoosts[i].boostType);
			}
		}
		return list.ToArray();
	}
	
	/// <summary>
	/// Runs from LateUpdate after ground polling. It returns until the model is loaded and while
	/// dying, then chooses idle, reaction, jump, flight or run animations from _move2, applies
	/// pending weapon changes, and rotates the aim bone.
	/// </summary>
	private void UpdateAnim()
	{
		if( !_started || _body == null || _smCharacter == null )
		{
			return;
		}
		
		if( _dying )
		{
			return;
		}

		if (_scheduledSpawnProjectileAndGameHud) LateSpawnProjectileAndGameHudNotification();

		PlayIdle();

		// Any input other than idle cancels a special idle and restarts its countdown.
		if (_move2.Idle == false && _idleTimer != null)
		{
			StopSpecialIdleAnims();
			_idleTimer.Reset();
		}

		if (activeProjectile != null)
		{
			// Only the xy distance is compared against the registered radius. The hit reaction
			// plays once as the projectile comes into range, and the projectile is unregistered so
			// it does not trigger again.
			var delta = activeProjectile.position - transform.position;
			delta.z = 0;
			if (delta.sqrMagnitude < projectileRadius * projectileRadius && !_smCharacter.IsPlaying("bot_hit_reaction"))
			{
				_hitAnticipation = true;
				UnregisterProjectile(activeProjectile);
			}
		}

		if (_hitAnticipation)
		{
			PlayAnim("bot_hit_reaction", PlayMode.StopSameLayer, false);
			_hitAnticipation = false;
		}

		float aimAngle = 0f;

		if (Aiming)
		{
			// Facing follows the aim. For example, an aim of (-1, 1) gives 135°, which faces left,
			// and the angle is mirrored to 180° − 135° = 45°. This is needed because Update flips
			// the model with a negative x scale.
			aimAngle = Mathf.Atan2(_move2._aimDir.y, _move2._aimDir.x);
			RightFacing = Mathf.Abs(aimAngle) < Mathf.PI * 0.5f;
			if (!RightFacing)
			{
				aimAngle = Mathf.Sign(aimAngle) * Mathf.PI - aimAngle;
			}
			// In the air, jetpack or hover modes switch to Flying. The critical-damage particles
			// start on the "lower_leg_L" bone when flight begins. Without a pack, the jump
			// animation plays and Jumping drops the friction.
			if (_move2._up || Jumping || Flying)
			{
				if (IsJetpackActive() || IsHoverpackActive())
				{
					if (!Flying)
					{
						GameObject go = EB.Util.GetObjectExactMatch(gameObject, "lower_leg_L");
						StartHealthStateParticles(criticalDamageParticlesPrefab, go, ref criticalDamageParticles);
					}
					PlayIdle();
					Flying = true;
				}
				else
				{
					PlayAnim( "bot_jump", PlayMode.StopSameLayer, false );
					Jumping = true;
				}
			}
			else if (_move2._left || _move2._right)
			{
				// Moving against the facing direction set by the aim plays the backward run.
				if ((_move2._left && RightFacing) || (_move2._right && !RightFacing))
				{
					PlayAnimWithAudio("bot_run_bk", PlayMode.StopSameLayer, _eventMove, false);
				}
				else
				{
					PlayAnimWithAudio("bot_run", PlayMode.StopSameLayer, _eventMove, false);
				}
			}
			else
			{
				// not moving, make sure the counter animation is gone - using body and thresholding to account for rubber banding
				if (_body.LinearVelocity.Length() < 10.5f)
				{
					StopMoveAnims();
				}
			}
		}
		else
		{
			// Without aiming, facing simply follows the last horizontal input. No input keeps the
			// current facing.
			if (_move2._right)
			{
			    RightFacing = true;
			}
			else if (_move2._left)
			{
			    RightFacing = false;
			}
			
			if (_move2._up || Jumping || Flying)
			{
				if (IsJetpackActive() || IsHoverpackActive())
				{
					PlayIdle();
					Flying = true;
				}
				else
				{
					PlayAnim( "bot_jump", PlayMode.StopSameLayer, false );
					Jumping = true;
				}
			}
			else if (_move2._left || _move2._right)
			{
				// When carrying a placed weapon, the carry animation is requested before the run.
				if (CurrentWeapon._isPlaced)
				{
					PlayAnimWithAudio( "bot_carry_object", PlayMode.StopSameLayer, _eventMove, false );
				}
				PlayAnimWithAudio( "bot_run", PlayMode.StopSameLayer, _eventMove, false );
			}
			else
			{
				// not moving, make sure the counter animation is gone - using body and thresholding to account for rubber banding
				if (_body.LinearVelocity.Length() < 10.5f && Grounded)
				{
					StopMoveAnims();
				}
			}
		}

		// A starting weapon received through SelectStartingWeaponRPC waits until the level is
		// ready, then joins the normal deferred weapon change.
		if (LevelData.Instance.IsReady && StartingWeapon != -1)
		{
			ChangeWeaponTo = StartingWeapon;
			StartingWeapon = -1;
		}

		// Weapon changes wait until no shot is in progress and no shoot or throw animation is
		// playing, so a projectile is never swapped mid-throw. The change is then broadcast to all
		// peers.
		if (ChangeWeaponTo != -1 
			&& !_bFiringInProgress 
			&& !IsPlayingShootingAnim())
		{
			_view.RPC("SelectWeaponRPC", RPCMode.All, new object[]{ ChangeWeaponTo });
			ChangeWeaponTo = -1;
		}
		
		// The "dummy_bone" is rotated about z by the mirrored aim angle. The angle is 0 when not
		// aiming, which returns the bone to rest.
		Transform dummy = _smCharacter.GetBoneTransform("dummy_bone");
		dummy.rotation = Quaternion.Euler(0f, 0f, aimAngle * Mathf.Rad2Deg);
	}

	/// <summary>
	/// Every assignment also requests the animation. PlayIdle assigns it each frame, which is
	/// harmless because PlayAnim does not restart an animation that is already playing.
	/// </summary>
	private string CurrentIdle
	{
		get
		{
			return _currentIdle;
		}
		set
		{
			_currentIdle = value;
			PlayAnim(_currentIdle);
		}
	}
	
	/// <summary>
	/// Skips while dying, burning, puking, drowning, in a special idle or at zero health. Otherwise
	/// it picks the carry idle, the stunned idle below the tuned health percentage (for example 25
	/// means below 0.25 and not aiming), or the plain idle.
	/// </summary>
	public void PlayIdle()
	{
		bool burning = _ourAnimationComponent.IsPlaying("bot_on_fire");
		bool puking = _ourAnimationComponent.IsPlaying("bot_puking");
		bool dying = _ourAnimationComponent.IsPlaying("bot_death");
		bool drowning = _ourAnimationComponent.IsPlaying("bot_drowning");
		
		if (_dying || burning || puking || dying || drowning)
			return;
		
		if (IsPlayingSpecialIdleAnim())
			return;
		
		Health h = GetComponent<Health>();
		if (h.FractionalHealth <= 0)
		{
			// player is already dead, do nothing
			return;
		}
		
		if (CurrentWeapon._isPlaced && CanFire && CurrentWeapon._currentProxy != null)
		{
			PlayAnim("bot_carry_idle", PlayMode.StopSameLayer, false);
		}
		else if (h.FractionalHealth < (Tuning.Instance.Player_PlayStunnedAtPercentHealth / 100f) && !_move2._aiming)
		{
			CurrentIdle = "bot_stunned";
		}
		else
		{
			CurrentIdle = "bot_idle";
		}
	}

	/// <summary>
	/// Applies new movement while keeping the current aiming flag and aim direction, so an outside
	/// caller can steer without disturbing the aim.
	/// </summary>
	public void Move2Ancillary( PlayerInstructions move )
	{
		move.aiming = _move2._aiming;
		move.fireDir = _move2._aimDir;
		Move2( move );
	}

	/// <summary>
	/// Records the move direction even when input cannot be applied, because LateUpdate draws the
	/// move indicator from it. It then copies the input bits, keeps aiming on while a shot is in
	/// progress, queues the state for replication, moves the body, and fires if allowed.
	/// </summary>
	public void Move2( PlayerInstructions move )
	{
		if( !_inputEnabled )
		{
			return;
		}

		_userMoveDir = move.moveDir;
		if( !_started || _body == null || _dying )
		{
			return;
		}
		_move2._left = move.goLeft;
		_move2._right = move.goRight;
		_move2._up = move.jump;
		_move2._down = move.drop;
		_move2._fire = move.fire;
		// Aiming stays true while a shot or its animation is running, so the aim pose holds
		// through the throw. The direction and power only change when the input itself is aiming.
		if( move.aiming || _bFiringInProgress || IsPlayingShootingAnim() )
		{
			_move2._aiming = true;
			if( move.aiming )
			{
				_move2._aimDir = move.fireDir;
				_move2._power = move.fireMag;
			}
		}
		else
		{
			_move2._aiming = false;
		}
		if( _view.isMine && _move2.Moving)
		{
			Camera.mainCamera.SendMessage( "PlayerMoved", gameObject );
		}

		_move2Repl.Merge( _move2 );
		MoveBody(_body, _move2);

		Weapon currentWeapon = CurrentWeapon;
		if (move.fire && CanFire)
		{
			// setting this here, instead of ApplyHit we wouldn't get 
			// the animation playing on the local version of a 
			// remote player
			_bFiringInProgress = true;
			Fire(move.fireDir, RealFirePower);
			// A turn-ending weapon stops further firing unless an extra shot is spent. With
			// extraShots at 1, the first shot keeps CanFire true and the second one clears it.
			if (currentWeapon._endsTurn && !isExtraShot)
			{
				CanFire = false;
			}
		}
	}
	
	/// <summary>
	/// The power set by the last aiming input. Fire passes it to FireRPC, and the HUD uses it to
	/// draw the power arrow.
	/// </summary>
	public float RealFirePower
	{
		get
		{
			return _move2._power;
		}
	}

	/// <summary>
	/// Horizontal input sets a target of ±speed, and no input on the ground or in flight cancels
	/// the current x velocity. Vertical input replaces the y velocity with the jump or flight
	/// speed. X is clamped to ±speed before the modifiers, so 20 with a 1.5 boost gives 30.
	/// </summary>
	private void MoveBody( FSBody body, Move move )
	{
		Microsoft.Xna.Framework.FVector2 delta = new Microsoft.Xna.Framework.FVector2(0f, 0f);

		bool flying = IsHoverpackActive() || IsJetpackActive();
		float speed = flying ? FlySpeed : RunSpeed;

		if (move._left)
		{
			delta.X = -speed;
		}
		else if (move._right)
		{
			delta.X = speed;
		}
		else if (Grounded || flying)
		{
			delta.X = -body.LinearVelocity.X;
		}

		float jump = flying ? FlySpeed : JumpSpeed;

		if (move._up)
		{
			delta.Y = jump;
			// Holding jump with a pack zeroes gravity so the climb rate stays constant. Releasing
			// it without a hover pack restores gravity and ends Flying.
			Modifier_Gravity = flying ? 0f : 1f;
		}
		else if (!IsHoverpackActive())
		{
			Modifier_Gravity = 1f;
			Flying = false;
		}
		if (move._down && IsHoverpackActive())
		{
			delta.Y = -jump;
		}

		Microsoft.Xna.Framework.FVector2 v = body.LinearVelocity;
		// Zeroing y first makes the jump an absolute speed, not one added to the current fall.
		if (move._up || move._down)
		{
			v.Y = 0f;
		}

		v += delta;
		v.X = ModifySpeed(Mathf.Clamp(v.X, -speed, speed));
		
		// The hover pack holds altitude: with no vertical input the y velocity is zeroed every
		// frame.
		if (IsHoverpackActive() && !move._up && !move._down)
		{
			v.Y = 0;
		}
		else
		{
			if(Flying)
				v.Y = ModifySpeed(Mathf.Clamp(v.Y, -jump, jump));
		}

		_body.LinearVelocity = v;
	}

	/// <summary>
	/// Fires the current weapon at a fixed power of 15. It does not check CanFire or change the
	/// move state.
	/// </summary>
	public void FireAt(Vector3 dir)
	{
		float power = 15f;
		Fire(dir, power);
	}

	/// <summary>
	/// Human players spend one of the weapon from the inventory unless infinite ammo is on. A
	/// failure cancels the shot and switches weapon. Placed weapons only start the drop animation
	/// here; the animation event sends FireRPC later. Other weapons send FireRPC to all peers now.
	/// </summary>
	private void Fire(Vector3 direction, float power)
	{
		int weaponIndex = _currentWeaponIndex;
		Weapon w = CurrentWeapon;
		int weaponLevel = -1;
		if (!IsAI)
		{
			if (!GameAttributes.IsAuxFlagSet(GameAttributes.AuxFlagsType.kInfiniteAmmo))
			{
				if (!w.IsFree && !InventoryListener.Instance.UseInGame(w.name, 1))
				{
					EB.Debug.LogError("Failed to use selected weapon, using default");
					ChangeWeaponTo = Arsenal.EmptyWeaponIndex;
					_bFiringInProgress = false;
					return;
				}
				InventoryManager mf = EB.Sparx.Hub.Instance.InventoryManager;

				// In an override inventory where not everything is free, even free weapons use up
				// stock. Running out switches to the next stocked override item.
				if (mf.IsOverriden && !mf.EverythingFree && w.IsFree)
				{
					string weapon = w.name;

					if (!InventoryListener.Instance.UseInGame(weapon, 1))
					{
						SelectFirstOverrideWeapon();
						_bFiringInProgress = false;
						return;
					}
				}
			}

			weaponLevel = WeaponLevel(w.name);
		}
		
		if (w._isPlaced)
		{
			PlaceWeapon(weaponIndex, weaponBone.transform.position, direction, power);
		}
		else
		{
			_view.RPC("FireRPC", RPCMode.All, weaponIndex, weaponBone.transform.position, direction, power, weaponLevel);
		}

		// If that shot used the last one, the empty weapon is queued for the next change window.
		if (!CanUseWeapon(_currentWeaponIndex))
		{
			SelectWeapon(Arsenal.EmptyWeaponIndex);
		}
		
		GameHUD.Instance.OnWeaponSelected(this);
	}

	/// <summary>
	/// Returns the stored level for the weapon's hashed name. It returns -1 for override
	/// inventories or unknown weapons, and OnDamage shows that level plus one.
	/// </summary>
	private int WeaponLevel(string weaponName)
	{
		if (!EB.Sparx.Hub.Instance.InventoryManager.IsOverriden)
		{
			var data = InventoryDB.GetMetaData(EB.Hash.StringHash(weaponName));
			if (data != null)
			{
				return ItemLevelManager.Instance.GetLevel(data.hash);
			}
		}
		return -1;
	}
	
	/// <summary>
	/// Runs on every peer. It removes the held projectile proxy, lets the weapon launch from the
	/// weapon bone, and emits either the turn-ending or the non-ending fired sequence, depending on
	/// the weapon and the extra shots counted on this peer.
	/// </summary>
	[RPC]
	private void FireRPC(int weaponIndex, Vector3 position, Vector3 direction, float power, int weaponLevel)
	{
		Weapon w = CurrentWeapon;
		w.DestroyProjectileProxy(weaponBone.transform);
		LAUNCHPOS = weaponBone.transform.position;
		if (w.Fire(direction, power, this, weaponBone.transform, weaponLevel) )
		{
			Camera.mainCamera.SendMessage("PlayerFired");
			if (GameHUD.Instance != null)
				GameHUD.Instance.SendMessage("OnWeaponFired", this);
		}

		if (w._endsTurn && extraShots <= 0)
		{
			EB.Sequence.Component.Activate(gameObject, _view.viewId.p, typeof(SequenceEvent_PlayerFired));
		}
		else
		{
			EB.Sequence.Component.Activate(gameObject, _view.viewId.p, typeof(SequenceEvent_PlayerFiredNoEndTurn));
		}
		
		// Only the local human player's own shots count toward weapon levelling. A level-up or
		// max-level notice then goes to all peers.
		if ((!IsAI) && (PlayerId == EB.Replication.Manager.LocalPlayerId) && (!EB.Sparx.Hub.Instance.InventoryManager.IsOverriden))
		{
			int weaponHash = EB.Hash.StringHash(w.name);
			
			if (ItemLevelManager.Instance.IncrementUse(weaponHash))
			{
				if (ItemLevelManager.Instance.IsMaxLevel(weaponHash))
				{
					_view.RPC("OnWeaponLevelMaxRPC", RPCMode.All, new object[]{ weaponHash, PlayerId });
				}
				else
				{
					_view.RPC("OnWeaponLevelUpRPC", RPCMode.All, new object[]{ weaponHash, PlayerId, ItemLevelManager.Instance.GetLevel(weaponHash) });
				}
			}
		}
		
		if ((!IsAI) && EB.Sparx.Hub.Instance.InventoryManager.IsOverriden && EB.Sparx.Hub.Instance.InventoryManager.IsEmpty())
		{
			// tell the player they have no weapons left?
			GameObject hudObj = Setup.Instance.GetComponent<HUD>().HudObject;
			if (hudObj != null)
			{
				var hud = hudObj.GetComponent<GameHUD>();
				hud.ShowMessage2("ID_GAME_MESSAGE_INVENTORY_EMPTY");
			}
		}
	}
	
	/// <summary>
	/// Shows a levelled-up message with the new level plus one, and only for players who have a
	/// name.
	/// </summary>
	[RPC]
	private void OnWeaponLevelUpRPC(int weaponHash, uint playerId, int newLevel)
	{
		GameObject hudObj = Setup.Instance.GetComponent<HUD>().HudObject;
		if( hudObj != null )
		{
			GameHUD hud = hudObj.GetComponent<GameHUD>();
			if( EB.Sparx.Hub.Instance.GameManager.Game != null )
			{
				EB.Sparx.Player player = EB.Sparx.Hub.Instance.GameManager.Game.GetPlayer(playerId);
				if( player != null )
				{
					string playerName = EB.Dot.String("name", player.Attributes, string.Empty);
					if (!string.IsNullOrEmpty(playerName))
					{
						string weaponName = InventoryDB.GetMetaData (weaponHash).friendlyName;
						hud.ShowMessage ( EB.Localizer.Format ("ID_GAME_ITEMLEVEL_LEVELLED_UP", playerName, weaponName, newLevel + 1));
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Same lookup as OnWeaponLevelUpRPC, but announces that the weapon reached its maximum level.
	/// </summary>
	[RPC]
	private void OnWeaponLevelMaxRPC(int weaponHash, uint playerId)
	{
		GameObject hudObj = Setup.Instance.GetComponent<HUD>().HudObject;
		if( hudObj != null )
		{
			GameHUD hud = hudObj.GetComponent<GameHUD>();
			if( EB.Sparx.Hub.Instance.GameManager.Game != null )
			{
				EB.Sparx.Player player = EB.Sparx.Hub.Instance.GameManager.Game.GetPlayer(playerId);
				if (player != null)
				{
					string playerName = EB.Dot.String("name", player.Attributes, string.Empty);
					if (!string.IsNullOrEmpty(playerName))
					{
						string weaponName = InventoryDB.GetMetaData (weaponHash).friendlyName;
						hud.ShowMessage ( EB.Localizer.Format ("ID_GAME_ITEMLEVEL_MAXED", playerName, weaponName));
					}
				}
			}
		}
	}
	
	[RPC]
	private void EndFire()
	{
	}

	/// <summary>
	/// Runs on every peer. An active shield absorbs the hit first and starts cooling down when the
	/// shield reports that it broke. Damage then applies any status effect and reaches Health.
	/// Score goes to an attacker from the other team, or always when the points are negative.
	/// </summary>
	[RPC]
	private void ApplyHit( Misc.HitInfo hit )
	{		
		bool dead = _health.IsDead;
		
		EB.Debug.LogWarning("ApplyHitRPC " + hit + " to " + PlayerId);

		for (int pos = 0; pos < _activeBoosts.Length; ++pos)
		{
			if (_activeBoosts[pos].IsActive() && (_activeBoosts[pos].Boost._type == BoostItem.Type.kShield))
			{
				if (_shield.ApplyHit( ref hit ))
				{
					CooldownBoost(pos);
				}
				break;
			}
		}

		// Recorded even for zero-damage hits. OnPlayerCollision sends such a hit when shoving, so
		// a player pushed off the level is credited to the shover by the kill-floor check.
		_lastAttackerID = hit._attackerID;

		if( hit._damage > 0f )
		{
			if( hit._effectType != 0 )
			{
				AddStatusEffect((StatusEffects.Type)hit._effectType, (PlayerEffects.Type)hit._effectVisualType, 
					hit._effectAmount, hit._attackerID, hit._effectApplicationInterval, hit._effectDurationSecs);
			}
			_health.ApplyHit( hit );
			// if the player was'nt dead before and is dead now and the killer is another player
			if ((!dead) && (hit._attackerID != uint.MaxValue))
			{
				if (Scoring.Instance.GetTeamId(hit._attackerID) != Scoring.Instance.GetTeamId( _view.instantiatorId ) || hit._points < 0 )
				{	// add score for kills only if they are from the enemy team, or score for kills within the team if the point value is negative
					Player murderer = LevelData.Instance.GetPlayer(hit._attackerID);
					if (murderer!=null && hit._points > 0)
					  murderer.ScoreVisualTreatment(hit._points,hit._bonusPoints);
					Scoring.Instance.AddScore( hit._attackerID, hit._points + hit._bonusPoints);
				}
			}
		}
		
		// Velocity is replaced, not added. A hit with zero magnitude, such as a shove or interval
		// status damage, therefore stops the body. A real knockback also ends an active jetpack.
		_body.LinearVelocity = hit._dir * hit._mag;
		if (hit._mag > 0)
		{
			for (int pos = 0; pos < _activeBoosts.Length; ++pos)
			{
				if ((_activeBoosts[pos].IsActive()) && (_activeBoosts[pos].Boost._type == BoostItem.Type.kJetpack))
				{
					CooldownBoost(pos);
					break;
				}
			}
		}
	}

	[RPC]
	private void ApplyHealth( float quantity )
	{
		_health.ApplyHeal( quantity );
	}


	[RPC]
	private void PickupKey()
	{
		_hasKey = true;
	}

	/// <summary>
	/// Clears the key here and tells the crate manager that both the key and the chest are gone.
	/// </summary>
	[RPC]
	private void ConsumeKey()
	{
		_hasKey = false;
		CrateManager.Instance.KeyDestroyed();
		CrateManager.Instance.ChestDestroyed();
	}

	/// <summary>
	/// Positive crate points show a floating label and go to the score of the view's owner.
	/// </summary>
	[RPC]
	private void OnCrate( int points )
	{
		if( points > 0 )
		{
			ScoreVisualTreatment(points);
			Scoring.Instance.AddScore(_view.ownerPlayer.PlayerId, points);
		}
	}	

	/// <summary>
	/// Placement happens in two steps. This plays the drop animation, and its "bot_drop_object"
	/// event later sends FireRPC with power 1.
	/// </summary>
	private void PlaceWeapon(int weaponIndex, Vector3 position, Vector3 direction, float power)
	{
		PlayAnim("bot_drop_object", PlayMode.StopAll, true);
	}

	/// <summary>
	/// Registers the floating score label prefab under the HUD panel. The returned id is what
	/// ScoreVisualTreatment passes back to HUDLabels.
	/// </summary>
	private void RegisterPointLabel()
	{
		GameObject asset = EB.Assets.Load("UI/InGameScoreIncrease") as GameObject;
		GameObject panel = EB.Util.GetObject(ScreenManager.Instance.gameObject, "Panel");
		_scoreLabelID = HUDLabels.Instance.Register(asset, panel.transform, 10);
	}
	
	/// <summary>
	/// Human players only. In firing-range mode the points go to WeaponMonitor with no label.
	/// Otherwise the points label appears 10 units above the health bar, and the bonus label at 35
	/// units.
	/// </summary>
	public void ScoreVisualTreatment(int points, int bonusPoints = 0)
	{
		if (!IsAI)
		{
			if (GameAttributes.IsAuxFlagSet(GameAttributes.AuxFlagsType.kResetable))
			{
				WeaponMonitor.Instance.AddPoints(points + bonusPoints);
				return; // no labels in firing range
			}
		
			HUDLabels.Instance.Next(_scoreLabelID, AnimateScore, 
			                        EB.Localizer.Format("ID_GAME_SCORING_POINTS", points),
									_healthBar.transform, Vector3.up * 10f);
			if (bonusPoints > 0)
			{
				GameObject bonus = HUDLabels.Instance.Next(_scoreLabelID, AnimateScore, 
			                        EB.Localizer.Format("ID_GAME_SCORING_BONUS_POINTS", bonusPoints),
									_healthBar.transform, Vector3.up * 35f);
			}
		}
	}

	/// <summary>
	/// Rises at 50 units per second for 2 seconds (about 100 units), then moves to the player's HUD
	/// portrait over 0.25 seconds. mod is 4, so the lerp factor reaches 1 at the end. It stops
	/// early if the label is destroyed.
	/// </summary>
	private IEnumerator AnimateScore(GameObject go, Transform relativeTo, Vector3 offset)
	{
		Vector3 portraitPos = Vector3.zero;
		GameObject hudObj = Setup.Instance.GetComponent<HUD>().HudObject;
		GameHUD gameHUD = null;
		if (hudObj != null)
		{
			gameHUD = hudObj.GetComponent<GameHUD>();
			if (gameHUD != null)
			{
				portraitPos = gameHUD.PortraitPosition(PlayerId);
			}
		}
		float time = 2f;
		Vector3 speed = new Vector3(0f, 50f, 0f);
		Vector3 delta = Vector3.zero;
		while (time > 0f)
		{
			delta += speed * Time.deltaTime;

			if (go != null)
			{
				go.transform.localPosition = relativeTo.localPosition + offset + delta;
			}
			else
			{
				yield break;
			}
			time -= Time.deltaTime;
			yield return 1;
		}
	
		time = 0.25f;
		float mod = 1f / time;
		Vector3 startPos = go.transform.position;
		float startTime = Time.time;
		while (time > 0f)
		{
			if (go != null)
			{
				go.transform.position = Vector3.Lerp(startPos, portraitPos, (Time.time - startTime) * mod);			
			}
			else
			{
				yield break;
			}
			time -= Time.deltaTime;
			yield return 1;
		}
		if (gameHUD != null)
		{
			gameHUD.PointsSucked(PlayerId);
		}
		go.SetActive(false);
	}
	
	#region collisions-physics-motion
	
	/// <summary>
	/// The other player's body while we are touching it and moving toward it. ProcessPush uses it
	/// to choose the push animation.
	/// </summary>
	private FSBody Pushee
	{
		get;
		set;
	}
	
	
	/// <summary>
	/// Casts a centre ray downward from half a unit above the feet. If that misses, two longer rays
	/// start one radius to each side and one radius higher, and count only when the reported hit's
	/// y exceeds 0.259.
	/// </summary>
	private bool PollGround()
	{
		Vector3 normal, hit;
		Vector3 down = new Vector3(0f, -1f);

		Vector3 p = transform.position;
		p.y += 0.5f;
		_centreProbe = false;
		FSFixture fixture;
		if( Misc.RayCast(p, down, out normal, out hit, out fixture, _body) )
		{
			_centreProbe = true;
			return true;
		}
		
		down.y -= _radius;
		
		if (Misc.RayCast(p + new Vector3(-_radius, _radius, 0f), down, out normal, out hit, out fixture, _body))
		{
			if (hit.y > 0.259f)
				return true;
		}
		if (Misc.RayCast(p + new Vector3(_radius, _radius, 0f), down, out normal, out hit, out fixture, _body))
		{
			if (hit.y > 0.259f)
				return true;
		}
		
		return false;
	}
	/// <summary>
	/// Only the player whose turn it is, on its owning peer, reacts. A contact counts as a shove
	/// when our velocity points toward the other body (positive dot product). It stores that body
	/// as Pushee and sends the other player a zero-damage hit naming us as attacker. Returning true
	/// keeps the contact.
	/// </summary>
	private bool OnPlayerCollision(FSFixture fixtureA, FSFixture fixtureB, FSContact contact)
	{
		if (MyTurn() && this._view.isMine)
		{
			Microsoft.Xna.Framework.FVector2 delta = fixtureB.Body.Position - fixtureA.Body.Position;
			Microsoft.Xna.Framework.FVector2 velocity = _body.LinearVelocity;

			if (Microsoft.Xna.Framework.FVector2.Dot(velocity, delta) > 0f)
			{
				GameObject other = fixtureB.Body.UserData as GameObject;
				if (other != null)
				{
					ReplicationView rv = other.GetComponent<ReplicationView>();
					if (rv != null && rv.GetComponent<Player>() != null)
					{
						Pushee = fixtureB.Body;
						Misc.HitInfo hit = new Misc.HitInfo();
						hit._damage = 0;
						hit._attackerID = this._view.instantiatorId;
						rv.RPC("ApplyHit", RPCMode.AllBuffered, new object[] { hit });
					}
				}
			}
		}
		return true;
	}
	
	/// <summary>
	/// Clears Pushee only when the separating body is the one being pushed.
	/// </summary>
	private void OnPlayerSeparation(FSFixture fixtureA, FSFixture fixtureB)
	{
		if (Pushee == fixtureB.Body)
		{
			Pushee = null;
		}
	}
	
	// if we are pushing another player or wall, virtually push instead
	private void ProcessPush()
	{
		// While moving: a Pushee we are heading into plays the broom push. Otherwise a 2-unit ray
		// at half height, in the move direction, that hits a non-Cat1 fixture (not a player) plays
		// the wall push. Without movement both push animations stop.
		if (_move2.Moving)
		{
			if (Pushee != null)
			{
				Microsoft.Xna.Framework.FVector2 delta = Pushee.Position - MyBody.Position;
				Microsoft.Xna.Framework.FVector2 velocity = _body.LinearVelocity;

				if (Microsoft.Xna.Framework.FVector2.Dot(velocity, delta) > 0f)
				{
					PlayAnim("bot_push_broom");
				}
			}
			else
			{
				Vector3 normal, hit;
				FSFixture fixture;
				Vector3 dir = new Vector3(2f, 0f, 0f);

				Vector3 p = transform.position;
				p.y += HalfHeight;
				if (_move2._left)
				{
					dir.x = -dir.x;
				}
				if (Misc.RayCast(p, dir, out normal, out hit, out fixture, MyBody) &&
				    ((fixture.CollisionCategories & Category.Cat1)) == Category.None)
				{
					PlayAnim("bot_push_on_wall");
				}
			}
		}
		else
		{
			StopAnim("bot_push_broom");
			StopAnim("bot_push_on_wall");
		}
	}

	#endregion
	/// <summary>
	/// Entering aim calls the weapon's begin-aim at the weapon bone and stops all animations unless
	/// a shot is in progress. Leaving aim calls end-aim. Update sets this each frame from
	/// _move2._aiming.
	/// </summary>
	private bool Aiming
	{
		get
		{
			return _aiming;
		}
		set
		{
			if (value && !_aiming)
			{
				// aiming from ready position to aim and fire
				if (CurrentWeapon != null && weaponBone != null)
				{
					CurrentWeapon.OnBeginAim(weaponBone.transform);
				}
				if (!_bFiringInProgress && !IsPlayingShootingAnim())
				{
					_smCharacter.Stop();
				}
			}
			else if ((!value) && _aiming)
			{
				CurrentWeapon.OnEndAim();
			}
			_aiming = value;
		}
	}

	/// <summary>
	/// Order matters. Boost expiry and fall tracking run before the aim state and facing are
	/// applied, and the boost timers count down last.
	/// </summary>
	private void Update ()
	{
		TrackActiveBoosts();
		TrackPushing();
		TrackFlying();
		TrackFalling();

		Aiming = _move2._aiming;
		
		Vector3 scale = transform.localScale;
		// Facing is shown by mirroring the x scale. UpdateAnim mirrors the aim angle to match.
		scale.x = Mathf.Abs(scale.x) * (RightFacing ? 1f : -1f);
		transform.localScale = scale;

		// Between network updates, a remote player re-runs only its horizontal input, so it keeps
		// running smoothly. Its vertical motion comes from the replicated velocity.
		if( !_view.isMine )
		{
			Move temp = new Move();
			temp._left = _move2._left;
			temp._right = _move2._right;
			MoveBody(_body, temp);
		}
		
		// update status effects
		if (_view.isMine)
		{
			// Only the owner ticks status effects. Their damage reaches every peer through the
			// ApplyHit RPC.
			_statusEffects.ApplyIntervalStatusEffects(this);
		}
		
		if( !isUpdatingHealthStateParticles )
		{
			StartCoroutine( UpdateHealthStateParticles() );
		}
		
		// Every slot counts down each frame, even empty ones. An empty slot's stored time only
		// matters after Set or Cooldown reloads it.
		for (int pos = 0; pos < _activeBoosts.Length; ++pos)
		{
			_activeBoosts[pos]._remainingTime -= Time.deltaTime;
		}
		UpdateInactiveBoosts();
	}

	/// <summary>
	/// Runs on the local player only. When ActiveBoost.UpdateState moves a slot from active to
	/// cooldown, CooldownBoost undoes its effect and moves the cooldown into inactiveBoosts.
	/// </summary>
	private void TrackActiveBoosts()
	{
		if (PlayerId != EB.Replication.Manager.LocalPlayerId)
		{
			return;
		}

		for( int pos = 0; pos < _activeBoosts.Length; ++pos )
		{
			if( _activeBoosts[pos].Valid && _activeBoosts[pos].UpdateState() )
			{
				ActiveBoost.State state = _activeBoosts[pos].GetState();

				if (_activeBoosts[pos].IsCooldown())
				{
					CooldownBoost( pos );
				}
			}
		}
	}

	private void TrackPushing()
	{
	}

	/// <summary>
	/// Touching the ground always ends Flying for the owner.
	/// </summary>
	private void TrackFlying()
	{
		if (_view.isMine && Grounded)
		{
			Flying = false;
		}
	}

	/// <summary>
	/// A fall starts when the owner is airborne, moving down, not spawning and not flying. The
	/// Falling setter records that height. On landing the damage is min(drop − minimum, maximum) ×
	/// multiplier. For example, a drop of 40 with a minimum of 15, a maximum of 20 and a multiplier
	/// of 2 gives 40 damage.
	/// </summary>
	private void TrackFalling()
	{
		if (_view.isMine)
		{
			if (!Grounded && !Falling && !Spawning && !Flying)
			{
				if (_body.LinearVelocity.Y < 0f)
				{
					Falling = true;
				}
			}
			
            else if (Grounded)
            {
                Spawning = false;
                if (Falling)
                {
                    Falling = false;
                    float height = _zenith - transform.position.y;
                    float adjHeight = height - Tuning.Instance.Player_MinFallHeight;
					EB.Debug.Log("Damage fall: " + adjHeight);
                    if (adjHeight > 0f)
                    {
                        float damage = Mathf.Min(adjHeight, Tuning.Instance.Player_MaxFallHeight) * Tuning.Instance.Player_FallDamageMultiplier;
                        Misc.HitInfo hit = new Misc.HitInfo();
                        hit._damage = damage;
                        hit._attackerID = uint.MaxValue;
						_view.RPC("ApplyHit", RPCMode.AllBuffered, new object[] { hit });
                    }
                }
            }
			else if (Flying)
			{
				Falling = false;
			}
		}
	}

	/// <summary>
	/// Copies the physics result into the transform, then derives Grounded, push, jump end,
	/// friction, knockback end and kill-floor death from it. Only after that does it update
	/// animations, projectile visibility, the health bar and the HUD guides.
	/// </summary>
	private void LateUpdate ()
	{
	    if (MyBody != null)
	    {
	        // Counts current contacts. Any contact at all, including a wall, ends the knockback
	        // animation further down.
	        FSContactEdge c = _body.ContactList;
	        _contactCount = 0;
	        while (c != null)
	        {
	            _contactCount++;
	            c = c.Next;
	        }
	    }
		_idleTimer.Update();

		Vector3 p = transform.position;
		p.x = _body.Position.X;
		p.y = _body.Position.Y;
		Vector3 euler = transform.rotation.eulerAngles;
		euler.z = _body.Rotation * Mathf.Rad2Deg;
		transform.position = p;
		transform.rotation = Quaternion.Euler(euler);

		Grounded = PollGround();
		
		if (MyTurn())
		{
			ProcessPush();
		}

		// The jump ends once the body is falling faster than 1 unit per second, which allows
		// friction to be restored.
		if (Jumping)
		{
			if (_body.LinearVelocity.Y < -1f)
			{
				Jumping = false;
			}
		}
		
		if (_centreProbe && !Jumping)
		{
			Friction = 1f;
		}
		
		if (_knockback && _contactCount > 0)
		{
			_knockback = false;
			StopAnim("bot_knockback_reaction");
		}
		
		// Below the kill floor, the owning peer scores and announces the fall death and destroys a
		// carried key. Every peer then updates kill or suicide statistics when the recorded
		// attacker matches the player from LevelData, and disables the body.
		if (p.y < Tuning.Instance.Player_KillFloor)
		{
			if (_view.isMine && !IsDying)
			{
				Debug.LogError(string.Format("Player {0} dying with attacker {1}", PlayerId, _lastAttackerID));
				Scoring.Instance.PlayerDied(PlayerId, _lastAttackerID);
				Die( EB.Localizer.Format("ID_GAME_DEATH_FALLEN", PlayerName), true );
				if (_hasKey)
				{
					_hasKey = false;
					CrateManager.Instance.KeyDestroyed();
				}
			}
	        // Murder count PROOF!
	        var murderer = LevelData.Instance.GetPlayer();
	        if (murderer != null)
	        {
	            if (_lastAttackerID == murderer.PlayerId)
	            {
					if (!_view.isMine)
					{
						StatManager.Instance.IncrementStat(StatManager.Stat.Kills, 1.0f);
					}
					else
					{
						StatManager.Instance.IncrementStat(StatManager.Stat.Suicides, 1.0f);
					}
					_lastAttackerID = uint.MaxValue;
	            }
	        }
			_body.Enabled = false;
		}
		
		
		UpdateAnim();
		
        // && binds tighter than ||. The projectile is shown when it is hidden and no special idle
        // or stunned animation is playing, or always while aiming or for AI.
        if (!IsShowingProjectile && !IsPlayingSpecialIdleAnim() && !IsPlayingStunnedAnim() || _move2._aiming || IsAI )
		{
			ShowProjectile(true);
		}

        if (_healthBar != null)
        {
            // The health bar hides at zero hit points and comes back when health returns, for
            // example after respawn.
            if (_health._hitPoints <= 0f && _healthBar.IsShowing)
            {
                _healthBar.Show(false);
            }
            else if (_health._hitPoints > 0f && !_healthBar.IsShowing)
            {
                _healthBar.Show(true);
            }
        }
		
		// Aim guides are drawn only for human players. Placed, beam, carpet-bomb and melee weapons
		// get an aim device, or the airstrike device for aimed carpet bombs. Other weapons get a
		// power arrow, with a predicted flight path in tutorials or under the aim boost.
		float aimAngle = Mathf.Atan2(this._move2._aimDir.y, this._move2._aimDir.x) * Mathf.Rad2Deg;
		if (!IsAI)
		{
			// draw aim device only if is not a bot
			if (CurrentWeapon._isPlaced || CurrentWeapon._eType == Weapon.Type.kBeam || CurrentWeapon._eType == Weapon.Type.kCarpetBomb || CurrentWeapon._eType == Weapon.Type.kMelee)
			{
				if (Aiming && CanFire)
				{
					CarpetBomb carpet = CurrentWeapon.weaponPrefab.GetComponent<CarpetBomb>();
					if (carpet != null && carpet._aimedEntryPoint)
					{
						PlayerHUD.DrawAirstrikeAimDevice(this.transform.position, this.RealFirePower, this._move2._aimDir);
					}
					else
					{
						PlayerHUD.DrawAimDevice(this.transform.position, CurrentWeapon.deviceOffset, aimAngle);
					}
				}
			}
			else if (Aiming)
			{
				if ((!_bFiringInProgress) && CanFire)
				{
					if (weaponBone != null)
					{
						PlayerHUD.DrawPowerArrowFINAL(weaponBone.transform.position, CurrentWeapon.deviceOffset, aimAngle, RealFirePower, Tuning.Instance.Control_PowerMeterDisplayScale);
						if (GameAttributes.IsTutorialGameMode() || _boostAimAssistActive)
						{
							PlayerHUD.DrawProjectileFlight(weaponBone.transform.position, CurrentWeapon.deviceOffset, aimAngle, RealFirePower, CurrentWeapon, MyBody);
						}
					}
				}
				else if (CurrentWeapon._postActivationAim)
				{
					PlayerHUD.DrawAimDevice(weaponBone.transform.position, CurrentWeapon.deviceOffset, aimAngle);
				}
			}
		}
		
		// draw player 
		if (_view.isMine && !IsAI && MyTurn())
		{
			// The movement ring and direction indicator appear only on the owner's turn, and the
			// direction only beyond a quarter of full stick.
			PlayerHUD.DrawMoveRing(this.transform.position + Vector3.up, 5.0f);
			if (_userMoveDir.magnitude > 0.25f)
			{
				PlayerHUD.DrawMoveIndicator(this.transform.position + Vector3.up, 5.0f, _userMoveDir);
			}
		}
	}

	/// <summary>
	/// Compares with LevelData's current player. Shoves and push animations depend on it.
	/// </summary>
	public bool MyTurn()
	{
		return LevelData.CurrentPlayer == this;
	}

	/// <summary>
	/// Read and write must use the same field order: position, velocity, move, health, key, weapon
	/// selection. Readers overwrite the body and _move2. The writer sends the accumulated
	/// _move2Repl and then resets it, so a fire press is sent once.
	/// </summary>
	private void OnSerializeView( EB.BitStream stream )
	{
		if (_body == null)
		{
			return;
		}
		
		Microsoft.Xna.Framework.FVector2 pos = _body.Position;
		Microsoft.Xna.Framework.FVector2 vel = _body.LinearVelocity;
		
		stream.SerializeFixed16( ref pos.X, 8 );
		stream.SerializeFixed16( ref pos.Y, 8 );
		stream.SerializeFixed16( ref vel.X, 8 );
		stream.SerializeFixed16( ref vel.Y, 8 );

		if( stream.isReading )
		{
			_body.Position = pos;
			_body.LinearVelocity = vel;
			_move2.Serialize( stream );
		}
		else
		{
			_move2Repl.Serialize( stream );
			_move2Repl.Reset();
		}

		_health.Serialize( stream );
		stream.Serialize( ref _hasKey );
		stream.Serialize(ref _selectingWeapon);
	}

	/// <summary>
	/// The false-to-true edge plays the landing sound and, when the "camsh" attribute was set,
	/// shakes the camera.
	/// </summary>
	public bool Grounded
	{
		get
		{
			return _grounded;
		}
		set
		{
			if( value && !_grounded )
			{
				_audioEmitter.Play(_eventLand);
				if (_cameraShake)
				{
					Camera.mainCamera.SendMessage("Shake", new CameraShake.ShakeInfo(1f, 3));
				}
			}
			_grounded = value;
		}
	}

	public bool Flying
	{
		get
		{
			return _flying;
		}
		set
		{
			_flying = value;
		}
	}

	public bool ShieldActive
	{
		get
		{
			return _shieldActive;
		}
	}

	public Microsoft.Xna.Framework.FVector2 LinearVelocity()
	{
		return _body.LinearVelocity;
	}
	
	/// <summary>
	/// Records the attacker and updates kill and suicide statistics. On death it builds the death
	/// message, decides what happens to a carried key, clears status effects and may set up a
	/// revenge sale. Non-fatal hits play a bullet death or a knockback animation.
	/// </summary>
	private void OnDamage( Misc.DamageInfo dmgInfo )
	{
		_lastAttackerID = dmgInfo.attackerID;

		if( EB.Replication.Manager.LocalPlayer != null && dmgInfo.attackerID == EB.Replication.Manager.LocalPlayer.PlayerId && dmgInfo.dead )
		{
			if (!_view.isMine)
			{
				StatManager.Instance.IncrementStat(StatManager.Stat.Kills, 1.0f);
			}
			else if (PlayerId == dmgInfo.attackerID)
			{
				StatManager.Instance.IncrementStat(StatManager.Stat.Suicides, 1.0f);
			}
			_lastAttackerID = uint.MaxValue;
		}
		
		if ((dmgInfo.attackerID == uint.MaxValue) && (EB.Replication.Manager.LocalPlayer != null) && EB.Replication.Manager.LocalPlayer.PlayerId == PlayerId)		
		{
			StatManager.Instance.IncrementStat(StatManager.Stat.Suicides, 1.0f);
		}

		if( dmgInfo.dead )
		{
			string attackerName = string.Empty;
			
			if( EB.Sparx.Hub.Instance.GameManager.Game != null )
			{
				EB.Sparx.Player player = EB.Sparx.Hub.Instance.GameManager.Game.GetPlayer(dmgInfo.attackerID);
				
				if( player != null )
				{
					attackerName = player.Attributes["name"] as string;
				}
			}
			
			string murderText = EB.Localizer.Format("ID_GAME_DEATH_DIED", PlayerName);

			if (!string.IsNullOrEmpty(attackerName))
			{
				if (attackerName == PlayerName)
				{
					murderText = EB.Localizer.Format ("ID_GAME_DEATH_SUICIDE", PlayerName);
				}
				else
				{
					if (EB.Sparx.Hub.Instance.InventoryManager.IsOverriden)
					{
						murderText = EB.Localizer.Format ("ID_GAME_DEATH_KILLED", attackerName, PlayerName);
					}
					else
					{
						InventoryDB.MetaData data = InventoryDB.GetMetaData(dmgInfo.weaponHash);
						if (data == null)
						{
							EB.Debug.LogWarning("Invalid hash for weapon: " + dmgInfo.weaponHash + ", displaying default kill text");
							murderText = EB.Localizer.Format ("ID_GAME_DEATH_KILLED", attackerName, PlayerName);
						}
						else
						{
							// The thresholds are scanned from the start, keeping the last range
							// whose threshold the level reaches. For example, ranges [0, 3, 7] and
							// level 5 select RANGE1. The message shows the level plus one.
							string messageInRangeId = "ID_GAME_DEATH_KILLED_WEAPONLEVEL_RANGE0";
							if (LevelData.Instance.PlayerIsAI(dmgInfo.attackerID))
							{
								murderText = EB.Localizer.Format ("ID_GAME_DEATH_KILLED", attackerName, PlayerName);
							}
							else 
							{
								for (int i = 0; i < Tuning.Instance.ItemLevelling_HudRange.Length; ++i)
								{
									if (dmgInfo.weaponLevel >= Tuning.Instance.ItemLevelling_HudRange[i])
									{
										messageInRangeId = "ID_GAME_DEATH_KILLED_WEAPONLEVEL_RANGE" + i;
									}
									else
									{
										break;
									}
								}
								string weaponName = EB.Localizer.GetString(data.friendlyName);
								murderText = EB.Localizer.Format (messageInRangeId, attackerName, PlayerName, dmgInfo.weaponLevel + 1, weaponName);
							}
						}
					}
				}
			}

			Die( murderText, true);

			// A killing hit at or above the threshold destroys the key. A weaker one drops it
			// where the player died, except for human players in tutorial mode.
			if( _hasKey )
			{
				_hasKey = false;
				if( dmgInfo.damage >= Tuning.Instance.KeyDamageRespawnThreshold )
				{
					CrateManager.Instance.KeyDestroyed();
				}
				else
				{
					if (!IsAI)
					{
						if (!GameAttributes.IsTutorialGameMode())
							CrateManager.Instance.SpawnKey(transform);
					}
					else
					{
						CrateManager.Instance.SpawnKey(transform);
					}
				}
			}

			_statusEffects.Clear();

			// Check Revenge Sale data
			if (!ImpulseWeaponPurchaseUI.IsActive && GameAttributes.GetMode(GameAttributes.GetValue(GameAttributes.AttributeType.Mode)) == GameAttributes.Mode.Survival && 
				Profile.Instance.RevengeSaleAvailable && dmgInfo.attackerID != EB.Replication.Manager.LocalPlayer.PlayerId && PlayerId == EB.Replication.Manager.LocalPlayer.PlayerId)
			{
				float randomResult = UnityEngine.Random.Range(0f, 1f);
				if (Profile.Instance.RevengeSaleAlwaysShows || DebugSettings.ForceRevengeSaleRoll || randomResult <= Tuning.Instance.RevengeSaleProbability)		
				{
					Player murderer = LevelData.Instance.GetPlayer(dmgInfo.attackerID);
					if (murderer != null)
					{
						Weapon weapon = murderer.CurrentWeapon;
						if (weapon != null)
						{
							InventoryDB.MetaData data = InventoryDB.GetMetaData(EB.Hash.StringHash(weapon.name));
							if (data != null)
							{
								EB.Debug.Log("killed by " + data.name + ", RV quantity: " + data.revengeSaleQuantity);
								if (Profile.Instance.RevengeSaleAlwaysShows || data.revengeSaleQuantity > 0)
								{
									bool ownIt = EB.Sparx.Hub.Instance.InventoryManager.GetCount(data.name) > 0;
									bool unlocked = !data.IsLocked;
									bool hidden = data.isHidden;
									if (Profile.Instance.RevengeSaleAlwaysShows ||
									    	(!hidden && !ownIt && !unlocked))
									{
										float gameTime = GameHUD.Instance.GameTimeSecsRemaining;
										if (Profile.Instance.RevengeSaleAlwaysShows ||
										    	(gameTime >= Tuning.Instance.RevengeSaleMinimumGameTimeSecs))
										{
											_revengeSaleInfo = new RevengeSaleInfo();
											_revengeSaleInfo.attackerName = murderer.PlayerName;
											_revengeSaleInfo.weaponName = data.name;
										}
									}
								}
							}
						}
					}
				}
			}
		}
		else if( dmgInfo.bullet )
		{
			PlayAnim("bot_riddled_death", PlayMode.StopAll, false);
		}
		else if (Aiming == false)
		{
			_knockback = true;
			PlayAnim("bot_knockback_reaction", PlayMode.StopSameLayer, true);
		}
	}

	/// <summary>
	/// Resolved from Arsenal by index on every access, so it always matches _currentWeaponIndex.
	/// </summary>
	public Weapon CurrentWeapon
	{
		get
		{
			return Arsenal.WeaponAt(_currentWeaponIndex);
		}
	}

	/// <summary>
	/// AI players, and games where everything is free, may use any weapon. Otherwise a non-free
	/// weapon needs stock, and in an override inventory even a free weapon needs stock.
	/// </summary>
	public bool CanUseWeapon(int index)
	{
		if (!IsAI && !EB.Sparx.Hub.Instance.InventoryManager.EverythingFree)
		{
			Weapon w = Arsenal.WeaponAt(index);
			if (!w.IsFree && EB.Sparx.Hub.Instance.InventoryManager.GetCount(w.name) == 0)
			{
				EB.Debug.Log("Can't use weapon " + w.name);
				return false;
			}
			if (EB.Sparx.Hub.Instance.InventoryManager.IsOverriden && EB.Sparx.Hub.Instance.InventoryManager.GetCount(w.name) == 0)
			{
				EB.Debug.Log("Can't use weapon " + w.name);
				return false;
			}
		}
		return true;
	}

	/// <summary>
	/// Picks the first override item that is in stock. The search stops at that item even if
	/// Arsenal has no weapon by its name.
	/// </summary>
	public void SelectFirstOverrideWeapon()
	{
		InventoryManager im = EB.Sparx.Hub.Instance.InventoryManager;
		if (im.IsOverriden)
		{
			for (int i = 0; i < im.OverrideCount; ++i)
			{
				string itemName = im.GetOverrideItem(i);
				if (im.GetCount(itemName) > 0)
				{
					int index = Arsenal.GetWeaponIndex(itemName);
					if (index >= 0)
					{
						SelectWeapon(index);
					}
					break;
				}
			}
		}
	}

	/// <summary>
	/// Only queues the change. UpdateAnim applies it through SelectWeaponRPC once firing and
	/// shooting animations are done.
	/// </summary>
	public void SelectWeapon(int index)
	{
    	ChangeWeaponTo = index;
	}
	
	public void SelectFirstAvailableWeapon()
	{
		ChangeWeaponTo = FindFallbackWeaponIndex();
	}
		
	[RPC]
	private void SelectStartingWeaponRPC(int index)
	{
		StartingWeapon = index;
	}

	/// <summary>
	/// An out-of-range index is only logged. The old weapon's proxy is removed, the new sprite is
	/// swapped onto the "weapon" bone and the mesh is rebuilt, and the projectile spawn waits for
	/// the next UpdateAnim.
	/// </summary>
	[RPC]
	private void SelectWeaponRPC(int index)
	{
		if (index < 0 || index >= Arsenal.NumItems(InventoryItem.Category.Weapon))
		{
			EB.Debug.LogError("Select Weapon called with out of range weapon index! Num weapons "
			                  + Arsenal.NumItems(InventoryItem.Category.Weapon) + " requested index " + index);
		}
		
		Weapon w = Arsenal.WeaponAt(_currentWeaponIndex);
		if (w != null && weaponBone != null)
		{
			w.DestroyProjectileProxy(weaponBone.transform);
		}
		_currentWeaponIndex = index;
		w = Arsenal.WeaponAt(_currentWeaponIndex);
		if (_smCharacter != null && !string.IsNullOrEmpty(w.spriteName))
		{
			string weaponAtlasName = "weapon_1";
			if (w.spriteAtlas != null)
			{
				_smCharacter.ClearAddedAtlases();
				_smCharacter.AddAtlas(w.spriteAtlas);
                weaponAtlasName = w.spriteAtlas.name;
			}
			else
			{
				EB.Debug.LogWarning ("Weapon's sprite atlas is null!!! How did this happen???");
			}

			_smCharacter.SwapBoneTexture("weapon", "weapon_1", "shotgun", weaponAtlasName, w.spriteName);
			// SmoothMoves needs the mesh regenerated to show the swapped texture
			_smCharacter.GenerateMesh();
			DoIdle();
		}

		// if our current projectile is not loaded, we need to wait until aiming BEFORE we can spawn the projectile proxy
		_scheduledSpawnProjectileAndGameHud = true;
	}

	/// <summary>
	/// Clears the flag first, so the spawn and HUD notice happen once per weapon change.
	/// </summary>
	private void LateSpawnProjectileAndGameHudNotification()
	{
		_scheduledSpawnProjectileAndGameHud = false;
		SpawnProjectile();
		if (GameHUD.Instance != null)
        {
            GameHUD.Instance.OnWeaponSelected(this);
        }
	}

	public int WeaponIndex()
	{
		return _currentWeaponIndex;
	}
	
	/// <summary>
	/// Plays a random special idle when AllowIdle permits and restarts the timer for the next one.
	/// The debug setting shortens the wait.
	/// </summary>
	private void DoIdle()
	{
		if( !AllowIdle )
		{
			return;
		}
			
		string idleAnim = Misc.RandomString(_idleAnims);
		PlayAnim(idleAnim);

		if (DebugSettings.FasterIdling)
		{
			_idleTimer.Start(UnityEngine.Random.Range(3, 4));
		}
		else
		{
			_idleTimer.Start(UnityEngine.Random.Range(Tuning.Instance.Player_SpecialIdleWaitMin, Tuning.Instance.Player_SpecialIdleWaitMax));
		}
	}

	/// <summary>
	/// Hides or shows the "weapon" bone and the weapon's projectile on it. It returns quietly while
	/// the model is still loading.
	/// </summary>
	private void ShowProjectile( bool show )
	{
		if( _smCharacter == null )
		{
            /* This is a valid condition if a remote player is still being loaded. We will
			   call SpawnProjectile when we are done.*/
			return;
		}

		_smCharacter.HideBone( "weapon", !show );		
		Weapon w = Arsenal.WeaponAt (_currentWeaponIndex);
		if (w != null && weaponBone != null)
		{
			w.ShowProjectile (weaponBone.transform, show);
		}
		else if (weaponBone == null)
		{
			EB.Debug.LogWarning("trying to access weapon bone after it's been nulled");
		}
		else
		{
		    EB.Debug.LogWarning("Unable to find weapon at index " + _currentWeaponIndex
		    	+ ",  there are " + Arsenal.NumItems(InventoryItem.Category.Weapon) + " weapons in the arsenal");
		}
		IsShowingProjectile = show;
	}

	/// <summary>
	/// Returns true as soon as any listed animation is playing. It returns false before the model
	/// exists.
	/// </summary>
	public bool IsPlayingOneOfTheseAnims(string[] anims)
	{
		if (_smCharacter != null)
		{
			foreach (string s in anims)
			{
				if (_smCharacter.IsPlaying(s)) return true;
			}
		}
		return false;
	}
	
	private bool IsPlayingShootingAnim()
	{
		return IsPlayingOneOfTheseAnims(_shootingAnims);
	}
	
	private bool IsPlayingStunnedAnim()
	{
		return IsPlayingOneOfTheseAnims(_stunnedAnims);
	}
	
	private bool IsPlayingSpecialIdleAnim()
	{
		return IsPlayingOneOfTheseAnims(_idleAnims);
	}
	
	/// <summary>
	/// Stops every movement animation one by one. UpdateAnim calls this once the body has nearly
	/// stopped.
	/// </summary>
	private void StopMoveAnims()
	{
		if (_smCharacter != null)
		{
			foreach (string s in _moveAnims)
			{
				_smCharacter.Stop(s);
			}
		}
	}

	private void StopStunnedAnims()
	{
		if (_smCharacter != null)
		{
			foreach (string s in _stunnedAnims)
			{
				_smCharacter.Stop(s);
			}
		}
	}

	private void StopSpecialIdleAnims()
	{
		if (_smCharacter != null)
		{
			foreach (string s in _idleAnims)
			{
				_smCharacter.Stop(s);
			}
		}
	}
	
	public void StopAnim(string animName)
	{
		if (_smCharacter != null)
			_smCharacter.Stop(animName);
	}

	/// <summary>
	/// Holds one projectile at a time, and a later registration replaces the earlier one.
	/// UpdateAnim plays the hit reaction when it comes within the radius.
	/// </summary>
	public void RegisterProjectile (Transform trans, float radius)
	{
		activeProjectile = trans;
		projectileRadius = radius;
	}

	public void UnregisterProjectile (Transform trans)
	{
		if (activeProjectile == trans)
		{
			activeProjectile = null;
		}
	}

	public bool CanFire { get; private set; }

	/// <summary>
	/// Aiming is allowed while firing is allowed, or during a shot for weapons that keep aiming
	/// after activation.
	/// </summary>
	public bool CanAim()
	{
		return (CanFire || (CurrentWeapon._postActivationAim && _bFiringInProgress) || (CurrentWeapon._isPlaced && CanFire));
	}

	/// <summary>
	/// Loot only counts for the owning peer, so each reward is added once.
	/// </summary>
	private void AddLootRivets(int val)
	{
		if (_view.isMine)
		{
			Profile.Instance.AddSessionSoftCurrency(val);
		}
	}

	private void AddLootXp(int val)
	{
		if (_view.isMine)
		{
			Profile.Instance.AddSessionXP(val);
		}
	}
	
	/// <summary>
	/// Started from Update whenever no delayed start is pending. Below the critical fraction (0.3
	/// by default) it switches at once to the critical emitter on the head. Below the severe
	/// fraction (0.5) it waits a random delay, then starts the severe emitter on a random bone.
	/// Above both, it stops them.
	/// </summary>
	private IEnumerator UpdateHealthStateParticles()
	{
		if( _health.FractionalHealth < criticalDamagePercentage )
		{
			if( criticalDamageParticles == null || (criticalDamageParticles != null && !criticalDamageParticles.isPlaying) )
			{
				GameObject rootObj = EB.Util.GetObjectExactMatch(gameObject, "head");
				
				//Stop the other emitter if it exists
				StopHealthStateParticles(severeDamageParticles);
				StartHealthStateParticles(criticalDamageParticlesPrefab, rootObj, ref criticalDamageParticles);
				
			}
		}
		else if( _health.FractionalHealth < severeDamagePercentage )
		{
			if( severeDamageParticles == null || (severeDamageParticles != null && !severeDamageParticles.isPlaying) )
			{
				string boneName = _emitterBones[Random.Range(0, _emitterBones.Length)];
				GameObject rootObj = EB.Util.GetObjectExactMatch(gameObject, boneName);
				
				float delay = Random.Range(severeDamageMinDelay, severeDamageMaxDelay);
				// The flag stays set during the delay, so Update does not start more copies of
				// this coroutine.
				isUpdatingHealthStateParticles = true;
				yield return new WaitForSeconds(delay);
				
				//Stop the critical emitter if it is active
				StopHealthStateParticles(criticalDamageParticles);
				StartHealthStateParticles(severeDamageParticlesPrefab, rootObj, ref severeDamageParticles);
				isUpdatingHealthStateParticles = false;
			}
		}
		else
		{
			StopHealthStateParticles(criticalDamageParticles);
			StopHealthStateParticles(severeDamageParticles);
		}
	}
	
	/// <summary>
	/// Creates and parents the instance on first use. After that it reparents a stopped instance to
	/// the new bone and plays it again. A playing instance, or a null prefab, is left alone.
	/// </summary>
	private void StartHealthStateParticles(ParticleSystem prefab, GameObject rootObj, ref ParticleSystem instance)
	{
		if( prefab != null )
		{
			if( instance == null )
			{
				instance = Instantiate(prefab) as ParticleSystem;
				if( rootObj != null )
				{
					Transform _emitterTransform = rootObj.transform;
					instance.gameObject.transform.parent = _emitterTransform;
					instance.gameObject.transform.localPosition = Vector3.zero;
				}
			}
			else if( !instance.isPlaying )
			{
				if( rootObj != null )
				{
					Transform _emitterTransform = rootObj.transform;
					instance.gameObject.transform.parent = _emitterTransform;
					instance.gameObject.transform.localPosition = Vector3.zero;
				}
				instance.Play();
			}
		}
	}
	
	private void StopHealthStateParticles(ParticleSystem instance)
	{
		if( instance != null )
		{
			instance.Stop();
		}
	}

	public enum JetpackMode
	{
		kNone,
		kJetPack,
		kHoverPack,
	}

	/// <summary>
	/// The jetpack ignores gravity. The hover pack also zeroes the gravity scale. Turning the pack
	/// off restores gravity and ends Flying.
	/// </summary>
	void SetJetpackMode( JetpackMode mode )
	{
		_jetpackMode = mode;
		switch (_jetpackMode)
		{
		case JetpackMode.kJetPack:
			// no gravity while the jetpack is active
			_body.IgnoreGravity = true;
			break;
		case JetpackMode.kHoverPack:
			// no gravity while the jetpack is active
			_body.IgnoreGravity = true;
			Modifier_Gravity = 0f;
			break;
		case JetpackMode.kNone:
			_body.IgnoreGravity = false;
			Modifier_Gravity = 1f;
			Flying = false;
			break;
		}
	}

	public bool IsJetpackActive()
	{
		return _jetpackMode == JetpackMode.kJetPack;
	}

	public bool IsHoverpackActive()
	{
		return _jetpackMode == JetpackMode.kHoverPack;
	}

	public Vector3 AimingDir
	{
		get
		{
			return _move2._aimDir;
		}
	}
	
	// more debug stuff
	#region debug stuff
	public static bool DebugOn { get; set; }

	/// <summary>
	/// Editor gizmos for the body's bounding box, the weapon bone and the last launch position.
	/// </summary>
	private void OnDrawGizmos()
	{
		if( _body != null )
		{
			Gizmos.color = Color.red;
			Misc.DrawFatAABB( _body );
		}

		if( weaponBone != null )
		{
			Gizmos.matrix = Matrix4x4.identity;
			Gizmos.color = new Color(0.8f, 0.7f, 1f);
			Gizmos.DrawWireCube(weaponBone.transform.position, 0.5f * Vector3.one);
		}
		
		Gizmos.color = new Color(1f, 0.7f, 0.7f);
		Gizmos.DrawSphere(LAUNCHPOS, 0.5f);
	}
	
	/// <summary>
	/// Recomputes the base jump speed after the jump-height tuning value changes.
	/// </summary>
	public void Debug_UpdateTuningVariables()
	{
		_baseJumpSpeed = Misc.JumpSpeedRequiredToAttainHeight( Tuning.Instance.Player_JumpHeight * 0.1f, -FSWorldComponent.PhysicsWorld.Gravity.Y );
	}
	#endregion

	public float JumpHeight
	{
		get
		{
			return Tuning.Instance.Player_JumpHeight * 0.1f;
		}
	}

	/// <summary>
	/// For example, a base of 20, a Jump part bonus of 10 percent and a current jump-height bonus
	/// of 0.25 give 20 * 1.1 + 20 * 0.25 = 27.
	/// </summary>
	private float JumpSpeed
	{
		get
		{
			return (_baseJumpSpeed * (1 + PartManager.Instance.GetTotalAttributeValue(_myRecipe, RobotAttribute.RobotAttributeType.Jump) * 0.01f)
				+ _baseJumpSpeed * AttributesManager.instance._currentJumpHeight);
		}
	}

	private float FlySpeed
	{
		get
		{
			return Tuning.Instance.Player_FlySpeed;
		}
	}
	
	/// <summary>
	/// Same structure as JumpSpeed. A run speed of 30 with a 20% Speed part bonus and a 0.1 speed
	/// bonus gives 30 * 1.2 + 3 = 39.
	/// </summary>
	private float RunSpeed
	{
		get
		{
			return (Tuning.Instance.Player_RunSpeed * (1 + PartManager.Instance.GetTotalAttributeValue(_myRecipe, RobotAttribute.RobotAttributeType.Speed) * 0.01f)
				+ Tuning.Instance.Player_RunSpeed * AttributesManager.instance._currentSpeed);
		}
	}
	
	/// <summary>
	/// Reports a point a quarter of the height above the transform, which sits at the feet.
	/// </summary>
	public Microsoft.Xna.Framework.FVector2 Position()
	{
		Microsoft.Xna.Framework.FVector2 pos = FSHelper.Vector3ToFVector2(transform.position);
		pos.Y += HalfHeight * 0.5f;
		return pos;
	}

	private bool Spawning { get; set; }
	/// <summary>
	/// Only a false-to-true change records the starting height as _zenith. TrackFalling measures
	/// fall damage from it.
	/// </summary>
	private bool Falling 
	{
		get
		{
			return _falling;
		}
		set
		{
			if (value != _falling)
			{
				_falling = value;
				if (_falling)
				{
					_zenith = transform.position.y;
				}
			}
		}
	}

	/// <summary>
	/// Clears the in-progress flag and leaves aim, which calls the weapon's end-aim and lets a
	/// pending weapon change go through.
	/// </summary>
	public void FinishedFiring()
	{
		_bFiringInProgress = false;
		Aiming = false;
	}

	/// <summary>
	/// Static, so the event table below is added only for the first model that loads in the
	/// process.
	/// </summary>
	private static bool AnimEventsInitialized { get; set; }
	private struct AnimEventInfo
	{
		public string animName;
		public string fnName;
		public float time;
		public string parm;
	}

	/// <summary>
	/// Each entry adds an AnimationEvent at the given time to the named clip. The string goes
	/// through AnimRebroadcast, and OnPlayerAnimEvent reacts to the name after the prefix.
	/// </summary>
	private static AnimEventInfo[] _animEvents = new AnimEventInfo[]
	{
		new AnimEventInfo{animName = "bot_hack", fnName = "OnAnimEvent", time = 37f, parm = "OnPlayerAnimEvent:bot_hack_hit"},
		new AnimEventInfo{animName = "bot_hack", fnName = "OnAnimEvent", time = 20f, parm = "OnPlayerAnimEvent:bot_hack_hit_window_open"},
		new AnimEventInfo{animName = "bot_hack", fnName = "OnAnimEvent", time = 60f, parm = "OnPlayerAnimEvent:bot_hack_hit_window_close"},
		new AnimEventInfo{animName = "bot_hack", fnName = "OnAnimEvent", time = 28f, parm = "OnPlayerAnimEvent:bot_hack_start"},
		
		new AnimEventInfo{animName = "bot_hack_fast", fnName = "OnAnimEvent", time = 34f, parm = "OnPlayerAnimEvent:bot_hack_hit"},
		new AnimEventInfo{animName = "bot_hack_fast", fnName = "OnAnimEvent", time = 20f, parm = "OnPlayerAnimEvent:bot_hack_hit_window_open"},
		new AnimEventInfo{animName = "bot_hack_fast", fnName = "OnAnimEvent", time = 60f, parm = "OnPlayerAnimEvent:bot_hack_hit_window_close"},

		new AnimEventInfo{animName ="bot_stab", fnName = "OnAnimEvent", time = 10f, parm = "OnPlayerAnimEvent:bot_hack_hit"},
		new AnimEventInfo{animName ="bot_stab", fnName = "OnAnimEvent", time = 5f, parm = "OnPlayerAnimEvent:bot_hack_hit_window_open"},
		new AnimEventInfo{animName ="bot_stab", fnName = "OnAnimEvent", time = 20f, parm = "OnPlayerAnimEvent:bot_hack_hit_window_close"},

		new AnimEventInfo{animName = "bot_uppercut", fnName = "OnAnimEvent", time = 10f, parm = "OnPlayerAnimEvent:bot_hack_hit"},
		new AnimEventInfo{animName = "bot_uppercut", fnName = "OnAnimEvent", time = 5f, parm = "OnPlayerAnimEvent:bot_hack_hit_window_open"},
		new AnimEventInfo{animName = "bot_uppercut", fnName = "OnAnimEvent", time = 20f, parm = "OnPlayerAnimEvent:bot_hack_hit_window_close"},
		new AnimEventInfo{animName = "bot_uppercut", fnName = "OnAnimEvent", time = 10f, parm = "OnPlayerAnimEvent:bot_fire_impulse"},

		new AnimEventInfo{animName = "bot_drop_object", fnName = "OnAnimEvent", time = 13f, parm = "OnPlayerAnimEvent:bot_drop_object"},
		
		new AnimEventInfo{animName = "bot_drowning", fnName = "OnAnimEvent", time = 20f, parm = "OnPlayerAnimEvent:bot_begin_sink"},
	};

	/// <summary>
	/// Makes sure the model's Animation has an AnimRebroadcast, then adds the table's events to the
	/// clips once. Clips missing from the model are skipped.
	/// </summary>
	private void InitAnimEvents()
	{
		Animation a = GetComponentInChildren<Animation>();
		
		if( a != null )
		{
			AnimRebroadcast ar = a.GetComponent<AnimRebroadcast>();
			if( ar == null )
			{
				a.gameObject.AddComponent<AnimRebroadcast>();
			}
		}
		
		if (AnimEventsInitialized == false && a != null)
		{
			foreach (AnimEventInfo ai in _animEvents)
			{
				AnimationState anim = a[ai.animName];
				if (anim != null)
				{
					AnimationEvent ev = new AnimationEvent();
					ev.functionName = ai.fnName;
					ev.time = ai.time;
					ev.stringParameter = ai.parm;
					anim.clip.AddEvent(ev);
				}
			}
			AnimEventsInitialized = true;
		}
	}

	/// <summary>
	/// Fills _animAudio once per load. An animation with no matching audio event is only logged and
	/// plays silently.
	/// </summary>
	private void BuildAnimAudio()
	{
		foreach (string animAudio in _audioAnims)
		{
			// this allows us to match partial audio event names 
			string audioAnim = animAudio;
			AudioEvent audioEvent = System.Array.Find<AudioEvent>(_animationAudioEvents, 
			                        (ae) => ae.name.ToLower().Contains(audioAnim));
			if (audioEvent != null)
			{
				_animAudio.Add(audioAnim, audioEvent);
			}
			else
			{
				EB.Debug.LogError("There is no audio event to match the audio anim " + audioAnim);
			}
		}
	}

	/// <summary>
	/// The parameter is split on '#'. The first part chooses the action, and "bot_audioevent" needs
	/// a second part naming the sound. "bot_drop_object" is where a placed weapon is actually
	/// fired, with power 1.
	/// </summary>
	private void OnPlayerAnimEvent(string stringParm)
	{
		string[] parms = stringParm.Split('#');
		switch (parms[0])
		{
		case "bot_hack_hit":
			float angleRadians = Mathf.Atan2(_move2._aimDir.y, _move2._aimDir.x);
			float aimAngle = angleRadians * Mathf.Rad2Deg;
            CurrentWeapon.OnHitEvent(weaponBone.transform, aimAngle);
			break;
		case "bot_hack_hit_window_open":
			CurrentWeapon.OnHitWindowOpen();
			break;
		case "bot_hack_hit_window_close":
			CurrentWeapon.OnHitWindowClose();
			break;
		case "bot_drop_object":
			_view.RPC("FireRPC", RPCMode.All, _currentWeaponIndex, weaponBone.transform.position, _move2._aimDir, 1f, WeaponLevel(CurrentWeapon.name));
			break;
		case "bot_audioevent":
			PlayAudioEvent(parms[1]);
			break;
		case "bot_hack_start":
			CurrentWeapon.OnStartSwing();
			break;
		case "bot_begin_sink":
			StartCoroutine( BotSink() );
			break;
		case "bot_fire_impulse":
			if( CurrentWeapon != null )
			{
				switch( CurrentWeapon._eType )
				{
				case Weapon.Type.kMelee:
					
					_body.LinearVelocity += Microsoft.Xna.Framework.FVector2.UnitY * CurrentWeapon._fireImpulse;
					
					break;
				case Weapon.Type.kProjectile:
					
					break;
				}
			}
			break;
		}
	}

	/// <summary>
	/// Lowers the body by 0.1 units every physics step while the player is dying, so the drowning
	/// character sinks until PostDie clears the flag.
	/// </summary>
	private IEnumerator BotSink()
	{
		Microsoft.Xna.Framework.FVector2 down = new Microsoft.Xna.Framework.FVector2( 0f, -0.1f );
		while( _dying )
		{
			_body.Position += down;
			yield return new WaitForFixedUpdate();
		}
	}

	/// <summary>
	/// Matches the end of the lowercased event names, so the name passed in must be lowercase to be
	/// found.
	/// </summary>
	private void PlayAudioEvent(string audioEvent)
	{
		AudioEvent audio = System.Array.Find<AudioEvent>(_animationAudioEvents,
			(ae) => ae.name.ToLower().EndsWith(audioEvent));
		if (audio != null)
		{
			_audioEmitter.Play(audio);
		}
	}

	public AudioEvent _eventLand;
	public AudioEvent _eventMove;
	public AudioEvent _eventMyTurn;
	public AudioEvent _eventCelebrate;

	public GameObject respawnFX;
	private GameObject respawnInstance;

	private AudioEmitter _audioEmitter;
	public AudioEvent[] _animationAudioEvents;

	private Animation _ourAnimationComponent;

	/// <summary>
	/// Health handles the instant death, scoring and statistics follow, and Die plays the full
	/// death animation.
	/// </summary>
	public void InstantDeath()
	{
		_health.OnInstantDeath(true);
		HandleDrowningOrInstaDeathScoring(true);
		Die( EB.Localizer.Format("ID_GAME_DEATH_DIED", PlayerName), true );
	}

	public void BeginDrown()
	{
		StartCoroutine( DoDrown() );
	}

	/// <summary>
	/// Disables the body, marks the player dying and forces the drowning animation. It scores the
	/// death at once, then after Player_DrownPeriod finishes with Die and no death animation.
	/// </summary>
	private IEnumerator DoDrown()
	{
		_body.Enabled = false;
		_dying = true;
		
		PlayAnim("bot_drowning", PlayMode.StopAll, true);
		
		_health.OnDrown();

		HandleDrowningOrInstaDeathScoring(false);

		yield return new WaitForSeconds(Tuning.Instance.Player_DrownPeriod);
		
		Die( EB.Localizer.Format("ID_GAME_DEATH_DIED", PlayerName), false );
	}
	
	/// <summary>
	/// Owner-only death scoring, clearing status effects, then kill or suicide statistics when the
	/// recorded attacker matches the player from LevelData. A carried key is destroyed only on the
	/// owner.
	/// </summary>
	private void HandleDrowningOrInstaDeathScoring(bool playDeathAnims)
	{
		if (_view.isMine)
		{
			Scoring.Instance.PlayerDied(PlayerId, _lastAttackerID);
		}
		
		_statusEffects.Clear();
		
		// Murder count PROOF!
		Player murderer = LevelData.Instance.GetPlayer();
		if (murderer)
		{
			if (murderer.PlayerId == _lastAttackerID)
			{
				if (PlayerId != murderer.PlayerId)
				{
					StatManager.Instance.IncrementStat(StatManager.Stat.Kills, 1.0f);
				}
				else
				{
					StatManager.Instance.IncrementStat(StatManager.Stat.Suicides, 1.0f);
				}
			}
			else if ((_lastAttackerID == uint.MaxValue) && (murderer.PlayerId == PlayerId))
			{
				StatManager.Instance.IncrementStat(StatManager.Stat.Suicides, 1.0f);
			}
		}

		
		if( _view.isMine && _hasKey )
		{
			_hasKey = false;
			CrateManager.Instance.KeyDestroyed();
		}
	}



	public bool IsAI
	{
		get; set;
	}

	/// <summary>
	/// Exact string match against the whitelist, using the name after any boss suffix was added.
	/// </summary>
	private bool IsCanPlayWhileAiming( string animName )
	{
		return System.Array.Exists( _canPlayWhileAimingAnims, (s) => s == animName );
	}

	private int ChangeWeaponTo
	{
		get; set;
	}

	private void PrintAI( string s )
	{
		if ( IsAI )
		{
			Debug.LogWarning(s);
		}
	}

	public void AttachToHead(Transform attachee, Vector3 localPos)
	{
		attachee.parent = _headBone.transform;
		attachee.transform.localPosition = localPos;
	}

	public bool IsDead()
	{
		return (HealthPercent <= 0);
	}

	/// <summary>
	/// AI players always take "Rocket". Human players take the first usable weapon in the inventory
	/// weapon list, skipping "Teleport Grenade" and the empty weapon, or fall back to "Empty".
	/// </summary>
	private int FindFallbackWeaponIndex()
	{
		if(IsAI)
        {
			EB.Debug.Log("AI using fallback weapon Rocket");
            return Arsenal.GetWeaponIndex("Rocket");
        }

		List<InventoryDB.MetaData> list = InventoryDB.GetCategoryList(InventoryItem.Category.Weapon);
		foreach (InventoryDB.MetaData item in list)
		{
			int index = Arsenal.GetWeaponIndex(item.name);
			if (CanUseWeapon(index) && !item.name.Equals("Teleport Grenade") && index != Arsenal.EmptyWeaponIndex)
			{
				EB.Debug.Log("using fallback weapon: " + index + "/" + Arsenal.WeaponAt(index).name);
				return index;
			}
		}
		EB.Debug.LogWarning("no suitable fallback weapon found, using Empty weapon!");
		return Arsenal.GetWeaponIndex("Empty");
	}

	public void OnGameHUDVisible(bool bVisible)
	{
		if (_healthBar != null)
		{
			_healthBar.OnGameHUDVisible(bVisible);
		}
	}

	public bool SelectingWeapon
	{
		get { return _selectingWeapon; }
		set { _selectingWeapon = value; }
	}

	bool UseBossAnims { get; set; }

	/// <summary>
	/// Timed effects on one player. Damage items hit at intervals through ApplyHit RPCs, and speed
	/// items add up to a slow that ModifySpeed uses.
	/// </summary>
	public class StatusEffects
	{
		private Player _player;
		private float _speedModifier = 1f;
		private List<Item> _activeItems = new List<Item>();

		public StatusEffects(Player p)
		{
			_player = p;
		}

		/// <summary>
		/// Removes every visual on all peers with buffered RPCs, then empties the list, which
		/// returns SpeedModifier to 1.
		/// </summary>
		public void Clear()
		{
			for (int i = 0; i < _activeItems.Count; i++)
			{
				_player._view.RPC("RemoveVisualEffectRPC", RPCMode.AllBuffered, new object[] { _activeItems[i]._eVisualType.ToString() });
			}
			_activeItems.Clear();
			CalculateSpeedModifier();
		}

		public void Add(Type eType, PlayerEffects.Type eVisualType, int amount, uint attackerID, int applicationInterval, float durationSecs)
		{
			_activeItems.Add(new Item(eType, eVisualType, amount, attackerID, applicationInterval, durationSecs));
			CalculateSpeedModifier();
		}

		/// <summary>
		/// Sums kSpeed amounts and caps them at 100. For example, two 30-point slows give 60, a
		/// SpeedModifier of 0.4. A total of 150 is capped to 100 and the player cannot move.
		/// </summary>
		private void CalculateSpeedModifier()
		{
			_speedModifier = 0f;
			_activeItems.ForEach((item) =>
			{
				if (item._eType == Type.kSpeed)
				{
					_speedModifier += item._amount;
				}
			});
			_speedModifier = Mathf.Min(_speedModifier, 100f);
		}

		public float SpeedModifier
		{
			get
			{
				return 1f - _speedModifier * 0.01f;
			}
		}

		/// <summary>
		/// Ticks each item's interval and lifetime. A damage item sends an ApplyHit of its amount
		/// each time its interval runs out. Expired items are removed, and i is stepped back so the
		/// next item is not skipped.
		/// </summary>
		public void ApplyIntervalStatusEffects(Player p)
		{
			for (int i = 0; i < _activeItems.Count; i++)
			{
				Item item = _activeItems[i];
				if (item._eType == Type.kDamage)
				{
					item._currentTime -= Time.smoothDeltaTime;
					if (item._currentTime < 0f)
					{
						Misc.HitInfo hit = new Misc.HitInfo();
						hit._dir = Microsoft.Xna.Framework.FVector2.Zero;
						hit._damage = item._amount;
						hit._mag = 0f;
						hit._pos = Microsoft.Xna.Framework.FVector2.Zero;
						hit._attackerID = item._attackerID;
						hit._points = 0;
						p.GetComponent<EB.Replication.View>().RPC("ApplyHit", RPCMode.AllBuffered, new object[] { hit });
						item._currentTime = item._applicationInterval;
					}
				}
				item._lifetime -= Time.smoothDeltaTime;
				if (item._lifetime < 0f)
				{
					_player._view.RPC("RemoveVisualEffectRPC", RPCMode.AllBuffered, new object[] { _activeItems[i]._eVisualType.ToString() });
					_activeItems.RemoveAt(i);
					i--;
					CalculateSpeedModifier();
				}
			}
		}

		public override string ToString()
		{
			System.Text.StringBuilder sb = new System.Text.StringBuilder();
			sb.AppendLine(string.Format("There are {0} active effects", _activeItems.Count));
			foreach (Item item in _activeItems)
			{
				sb.AppendLine(item._eType.ToString());
				sb.AppendLine(item._eVisualType.ToString());
				sb.AppendLine(item._eType.ToString());
				sb.AppendLine(item._amount.ToString());
				sb.AppendLine(item._lifetime.ToString());
			}
			return sb.ToString();
		}

		/// <summary>
		/// Reference type, so changes made through the local variable in ApplyIntervalStatusEffects
		/// change the stored item.
		/// </summary>
		[System.Serializable]
		public class Item
		{
			public Type _eType;
			public PlayerEffects.Type _eVisualType;
			public int _amount;
			[System.NonSerialized]
			public uint _attackerID;
			public int _applicationInterval;
			[System.NonSerialized]
			public float _currentTime;
			public float _lifetime;

			public Item(Type eType, PlayerEffects.Type eVisualType, int amount, uint attackerID, int applicationInterval, float lifetime)
			{
				_eType = eType;
				_eVisualType = eVisualType;
				_amount = amount;
				_attackerID = attackerID;
				_applicationInterval = applicationInterval;
				_currentTime = _applicationInterval;
				_lifetime = lifetime;
			}
		}

		public enum Type
		{
			kNone = 0,
			kDamage = 1,
			kSpeed = 2,
		}
	}

	/// <summary>
	/// A value type stored in an array. Changes stick only when made through _activeBoosts[index];
	/// copies from foreach or GetActiveBoost are detached.
	/// </summary>
	public struct ActiveBoost
	{
		private int Duration;
		private float remainingTime;
		public GameObject currentEffect;
		private State BoostState;

		public void Set(BoostItem boostItem)
		{
			Boost = boostItem;
			if (Boost != null)
			{
				BoostState = State.kActive;
				Duration = Boost._durationSecs;
				remainingTime = Duration;
			}
		}

		/// <summary>
		/// On expiry, an active boost moves to cooldown with its cooldown duration, and a cooling
		/// one becomes inactive and empty. Both steps notify the screen. It returns true when the
		/// state changed.
		/// </summary>
		public bool UpdateState()
		{
			bool changed = false;
			if (TimerExpired())
			{
				switch (BoostState)
				{
				case State.kActive:
					Cooldown();
					changed = true;
					break;
				case State.kCooldown:
					BoostState = State.kInactive;
					changed = true;
					Boost = null;
					ScreenManager.Instance.BroadcastMessage("UpdateBoosts");
					break;
				}
			}
			return changed;
		}

		public State GetState()
		{
			return BoostState;
		}

		/// <summary>
		/// For example, 3 seconds left of a 10-second phase gives 0.3. The result is clamped to
		/// 0–1, and an empty slot reports 0.
		/// </summary>
		public float RemainingDurationPercentage()
		{
			if (Valid)
			{
				float remaining = remainingTime;
				float percentage = remaining / Duration;
				percentage = Mathf.Clamp(percentage, 0f, 1f);
				return percentage;
			}
			return 0f;
		}

		public bool TimerExpired()
		{
			return remainingTime <= 0f;
		}

		/// <summary>
		/// Only an active boost can start cooling down. Calling it again leaves the state and timer
		/// unchanged.
		/// </summary>
		public void Cooldown()
		{
			if (BoostState == State.kActive)
			{
				BoostState = State.kCooldown;
				Duration = Boost._cooldownSecs;
				remainingTime = Duration;
				ScreenManager.Instance.BroadcastMessage("UpdateBoosts");
			}
		}

		public bool IsActive()
		{
			return Valid && BoostState == State.kActive;
		}

		public bool IsCooldown()
		{
			return Valid && BoostState == State.kCooldown;
		}

		public bool Valid
		{
			get
			{
				return Boost != null;
			}
		}

		public override string ToString()
		{
			if (Valid)
			{
				return string.Format("{0}, {1}: {2}", Boost.name, IsActive() ? "RemainingTime" : "CooldownTime", remainingTime.ToString());
			}
			return "invalid";
		}

		public BoostItem Boost
		{
			get;
			set;
		}

		/// <summary>
		/// Reads 0 for an empty slot, but always writes. Update decrements every slot through it.
		/// </summary>
		public float _remainingTime
		{
			get
			{
				if (Valid)
				{
					return remainingTime;
				}
				return 0f;
			}
			set
			{
				remainingTime = value;
			}
		}

		public enum State
		{
			kInactive = 0,
			kActive = 1,
			kCooldown = 2,
		}
	}

	/// <summary>
	/// Per-frame input from a human controller or AI. Move2 copies it into a Move.
	/// </summary>
	public struct PlayerInstructions
	{
		public bool faceRight;
		public bool faceLeft;
		public bool goLeft;
		public bool goRight;
		public bool jump;
		public bool drop;
		public bool fire;
		public bool airborne;
		public bool aiming;
		public Vector3 fireDir;
		public float fireMag;
		public Vector3 moveDir;

		public override string ToString()
		{
			return string.Format("faceRight {0}\nfaceLeft {1}\ngoLeft {2}\ngoRight {3}\njump {4}\nfire {5}\nairborne {6}\naiming {7}\nfireDir {8}\nfireMag {9}",
				faceRight, faceLeft, goLeft, goRight, jump, fire, airborne, aiming, fireDir, fireMag);
		}
	}

	/// <summary>
	/// Compact input state for replication. _down is kept locally but not serialized.
	/// </summary>
	public struct Move
	{
		public bool _left;
		public bool _right;
		public bool _up;
		public bool _down;
		public bool _fire;
		public bool _aiming;
		public Vector3 _aimDir;
		public float _power;

		/// <summary>
		/// The flags are written and read first, so both sides check _aiming and _fire on the same
		/// values. The aim is sent as an angle and rebuilt as a unit vector, so (0, 2) arrives as
		/// (0, 1).
		/// </summary>
		public void Serialize(EB.BitStream stream)
		{
			stream.Serialize(ref _left);
			stream.Serialize(ref _right);
			stream.Serialize(ref _up);
			stream.Serialize(ref _fire);
			stream.Serialize(ref _aiming);
			if (_aiming || _fire)
			{
				if (stream.isReading)
				{
					float angle = 0f;
					stream.SerializeFixed16(ref angle, 8);
					_aimDir = new Vector3(Mathf.Cos(angle), Mathf.Sin(angle), 0f);
				}
				else
				{
					float angle = Mathf.Atan2(_aimDir.y, _aimDir.x);
					stream.SerializeFixed16(ref angle, 8);
				}
				stream.SerializeFixed8(ref _power, 4);
			}
			Transmitted = true;
		}

		/// <summary>
		/// Fire is ORed and everything else is overwritten, so a fire pressed in any frame since
		/// the last send survives until the post-send Reset.
		/// </summary>
		public void Merge(Move other)
		{
			_left = other._left;
			_right = other._right;
			_up = other._up;
			_down = other._down;
			_fire |= other._fire;
			_aiming = other._aiming;
			_power = other._power;
			_aimDir = other._aimDir;
		}

		public bool Transmitted
		{
			get;
			set;
		}

		/// <summary>
		/// Evaluates as !((Moving == _fire) == _aiming). With nothing set this gives true; with
		/// only Moving set it gives false.
		/// </summary>
		public bool Idle
		{
			get
			{
				return !(Moving == _fire == _aiming);
			}
		}

		/// <summary>
		/// Counts horizontal input or jump. Drop alone does not count as moving.
		/// </summary>
		public bool Moving
		{
			get
			{
				return _left || _right || _up;
			}
		}

		/// <summary>
		/// Clears the flags sent over the network. _down, _aimDir and _power keep their values.
		/// </summary>
		public void Reset()
		{
			_left = _right = _up = _fire = _aiming = false;
		}
	}

	private delegate void IdleFunction();

	/// <summary>
	/// One cooldown record: how many seconds remain and which boost type they block.
	/// </summary>
	public struct InactiveBoost
	{
		public float cooldownTime;
		public BoostItem.Type boostType;
	}
}
