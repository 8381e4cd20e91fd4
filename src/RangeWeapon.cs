/*
 * Drives one physics projectile from launch to explosion and keeps it in step across the network.
 * CreateBody builds a Farseer body, which Launch or Release must have before they run. Launch
 * turns a power value into a velocity, and Release arms the fuse, the collision events and the
 * players' reaction registration. The collision handler, Update and Crawl decide whether the shot
 * detonates, sticks, attaches to a player or crawls along terrain. Detonate only raises _blast.
 * LateUpdate then sends the Blast RPC, applies concussion on the creating peer and destroys the
 * networked object.
 */
using UnityEngine;
using Microsoft.Xna.Framework;
using System.Collections.Generic;
using EB.Replication;
using EB;

public class RangeWeapon : MonoBehaviour {
	public const int _maxShots = 8;
	public const float _maxFiringArc = 90;
	/// <summary>
	/// Floor, in seconds, applied to a damage-type status effect's application interval before it
	/// is packed into a hit.
	/// </summary>
	private const int _cMinStatusEffectDamageInterval = 1;

	public float _blastRadius = 32.0f;		// pixels
	public float _mass = 1.0f;
	public bool _detonateOnContact = false;
	public float _detonateAfterInterval = 5.0f;		// seconds
	public float _detonateWithinRange = 10.0f;		// pixels
	public bool _detonateOnPlayerContact = true;
	public bool _stick = false;
	public bool _crawl = false;
	public float _crawlSpeed = 2.0f;
	public bool _alignToFlight = false;				// each frame true, re-aligns body to flight, false suppresses automatic alignment and allows owner to manage rotation
	public float _linearDamping = 0.0f;
	public float _postCollisionDampening = 0.0f;
	public float _concussionRadius = 64.0f;			// pixels
	public float _concussionImpulse = 50.0f;		// newton-seconds
	public float _concussionKnockUp = 30.0f;
	public float _concussionUpThreshold = 0.95f;
	public bool _concussionHorizontalOnly = true;
	public float _damageMax = 10.0f;
	public float _damageMin = 1.0f;
	public float _shotSpeedMin = 1.0f;				// newtons
	public float _shotSpeedMax = 50.0f;				// newtons
	public float _gravityScale = 1.0f;
	public float _restitution = 0.707f;
	public float _width = 1.0f;						// pixels
	public float _height = 1.0f;					// pixels
	public float _shakeMagnitude = 1.0f;
	public int _shakeCycles = 3;
	public float _reactionRadius = 64;				// pixels
	public float _reactionCheckStartTime = 0.5f;	// seconds

	public enum Prim {
		kEllipse,
		kRectangle,
	}

	private enum Stage {
		kAirborne,
		kLanded,
		kBlammo,
	}

	public Prim _ePrim;
	public float _firingArc;
	private float _crawlSense;
	public int _shotCount = 1;
	public float _shotInterval;
	public float _secondaryShotArc = 30.0f;
	public float _secondaryShotLaunchPower = 0.5f;
	public int _secondaryShotCount = 1;
	public bool _displayConcussionDebug = false;
	public AnimationCurve _powerCurve = AnimationCurve.Linear( 0.0f, 0.0f, 1.0f, 1.0f );

	public GameObject _explosionObject = null;
	public GameObject _contactObject = null;
	public GameObject _muzzleFlashObject = null;
	public Vector2 _muzzleFlashOffset = Vector2.zero;
	public GameObject _secondaryProjectile = null;
	public bool _secondaryShotUseDir = false;
	public bool _teleport = false;

	public float _activateOwnerCollisionAfterInterval = 0.5f;
	public float _postTriggerDetonationInterval = 0.0f;
	public float _activationDelay = 0.0f;
	public bool _stickToPlayer = false;
	public GameObject _residualObject = null;
	public Player.StatusEffects.Item _statusEffect;
	public float _damagePerInterval = 5.0f;
	public float _intervalDamageRadius = 40.0f;

	public bool _noOwnerDamage = false;
	private float _killFloor = -50.0f;
	private float _killCeiling = 200.0f;
	
	public int _pointsMin = 100;
	public int _pointsMax = 500;
	
	public AudioEvent _triggerAudio=null;
	public AudioEvent _impactAudio=null;

	private float _attachedScale = 70.0f;
	
	/// <summary>
	/// Inspector radii are in pixels and are scaled by 0.1 into physics units, so the default blast
	/// radius of 32 becomes 3.2.
	/// </summary>
	float BlastRadius { get { return _blastRadius * 0.1f; } }
	float ConcussionRadius { get { return _concussionRadius * 0.1f; } }
	float ReactionRadius { get { return _reactionRadius * 0.1f; } }

	/// <summary>
	/// Set by Detonate() and consumed once by the next LateUpdate, which performs the actual blast.
	/// </summary>
	private bool _blast;
	/// <summary>
	/// _triggered and _detonatingAt track a pending timed detonation, so a later trigger can only
	/// bring the explosion forward.
	/// </summary>
	private bool _triggered;
	private float _detonatingAt;
	private Stage _eStage;
	private FarseerPhysics.Dynamics.Body _body;
	/// <summary>
	/// Set once the projectile has detonated. It blocks further collision handling, repeat
	/// detonations and outgoing state writes.
	/// </summary>
	private bool _done;
	private Player _owner;
	private bool _partOfScene;
	private Vector3 _dirOnCollision;
	private ReplicationView _view; 
	private FVector2 _crawlDir;
	private FVector2 _crawlNormal;
	private FVector2 _contactPoint;
	/// <summary>
	/// Per-frame behaviour run by Update. It holds Crawl while a crawler is on a surface and is
	/// null otherwise.
	/// </summary>
	private Action _fnUpdate = null;
	/// <summary>
	/// Raised inside the physics collision callback; the freezing of the body it asks for happens
	/// in the next Update.
	/// </summary>
	private bool _contact;
	private FarseerPhysics.Collision.AABB _contactAABB;
	
	private bool _attached;
	private int _weaponHash=-1;
	private int _weaponLevel=-1;

    private GameObject _concreteContactObject = null;

	void Awake()
	{
		// Reuses an existing ReplicationView or adds one, then makes this component the object it
		// serializes.
		_view = GetComponent<ReplicationView>();
		if (_view == null) {
			_view = gameObject.AddComponent<ReplicationView>();
		}
		
		_view.stateSynchronization = NetworkStateSynchronization.ReliableDeltaCompressed;
		_view.observed = this;
		_view.migrationSynchronization = NetworkMigrationSynchronization.InstantiationOnly;
		
		WeaponMonitor.Instance.Add( this );
		
		// must register all instantiated objects
		if (_contactObject != null) {
			Manager.RegisterPrefab(_contactObject);
		}
	}

	void Start()
	{
		// Only objects flagged by OnLevelWasLoaded build their body here; spawned shots need an
		// explicit CreateBody call before Launch or Release.
		if (_partOfScene) {
			CreateBody();
		}
	}
	
	// this ties the hash of a weapon to the projectiles it might throw
	public void SetInventoryHash(int hash)
	{
		_weaponHash = hash;
	}
	
	public void SetWeaponLevel(int level)
	{
		_weaponLevel = level;
	}

	public void CreateBody()
	{
		bool bTeleportAndInsideTerrain = false;
		// Teleport away 
		if (_teleport){
			// A teleport shot whose spawn point already lies inside terrain drops its teleport and
			// detonates as soon as setup finishes, so the owner is not moved.
			FarseerPhysics.Dynamics.Fixture fixture = FSWorldComponent.PhysicsWorld.TestPoint(FSHelper.Vector3ToFVector2(transform.position));
			if (fixture != null && (((int)fixture.CollisionCategories & (int)FarseerPhysics.Dynamics.Category.Terrain) != 0))
			{
				_teleport = false;
                bTeleportAndInsideTerrain = true;		
			}
		}

		// Any Prim value other than the two handled here leaves _body unassigned.
		switch ( _ePrim ) {
		case Prim.kRectangle:
			_body = FarseerPhysics.Factories.BodyFactory.CreateRectangle( FSWorldComponent.PhysicsWorld, _width, _height, 1.0f );
			break;
		case Prim.kEllipse:
			_body = FarseerPhysics.Factories.BodyFactory.CreateEllipse( FSWorldComponent.PhysicsWorld, _width, _height, 8, 1.0f );
			break;
		}
		_body.BodyType = FarseerPhysics.Dynamics.BodyType.Dynamic;
		_body.Position = FSHelper.Vector3ToFVector2( transform.position );
		_body.Rotation = transform.eulerAngles.z * Misc._fDEG_TO_RAD;
		_body.CollisionGroup = 0;
		_body.Restitution = _restitution;
		_body.Friction = 1.0f;
		// Sticky and crawling shots collide only with Terrain and Cat1. Other shots also hit Cat7.
		// Bullet mode turns on continuous collision only for shots that react to contact.
		if ( _stick || _crawl ) {
			_body.CollidesWith = FarseerPhysics.Dynamics.Category.Terrain | FarseerPhysics.Dynamics.Category.Cat1;
			if ( !!_contactObject ) {
				_body.IsBullet = true;
			}
		}
		else {
			_body.CollidesWith = FarseerPhysics.Dynamics.Category.Terrain | FarseerPhysics.Dynamics.Category.Cat7 | FarseerPhysics.Dynamics.Category.Cat1;
			if ( _detonateOnContact || _detonateOnPlayerContact ) {
				_body.IsBullet = true;
			}
		}
		_body.UserTag = gameObject.name;
		// With _alignToFlight, physics rotation is frozen and LateUpdate sets the angle from the
		// velocity instead.
		_body.FixedRotation = _alignToFlight;
		_body.Mass = _mass;
		_body.GravityScale = _gravityScale;
		_body.LinearDamping = _linearDamping;
		_body.UserData = gameObject;

        ProjectileIndicatorManager.Instance.RegisterProjectile(this);

		Enable( true );
		
		// Notifies sibling components that the body now exists; nothing fails if no component
		// handles the message.
		SendMessage( "OnBodyReady", SendMessageOptions.DontRequireReceiver );

        if (bTeleportAndInsideTerrain)
        {
            Detonate();
        }
	}
	
	public FarseerPhysics.Dynamics.Body MyBody{ get { return _body; } }

	void Enable( bool enable )
	{
		_body.Enabled = enable;
	}
	
	public void CreateMuzzleFlash( Transform trans )
	{
		if ( !!_muzzleFlashObject && DebugSettings.MuzzleFlashOn ) {
			GameObject go 						= Instantiate( _muzzleFlashObject, trans.position, trans.rotation ) as GameObject;
			// The prefab's scale is captured before parenting and then restored, so the flash
			// keeps its own size under the muzzle transform.
			Vector3 prefabScale					= go.transform.localScale;
			go.transform.parent 				= trans;
			go.transform.localScale 			= prefabScale;
			Vector3 pos 						= go.transform.localPosition;
			pos.x 								+= _muzzleFlashOffset.x;
			pos.y 								+= _muzzleFlashOffset.y;
			go.transform.localPosition 			= pos;
			if (!!go.GetComponent<ParticleSystem>()) {
				go.AddComponent<RotateByScale>();
			}
		}	
	}

	/// <summary>
	/// Maps power through the curve, then lerps between the minimum and maximum speed. With the
	/// default linear curve, power 0.5 gives 1 + 0.5 × 49 = 25.5.
	/// </summary>
	public float PowerToSpeed(float power)
	{
		return Mathf.Lerp( _shotSpeedMin, _shotSpeedMax, _powerCurve.Evaluate( power ) );
	}

	public void Launch( float power, Player playerOwner )
	{
		float speed = PowerToSpeed(power);
		// Only the XY part of transform.forward survives the conversion into the 2D velocity.
		FVector2 v = FSHelper.Vector3ToFVector2(transform.forward * speed);

		_body.LinearVelocity = v;
		// A left-facing owner mirrors the sprite by negating the Y scale; the launch angle itself
		// still comes from the velocity.
		if ( !!playerOwner && !playerOwner.RightFacing ) {
			Vector3 scale = transform.localScale;
			scale.y *= -1.0f;
			transform.localScale = scale;
		}
		Release( playerOwner, Mathf.Atan2( v.Y, v.X ) );
	}
	
	public void Release( Player playerOwner, float angle )
	{
		_body.Rotation = angle;
		Enable( true );

		_owner = playerOwner;
		if ( _owner != null ) {
			// The owner is ignored at first so the shot does not hit its shooter at the muzzle.
			// ActivateOwnerCollision restores that collision after at least 0.5 seconds.
			_body.IgnoreCollisionWith( _owner.MyBody );
		}

		_body.AngularVelocity = 0.0f;
		_eStage = Stage.kAirborne;
		
		if ( _detonateAfterInterval > 0.0f ) {
			Detonate( _detonateAfterInterval );
		}

		// CallAfter with a zero period runs its action at once, inside StartCoroutine, so a zero
		// activation delay subscribes to collisions immediately.
		StartCoroutine( CallAfter( _activationDelay, ActivateCollisionEvents ) );
		StartCoroutine( CallAfter( Mathf.Max( 0.5f, _activateOwnerCollisionAfterInterval ), ActivateOwnerCollision ) );
		// Non-owners can react straight away; the owner is registered only after
		// _reactionCheckStartTime.
		RegisterWithNonOwners();
		StartCoroutine( CallAfter( _reactionCheckStartTime, RegisterWithOwner ) );
	}
	
	void OnLevelWasLoaded()
	{
		_partOfScene = true;
	}
	
	void ActivateOwnerCollision()
	{
		if ( _owner != null ) {
			_body.RestoreCollisionWith( _owner.MyBody );
		}
	}
	void ActivateCollisionEvents()
	{
		_body.OnCollision += OnCollisionEvent;
	}

	private FVector2 _collisionContact;
	
	void RegisterWithOwner()
	{
		EB.Sparx.Game game = EB.Sparx.Hub.Instance.GameManager.Game;
		if (game != null) {
			List<EB.Sparx.Player> players = game.Players;
			foreach (EB.Sparx.Player player in players) {
				uint playerID = player.PlayerId;
				// The owner is the game player whose id equals the view's instantiator id.
				// Registration stops at the first match.
				if (playerID == _view.instantiatorId) {
					Player myPlayer = LevelData.Instance.GetPlayer(playerID);
					if (myPlayer != null) {
						myPlayer.RegisterProjectile(transform, ReactionRadius);
					}
					break;
				}
			}
		}
	}
	
	void RegisterWithNonOwners()
	{
		EB.Sparx.Game game = EB.Sparx.Hub.Instance.GameManager.Game;
		if (game != null) {
			List<EB.Sparx.Player> players = game.Players;
			foreach (EB.Sparx.Player player in players) {
				uint playerID = player.PlayerId;
				if (playerID != _view.instantiatorId) {
					Player myPlayer = LevelData.Instance.GetPlayer(playerID);
					if (myPlayer != null) {
						myPlayer.RegisterProjectile(transform, ReactionRadius);
					}
				}
			}
		}
	}
	
	void UnregisterWithPlayers()
	{
		EB.Sparx.Game game = EB.Sparx.Hub.Instance.GameManager.Game;
		if (game != null) {
			List<EB.Sparx.Player> players = game.Players;
			foreach (EB.Sparx.Player player in players) {
				uint playerID = player.PlayerId;
				Player myPlayer = LevelData.Instance.GetPlayer(playerID);
				if (myPlayer != null) {
					myPlayer.UnregisterProjectile(transform);
				}
			}
		}
	}
	
	/// <summary>
	/// A timed fuse has no contact point, so the body's position at expiry becomes the blast point.
	/// </summary>
	System.Collections.IEnumerator DetonateAfter( float seconds )
	{
		if ( seconds > 0.0f ) {
			yield return new WaitForSeconds( seconds );
		}
		_collisionContact = _body.Position;
		Detonate();
		yield break;
	}
	System.Collections.IEnumerator CallAfter( float period, Action fn )
	{
		if ( period > 0.0f ) {
			yield return new WaitForSeconds( period );
		}
		fn();
		yield break;
	}

	void LateUpdate()
	{
		if ( _blast ) {
			_blast = false;

			// Only the instance owned by the creating peer runs the RPC, the concussion and the
			// network destroy. Every peer still unregisters and hides its renderers below.
			if ( _view.isMine && ( _owner == null || _owner.PlayerId == _view.instantiatorId ) ) { // make certain the missile is only triggering effects from its creator's POV
				FVector2 blastPt = _collisionContact;
				// Shots that stay on a surface, crawl along one or ride a player explode where the
				// body is now rather than at the last collision point.
				if ( !!_stick || !!_crawl || _stickToPlayer ) {
                    blastPt = _body.Position;
				}

				_view.RPC( "Blast", RPCMode.AllBuffered, blastPt, _concussionImpulse, ConcussionRadius );
				// Concussion is applied only here, on the owning peer; the buffered Blast RPC
				// handles the visual and terrain effects on every peer.
				ApplyConcussion( blastPt, _concussionImpulse, ConcussionRadius );
				WeaponMonitor.Instance.Blast( FSHelper.FVector2ToVector3( blastPt ), ConcussionRadius, BlastRadius );
		
				// Instructs the network to Destroy the gameobject on the remote peers as well as locally
				Manager.Destroy( gameObject ); 
			}

			UnregisterWithPlayers();
		
			// Preemptively disable our rendering so we look cleared until the remove update sends destroy command
			Renderer[] rens = GetComponentsInChildren<Renderer>( );
			foreach ( Renderer ren in rens ) {
				ren.enabled = false;
			}
		}
		
		if ( _body == null ) {
			return;
		}
		
		// An enabled body drives the transform, with z pinned at -10. A disabled body, for example
		// one attached to a player's head, is dragged along with the transform instead.
		if ( _body.Enabled ) {
			FVector2 v = _body.LinearVelocity;
			if ( _alignToFlight ) {
				_body.Rotation = Mathf.Atan2( v.Y, v.X );
			}
	
			Vector3 pos = transform.position;
			pos.x = _body.Position.X;
			pos.y = _body.Position.Y;
			Vector3 euler = Vector3.zero;
			euler.z = _body.Rotation * Misc._fRAD_TO_DEG;
			pos.z = -10.0f;
			transform.position = pos;
			transform.rotation = Quaternion.Euler( euler );		
		}
		else {
			_body.Position = FSHelper.Vector3ToFVector2( transform.position );
		}
		
		// Outside the vertical band from -50 to 200, the owning peer destroys the object without a
		// blast.
		if ( transform.position.y < _killFloor || transform.position.y > _killCeiling ) {
			if ( _view.isMine ) {
				Manager.Destroy( gameObject );
			}
		}
	}

	void OnDestroy()
	{
		if (_body != null && FSWorldComponent.IsValid){
			_body.Dispose();
		}
		
		ProjectileIndicatorManager.Instance.UnregisterProjectile(this);
		
		// Each destroyed projectile lets its owner spawn a replacement, whether it exploded or
		// fell out of bounds.
		if (_owner) {
			_owner.SpawnProjectile();
		}
		
		StopAllCoroutines();	
	}
	
	void OnSerializeView( EB.BitStream stream )
	{
		if ( _body == null ) {
			return;
		}
		// Once the shot has detonated, writes stop so remote copies keep their last replicated
		// state.
		if ( stream.isWriting && _done ) {
			return;
		}

		FVector2 p = _body.Position;
		FVector2 v = _body.LinearVelocity;
        // The same calls run on write and read, so the four fields stay in the same order on both
        // sides.
        stream.SerializeFixed16(ref p.X, 8);
        stream.SerializeFixed16(ref p.Y, 8);
        stream.SerializeFixed16(ref v.X, 8);
        stream.SerializeFixed16(ref v.Y, 8);
        
        if (stream.isReading)
        {
            _body.Position = p;
            _body.LinearVelocity = v;
        }
	}

	void PlaySound(AudioEvent audioEvent)
	{
		if(audioEvent != null)
		{
			AudioEmitter audioEmitter = this.GetComponent<AudioEmitter>();
			if(audioEmitter != null)
			{
				audioEmitter.Play(audioEvent);
			}
		}
	}

	bool OnCollisionEvent( FarseerPhysics.Dynamics.Fixture fixtureA, FarseerPhysics.Dynamics.Fixture fixtureB, FarseerPhysics.Dynamics.Contacts.Contact contact )
	{
		PlaySound(_impactAudio);

		// Get the contact point and normal
		FVector2 normal;
		FarseerPhysics.Common.FixedArray2<FVector2> points;
		contact.GetWorldManifold( out normal, out points );
        // The normal is flipped when needed so it points against the incoming velocity, away from
        // the surface that was hit.
        if (FVector2.Dot(_body.LinearVelocity, normal) > 0.0f)
        {
            normal = -normal;
        }
		_collisionContact = points[0];	
		_dirOnCollision = transform.right;

		if ( !_done ) {
			// A body tagged Player is handled here. If the shot does not detonate on players, it
			// may attach to the player's head and then stops listening for collisions.
			if ( fixtureB.Body.UserTag == "Player" ) {
				if ( !_detonateOnPlayerContact ) {
					if ( !!_stickToPlayer ) {
						GameObject go = fixtureB.Body.UserData as GameObject;
						if ( go != null ) {
							Player player = go.GetComponent<Player>();
							player.AttachToHead( transform, Vector3.forward * -10 );

	                        // The scale is normalized and multiplied by 70. A unit scale (1,1,1)
	                        // becomes about (40.4, 40.4, 40.4), and the signs of mirrored axes are
	                        // kept.
	                        Vector3 scale = transform.localScale.normalized;
	                        scale *= _attachedScale;
	                        transform.localScale = scale;
	
							_attached = true;
							
							SmoothMoves.BoneAnimation anim = GetComponentInChildren<SmoothMoves.BoneAnimation>();
							if(anim != null && anim.animation["trigger_anim"] != null)
							{
								anim.Play( "trigger_anim" );
								PlaySound(_triggerAudio);
							}
							
							if ( _postTriggerDetonationInterval > 0.0f ) {
								StartDetonation( _postTriggerDetonationInterval );
							}
						}
						else {
							string debugMsg = string.Format( "Body identifying itself as a \"Player\" does not have a GameObject as UserData {0}!", fixtureB.Body.UserData );
							EB.Debug.LogError( debugMsg );
						}
						_body.OnCollision -= OnCollisionEvent;
					}
					return true;
				}
				StartDetonation(0.0f);
			}
			else if ( _detonateOnContact ) {
				StartDetonation(0.0f);
			}
			else {
				// A shot that neither explodes nor attaches slows down with the post-collision
				// damping from now on.
				_body.LinearDamping = _postCollisionDampening;
				if ( _crawl && _eStage == Stage.kAirborne ) {
					// The first terrain hit while airborne lands a crawler. A ray cast along one
					// step of the current velocity, ending at the body, finds the exact surface
					// normal and contact point.
					if ( fixtureB.Body.UserTag == "Terrain" || fixtureB.Body.UserTag == "FSStatic" ) {
						_eStage = Stage.kLanded;
						FarseerPhysics.Dynamics.Fixture contactFxt = fixtureB;
						FarseerPhysics.Collision.RayCastInput input = new FarseerPhysics.Collision.RayCastInput();
						input.Point1 = FSHelper.Vector3ToFVector2(transform.position) - _body.LinearVelocity;
						input.Point2 = input.Point1 + _body.LinearVelocity;
						input.MaxFraction = 10.0f;
						FarseerPhysics.Collision.RayCastOutput output = new FarseerPhysics.Collision.RayCastOutput();
						if ( contactFxt.RayCast( out output, ref input, 0 ) ) {
							FVector2 hitDir = _body.LinearVelocity;
							hitDir.Normalize();
							_crawlSense = CrawlSenseFromImpactDirection( hitDir, output.Normal );
							_crawlDir = RightDirFromNormal( output.Normal ) * _crawlSense;
							_crawlNormal = output.Normal;
							_contactPoint = input.Point1 + output.Fraction * (input.Point2 - input.Point1);
						}
						// The contact fixture's AABB is kept so that Crawl can follow the edges of
						// the segment.
						contactFxt.GetAABB( out _contactAABB, 0 );
						_contact = true;
					}
				}
				else if ( _stick ) {
					// A sticky shot is frozen in the next Update, may spawn its contact object,
					// and deals periodic damage if _shotInterval is positive.
					_contact = true;
					if ( _contactObject != null ) {
						CreateContactObject( normal );
					}

					if ( _shotInterval > 0 ) {
						StartCoroutine( ApplyDamage() );
					}	
				}
			}
		}

		// Returning true keeps the contact, so the physics response still happens this step.
		return true;
	}

	void CreateHole( FVector2 pos )
	{
		// Blast radii of 0.1 units or less, 1 pixel before scaling, leave the terrain untouched.
		if ( BlastRadius > 0.1f ) {
			LevelData.Instance.BlastHole( pos, BlastRadius );
		}
	}

	public bool WillDelayEndOfGame()
	{
		// A crawler with a fuse always delays the end of the game, and a sticky shot that has
		// landed never does. Any other shot delays it.
		if ( _crawl && _detonateAfterInterval > 0.0f ) {
			return true;
		}
		else if ( _stick && _eStage == Stage.kLanded ) {
			return false;
		}
		return true;
	}
    
    [RPC]
    private void Blast(FVector2 pos, float power, float range)
    {
        EB.Debug.LogWarning(string.Format("BLAST! p {0} + r {1}", pos, range));
		
		// This runs on every peer through the buffered RPC, so holes, explosion effects, secondary
		// shots, residual volumes and camera shake happen everywhere.
		CreateHole( pos );

		if ( !!_explosionObject && DebugSettings.ExplosionsOn ) {
			Instantianator.Instance.Enqueue( _explosionObject, transform.position + Vector3.back * 10.0f, Quaternion.identity );
		}
		
		if ( _secondaryProjectile != null ) {
			FireSecondary( pos );
		}
		
		if ( _residualObject != null ) {
            // The residual effect volume inherits the impact direction, the owner and the weapon
            // hash and level, so hits made later by the volume are attributed correctly.
            GameObject go = Instantiate( _residualObject, pos.ToVector3() + Vector3.back * 10, Quaternion.identity ) as GameObject;
			EffectVolume volume = go.GetComponent<EffectVolume>();
			if ( volume != null ) {
				volume.Parent = this;
				volume.ImpactDir = _dirOnCollision;
				volume.Owner = _owner;
				volume.SetOriginatingWeaponInfo( _weaponHash, _weaponLevel );
			}
         }
		
		Camera.mainCamera.SendMessage( "Shake", new CameraShake.ShakeInfo( _shakeMagnitude, _shakeCycles ) );
	}

	void FireSecondary( FVector2 pos )
	{
		int shotCnt = _secondaryShotCount;
		float firingArc = _secondaryShotArc;
		
		Vector3 vel = _body.LinearVelocity.ToVector3();
		vel.Normalize();
		
		// The fan of shots centres on the flight direction or on straight up. v1 and v2 are its
		// two edges at plus and minus half the arc.
		Vector3 v0 = ( _secondaryShotUseDir ? vel : Vector3.up ) ;
		Vector3 v1 = Quaternion.AngleAxis( firingArc * 0.5f, Vector3.forward ) * v0;	// to creaate upper end of fan/arc
		Vector3 v2 = Quaternion.AngleAxis( -firingArc * 0.5f, Vector3.forward ) * v0; // to creaate lower end of fan/arc
		float incr = 0;
		// Shots are spread evenly from v1 to v2. With 3 shots over a 30° arc the step is 0.5,
		// giving +15°, 0° and -15°. A single shot keeps a step of 0 and goes along v1.
		if ( shotCnt > 1 ) {
			incr = 1.0f / (float)(shotCnt - 1);
		}
		float interp = 0.0f;
		for ( int k=0;k<shotCnt;++k ) {
			GameObject go = GameObject.Instantiate( _secondaryProjectile, pos.ToVector3(), Quaternion.identity ) as GameObject;
			RangeWeapon weapon = go.GetComponent<RangeWeapon>();
			weapon.SetInventoryHash(_weaponHash);
			weapon.SetWeaponLevel(_weaponLevel);
			// Secondary shots inherit the weapon hash and level. Firing them in Cat6 keeps them
			// out of this weapon's concussion, which skips Cat6 fixtures.
			Firing.Instance.FireSingle( go.GetComponent<RangeWeapon>(), Vector3.Slerp( v1, v2, interp ), _owner, _secondaryShotLaunchPower, transform, FarseerPhysics.Dynamics.Category.Cat6, false, "bot_shoot" );
			interp += incr;
		}
	}

	private void ApplyConcussion( FVector2 pos, float power, float range )
	{
		var myFixture = _body.FixtureList[ 0 ];
		// rangeSqr is taken before range is clamped to at least 4, so the queries use the clamped
		// range while the distance test uses the original one.
		var rangeSqr = range * range;

		FVector2 vel = _body.LinearVelocity;
		// Velocity is normalized only when its length is non-zero; it serves as the push direction
		// when a target sits exactly at the blast point.
		if ( vel.LengthSquared() > 1.1920929e-07f ) {
			vel.Normalize();
		}

		List<Misc.DeferredHit> impulses = new List<Misc.DeferredHit>();
		var	withinRangeDamageables	= new List<FarseerPhysics.Dynamics.Fixture>();
		range = Mathf.Max( 4.0f, range );

		LevelData.Instance.PlayerRangeQuery( delegate( FarseerPhysics.Dynamics.Fixture f ) {
			withinRangeDamageables.Add( f );
		}, pos, range );

		LevelData.Instance.DestructibleRangeQuery( delegate( FarseerPhysics.Dynamics.Fixture f ) {
			withinRangeDamageables.Add( f );
		}, pos, range );

		WeaponMonitor.Instance.WeaponRangeQuery( delegate( FarseerPhysics.Dynamics.Fixture f ) {
			withinRangeDamageables.Add( f );
		}, pos, range );

		foreach ( var fxt in withinRangeDamageables ) {
			// A fixture is skipped if Misc.CanDamage rejects it against this body or if it is in
			// Cat6. With _noOwnerDamage, the owner's player fixture is skipped as well.
			if ( Misc.CanDamage( fxt, myFixture ) && (((int)fxt.CollisionCategories & (int)FarseerPhysics.Dynamics.Category.Cat6)==0)) {
				var body = fxt.Body;
				if ( fxt.UserTag == "Player" && _noOwnerDamage ) {
					GameObject inLevelGO = body.UserData as GameObject;
					if ( inLevelGO != null && inLevelGO.GetComponent<Player>() == _owner ) {
						continue;
					}
				}

				var aabb = Misc.GetFatAABB( fxt );
				FarseerPhysics.Common.Transform xfm;
                body.GetTransform(out xfm);
				// Distance is measured to the nearest point of the target's fat AABB, so large
				// bodies are reached by their edge and not by their centre.
				var closestPt = Misc.ClosestPointOnAABB( pos, aabb );
				var fromBlast = closestPt - pos;
				var distanceSqr = fromBlast.LengthSquared();
				if ( distanceSqr < rangeSqr ) {
					// inside range of weapon
					float linearScalar = 1.0f - Mathf.Min( new float[] {Mathf.Sqrt( distanceSqr ) / Mathf.Sqrt( rangeSqr )} );
					FVector2 impulseDir = fromBlast;
					if ( fromBlast.LengthSquared() > 1.1920929e-07f ) {
						impulseDir.Normalize();
					}
					else {
						impulseDir = vel;
					}
					// Within the innermost 5 percent, at the default threshold of 0.95, the push
					// always points upward. Horizontal-only mode then clears the vertical part
					// again.
					if ( linearScalar > _concussionUpThreshold ) {
						impulseDir.Y = Mathf.Abs( impulseDir.Y );
					}
					if ( _concussionHorizontalOnly ) {
						impulseDir.Y = 0.0f;
					}
					// Knock-up is added before the falloff. Power 50, a direction of (1,0),
					// knock-up 30 and a falloff of 0.75 give (37.5, 22.5).
					FVector2 appliedForce = ( ( impulseDir * power ) + new FVector2( 0.0f, _concussionKnockUp ) ) * linearScalar;
					Misc.DeferredHit deferral = new Misc.DeferredHit();
					deferral._linearImpulse = appliedForce;
					deferral._fixture = fxt;
					impulses.Add( deferral );
					GameObject go = fxt.Body.UserData as GameObject;
					if ( go != null ) {
						ReplicationView view = go.GetComponent<ReplicationView>();
						if ( view != null ) {
							// Replicated targets receive an ApplyHit RPC instead of a direct
							// impulse. Bodies without a view just get the impulse applied locally.
							deferral._receiver = view;	// remote receieves via RPC
							// Damage and points follow the same falloff. At 0.75, damage is 0.75 ×
							// 9 + 1 = 7.75 and points are lerp(100, 500, 0.75) = 400.
							float damage = ( linearScalar * ( _damageMax - _damageMin ) ) + _damageMin;
							deferral._hitInfo._dir = fromBlast;
							deferral._hitInfo._damage = damage;
							deferral._hitInfo._mag = power * linearScalar;
							deferral._hitInfo._pos = fxt.Body.Position;
							deferral._hitInfo._attackerID = _view.instantiatorId;	// assume local player
							deferral._hitInfo._points = (short)Mathf.RoundToInt( Mathf.Lerp( (float)_pointsMin, (float)_pointsMax, linearScalar ) );
							deferral._hitInfo._weaponHash = _weaponHash;
							deferral._hitInfo._weaponLevel = _weaponLevel;
							if (deferral._hitInfo._points > 0) {
								float mult = ItemLevelManager.Instance.GetPointsMultiplier(_weaponHash, _weaponLevel);
								deferral._hitInfo._bonusPoints = (short)(Mathf.RoundToInt(((float)deferral._hitInfo._points) * mult));
							}
							if ( _statusEffect._eType != Player.StatusEffects.Type.kNone && _statusEffect._lifetime > 0.0f ) {
								if ( _statusEffect._eType == Player.StatusEffects.Type.kDamage ) {
									// This raises the stored interval on the component itself, so
									// the floor also holds for every later hit.
									_statusEffect._applicationInterval = Mathf.Max( _cMinStatusEffectDamageInterval, _statusEffect._applicationInterval );
								}
								deferral._hitInfo._effectType = (ushort)_statusEffect._eType;
								deferral._hitInfo._effectAmount = (ushort)_statusEffect._amount;
								deferral._hitInfo._effectVisualType = (ushort)_statusEffect._eVisualType;
								deferral._hitInfo._effectApplicationInterval = (ushort)_statusEffect._applicationInterval;
								deferral._hitInfo._effectDurationSecs = (ushort)_statusEffect._lifetime;
							}
							if ( !!_owner ) {
								_owner.ProcessOutgoingHit( ref deferral._hitInfo );
							}
						}
					}
				}
			}
		}
		// All hits are gathered first and applied afterwards, so the list of targets is complete
		// before any of them is changed.
		foreach ( Misc.DeferredHit d in impulses ) {
			if ( d._receiver != null ) {
				d._receiver.RPC( "ApplyHit", RPCMode.AllBuffered, d._hitInfo );
			}
			else {
				d._fixture.Body.ApplyLinearImpulse( d._linearImpulse );
			}
		}
	}
	
	void Update()
	{
		// The freeze asked for by the collision handler happens here. The body turns kinematic,
		// loses gravity and velocity, snaps to the contact point and stops listening for
		// collisions.
		if ( _contact ) {
            _body.BodyType = FarseerPhysics.Dynamics.BodyType.Kinematic;
			_body.IgnoreGravity = true;
			_body.LinearVelocity = FVector2.Zero;
			_body.Position = _collisionContact;

			if ( _stick ) {
				_body.AngularVelocity = 0.0f;
			}
			_eStage = Stage.kLanded;
			_contact = false;
			_body.OnCollision -= OnCollisionEvent;
			if ( _crawl ) {
				_fnUpdate = Crawl;
			}
		}

		if ( _fnUpdate != null ) {
			_fnUpdate();
		}
		
		if ( _attached ) {
			_body.Enabled = false;	// NOTE: currently the flying update does not disable body on contact, so we do so on primed, attached range weapons
		}

		// A landed, untriggered shot arms itself when any player enters the square of side 2 ×
		// _detonateWithinRange around it. This range is used unscaled, unlike the pixel radii.
		if ( !_triggered && (_detonateWithinRange > 0.0f ) && (_eStage == Stage.kLanded) ) {
			var aabb = new FarseerPhysics.Collision.AABB( _body.Position, _detonateWithinRange * 2.0f, _detonateWithinRange * 2.0f);
			LevelData.Instance.AABBPlayerQuery( delegate( Player player ) {
				// trigger the projectile
				StartDetonation(_postTriggerDetonationInterval);				
			}, aabb );
		}
	}

	void StartDetonation( float delay )
	{
		Detonate( delay );
	}
	
	void Detonate( float seconds )
	{
		// A delay of zero or less cancels every coroutine, including periodic damage and pending
		// fuses, and detonates now.
		if ( seconds <= 0.0f ) {
			StopAllCoroutines();
			Detonate();
		}
		else if ( !_triggered || seconds < _detonatingAt - UnityEngine.Time.realtimeSinceStartup ) {
			StopAllCoroutines();
			_triggered = true;
			_detonatingAt = UnityEngine.Time.realtimeSinceStartup + seconds;
			StartCoroutine( DetonateAfter( seconds ) );
		}
	}

	void Detonate()
	{
		_body.OnCollision -= OnCollisionEvent;
		// Repeat calls are ignored, so the blast runs once however many triggers fire.
		if ( _done ) {
			return;
		}
		_blast = true;
		_done = true;

		// Teleport shots move the owner's body to the blast point.
		if ( _teleport ) {
			FarseerPhysics.Dynamics.Body myBody = _owner.MyBody;
			myBody.SetTransform( _body.Position, 0.0f );
		}

        if (_concreteContactObject != null)
        {
            UnityEngine.Debug.Log("Destroying the contact object! " + _concreteContactObject);
            Manager.Destroy(_concreteContactObject);
        }
	}

	FVector2 RightDirFromNormal( FVector2 n )
	{
		// Rotates the normal by -90°, so a floor normal of (0,1) gives a crawl direction of (1,0).
		return new FVector2( n.Y, -n.X );
	}
	
	float CrawlSenseFromImpactDirection( FVector2 hitDir, FVector2 n )
	{
		// Picks the crawl direction that continues the impact's motion along the surface. Hitting
		// the floor (0,1) while moving along (0.7,-0.7) gives a dot of 0.7 with (1,0), so the shot
		// crawls right.
		if ( FVector2.Dot( hitDir, RightDirFromNormal( n ) ) > 0.0f ) {
			return 1.0f;
		}
		return -1.0f;
	}

	void Crawl()
	{
		// Each frame sets the velocity along the surface, then probes for the surface again from a
		// point half the body's height above it, along the current normal.
		_body.LinearVelocity = _crawlDir * _crawlSpeed;
		
		FVector2 hitPoint;
		FVector2 newNormal;
		FarseerPhysics.Dynamics.Fixture hitFxt;
		FVector2 from = _body.Position + _crawlNormal * _height * 0.5f;
		FVector2 to = -_crawlNormal * _height * 2f;
		FVector2 rayFrom = from;	// start from new contact
		FVector2 rayTo = -to;	// trace back to end of old contact
		// If that probe point is inside the body's own first fixture, crawling stops and the shot
		// detonates at once.
		if ( Misc.TestPoint( from, _body.FixtureList[0] ) ) {
			// we're inside a dynamic or kinematic object
			_fnUpdate = null;
			StartDetonation(0.0f);
			_body.LinearVelocity = FVector2.Zero;
		}
		else {
			// Up to three ray casts are tried in turn. A hit updates the normal and direction, and
			// for the first and third casts also moves the body onto the hit point.
			bool hitForward = Misc.RayCastForClosest( rayFrom, rayTo, out hitPoint, out newNormal, out hitFxt, _body );

			if ( hitForward ) {
				_crawlNormal = newNormal;
				_crawlDir = RightDirFromNormal( newNormal ) * _crawlSense;
				_body.Position = hitPoint;
				hitFxt.GetAABB( out _contactAABB, 0 );	// set new contact AABB to aid future contact-edge detection
			}
			else {
				// check for adjacent or end of segment hits
				bool hitNormal = Misc.RayCastForClosest( from, to, out hitPoint, out newNormal, out hitFxt, _body );

				if ( hitNormal ) {
					_crawlNormal = newNormal;
					_crawlDir = RightDirFromNormal( newNormal ) * _crawlSense;
				}
				else {
					// still force - corner hits and no hits both wind up here
					FVector2 contactCenter = _contactAABB.Center - _body.Position;
					contactCenter.Normalize();

					from += to * 0.5f;
					// Moves the probe halfway down and casts sideways in the crawl sense to wrap
					// around corners; a hit there reverses the sign of the new direction.
					to = RightDirFromNormal( to ) * _crawlSense * 2.0f;
					bool hitMidpoint = Misc.RayCastForClosest( from, to, out hitPoint, out newNormal, out hitFxt, _body );

					if ( hitMidpoint ) {
						_crawlNormal = newNormal;
						_crawlDir = -RightDirFromNormal( newNormal ) * _crawlSense;
						_body.Position = hitPoint;
					}
					else {
						// With no surface found, the crawler becomes dynamic and airborne and is
						// pushed off along its normal. DoCollideAfter re-enables collisions so it
						// can land again.
						_body.Enabled = true;
						_body.BodyType = FarseerPhysics.Dynamics.BodyType.Dynamic;
						_body.ApplyForce( _crawlNormal * 5.0f );
						_eStage = Stage.kAirborne;
						_body.IgnoreGravity = false;
						hitFxt = null;
						StartCoroutine( DoCollideAfter( 0.2f ) );
						_fnUpdate = null;
					}
				}
			}
			if ( hitFxt != null ) {
				hitFxt.GetAABB( out _contactAABB, 0 );	// set new contact AABB to aid future contact-edge detection

				// transform it
				if ( hitFxt.Body.UserTag == "FSStatic" ) {
					// For bodies tagged FSStatic, the AABB is offset by the body's position.
					_contactAABB.LowerBound = _contactAABB.LowerBound + hitFxt.Body.Position;
					_contactAABB.UpperBound = _contactAABB.UpperBound + hitFxt.Body.Position;
				}
			}
		}
	}
	
	System.Collections.IEnumerator DoCollideAfter( float time )
	{
		yield return new WaitForSeconds( time );
		_body.OnCollision += OnCollisionEvent;
	}

	void OnDamage( Misc.DamageInfo dmgInfo )
	{
		StartDetonation( _postTriggerDetonationInterval );
	}

	void Stop()
	{
	}

    void CreateContactObject(FVector2 normal)
    {
        // Only the owning peer spawns the contact object, and only once. It is placed at z -30 and
        // faces the surface normal.
        if (_concreteContactObject == null && _view.isMine)
        {
            Vector3 v3 = _body.Position.ToVector3();
            v3.z = -30.0f;
            _concreteContactObject = (GameObject)Manager.Instantiate(_contactObject, v3, Misc.DirectionToQuat(normal.ToVector3()));
            BeamWeapon beam = _concreteContactObject.GetComponent<BeamWeapon>();
            if (beam != null)
            {
                beam.Fire(normal.ToVector3(), _owner, null, null, this.gameObject, true);
            }
        }
    }
	
	System.Collections.IEnumerator ApplyDamage()
	{
		// Repeats until the coroutines are stopped by a timed or immediate Detonate(seconds) or by
		// OnDestroy. Detonate() alone does not end it.
		while ( true ) {
			Camera.mainCamera.SendMessage( "Shake", new CameraShake.ShakeInfo( _shakeMagnitude, _shakeCycles ) );
			DoApplyDamage();
			yield return new WaitForSeconds( _shotInterval );
		}
	}
	
	void DoApplyDamage()
	{
		List<GameObject> gos = new List<GameObject>();
		FVector2 pos = FSHelper.Vector3ToFVector2( transform.position );
		Misc.HitInfo hitInfo = new Misc.HitInfo();
		hitInfo._damage = _damagePerInterval;
		hitInfo._attackerID = _view.instantiatorId;	// assume local player
		hitInfo._pos = pos;
		hitInfo._weaponLevel = _weaponLevel;
		
		var	withinRangeDamageables	= new List<FarseerPhysics.Dynamics.Fixture>();
		// Only players within max(4, _intervalDamageRadius) are damaged.
		float range = Mathf.Max( 4.0f, _intervalDamageRadius );
		LevelData.Instance.PlayerRangeQuery( delegate( FarseerPhysics.Dynamics.Fixture f ) {
			withinRangeDamageables.Add( f );
		}, pos, range );

		if ( _view.isMine ) {
			if ( _owner != null ) {
				// The owner adjusts the shared hit once, and that same hit is sent to every player
				// in range.
				_owner.ProcessOutgoingHit( ref hitInfo );
			}
			foreach ( FarseerPhysics.Dynamics.Fixture fxt in withinRangeDamageables ) {
				if ( fxt.UserTag == "Player" ) {
	    			GameObject go = fxt.Body.UserData as GameObject;
	    			if ( go != null ) {
	    				if ( _noOwnerDamage && _owner.gameObject == go ) {
							continue;
						}
						ReplicationView view = go.GetComponent<ReplicationView>();
						if ( view != null ) {
			    			view.RPC( "ApplyHit", RPCMode.AllBuffered, hitInfo );
						}
					}
				}
			}
		}
	}
	
	void OnDrawGizmos()
	{
		Misc.DrawRaycastGizmos();
		
		if ( _body == null ) {
			return;
		}
		
		// Editor gizmos: yellow for the unscaled trigger range, orange for the scaled blast
		// square, red for concussion, blue for reaction. The body dot is red while enabled and
		// cyan while disabled.
		if ( _detonateWithinRange > 0 ) {
			Gizmos.color = Color.yellow;
			Gizmos.DrawWireSphere( _body.Position.ToVector3(), _detonateWithinRange );
		}
		if ( _blastRadius > 0 ) {
			Gizmos.color = new Color( 1.0f, 0.5f, 0.0f );
			Gizmos.DrawWireCube( _body.Position.ToVector3(), new Vector3( BlastRadius * 2, BlastRadius * 2, 1.0f ) );
		}
		if ( _concussionRadius > 0 ) {
			Gizmos.color = Color.red;
			Gizmos.DrawWireSphere( _body.Position.ToVector3(), ConcussionRadius );
		}
		if ( _reactionRadius > 0 ) {
			Gizmos.color = Color.blue;
			Gizmos.DrawWireSphere( _body.Position.ToVector3(), ReactionRadius );
		}

		Gizmos.color = _body.Enabled ? Color.red : Color.cyan;
		Gizmos.DrawSphere( _body.Position.ToVector3(), 0.5f );
	}
	
	[RPC]
	void ApplyHit( object hitInfo )
	{
		// A sticky shot that is itself hit detonates immediately. Other shots ignore the hit here.
		if ( _stick ) {
			Detonate();
		}
	}
}
