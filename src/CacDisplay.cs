using UnityEngine;

/// <summary>
/// This script handles the debug code associated with the CAC player display in the lobby... <b>Not</b> the actual MyRobot code.
/// </summary>
public class CacDisplay : MonoBehaviour 
{
	public delegate void SpawnPlayerComplete();

	public string[]			_idleAnims = 
	{
		"bot_bored_polish_head_idle",
		"bot_yoga_poses_idle"
	};

	public float			minIdleTime = 10;
	public float			maxIdleTime = 20;
	public bool				AutoSpawn = true;
	
	public bool				PlayBoredAnimations = true;
	
	public float			faceDuration = 5;
	public bool				SwapFace
	{
		get
		{
			return _swapFace;
		}
		set
		{
			if (!value && _hasExpressions && _smCharacter)
			{
				_smCharacter.RestoreBoneTexture("Facial expression");
			}
			_swapFace = value;
		}
	}
	private bool			_swapFace;
	
	private SmoothMoves.BoneAnimation _smCharacter;
	
	private float			timer;
	private float			faceTimer;
	private bool			_hasExpressions;
	private bool			_inSpawn;
	private bool			expressionSwapped;

	private Shader 	_replacement = null;
	
	public bool				FixQueue;
	
	public CharacterDB.Recipe Recipe = null;
	private CharacterDB.Recipe _spawned;
	
	private GameObject		_instance;

	/// <summary>
	/// Regenerate the debug player.
	/// </summary>
	public void UpdatePlayer()
	{
		CharacterManager.Instance.UpdateLocalCharacter();
	}
	
	/// <summary>
	/// By default, this display spawns the player whenever the local player is updated.
	/// </summary>
	public void LocalPlayerUpdated()
	{
		// Only follows the local player when no explicit Recipe is assigned.
		if (Recipe == null)
		{
			SpawnPlayer();
		}
	}

	// standard unity lifecycle...
	
	/// <summary>
	/// Standard Monobehaviour Start that initializes the debug player instance.
	/// </summary>
	void Start()
	{
		timer = Random.Range(minIdleTime, maxIdleTime);
		faceTimer = faceDuration;
		
		if (AutoSpawn)
		{
			SpawnPlayer();
		}
	}

	/// <summary>
	/// Returns our instance to the pool and forgets the cached character...
	/// </summary>
	private void ReturnToPool()
	{
		// The guard makes repeated calls harmless, as the hover, popup close and destroy paths can
		// all reach it.
		if (_instance != null)
		{
			CharacterDB.ReturnToPool(_instance);
			_instance = null;
			_smCharacter = null;
		}
	}

	/// <summary>
	/// On destroy return our instance to the pool...
	/// </summary>
	private void OnDestroy()
	{
		ReturnToPool();
	}

	/// <summary>
	/// Determines whether the cac has expressions associated with it...
	/// </summary>
	/// <returns>
	/// <c>true</c> if this instance has expressions; otherwise, <c>false</c>.
	/// </returns>
	private bool HasExpressions()
	{
		if (_smCharacter != null)
		{
			Material[] materials = _smCharacter.mMaterials;
			foreach (Material m in materials)
			{
				// A material with this name marks a character without usable expressions.
				if (m.name == "empty_expressions")
				{
					return false;
				}
			}
			return true;
		}
		return false;
	}
	
	// UI callbacks...

	/// <summary>
	/// Called when the UI popup opens, we only respawn if we actually have a recipe...
	/// </summary>
	private void OnOpenPopup()
	{
		if (_spawned != null)
		{
			SpawnPlayer();
		}
	}
	
	/// <summary>
	/// Called when this display gets a UI, this is called from the UI system whenever
	/// the cac button is hovered.
	/// </summary>
	/// <param name='active'>
	/// If the UI made it active.
	/// </param>
	private void OnHover(bool active)
	{		
		// if we de-activate, then return it to the pool.
		if (!active)
		{
			ReturnToPool();
		}
	}
	
	/// <summary>
	/// Called when the UI popup is closing...
	/// </summary>
	private void OnClosePopup()
	{
		ReturnToPool();
	}
	
	/// <summary>
	/// Spawn a player without a callback...
	/// </summary>
	public void SpawnPlayer()
	{
		SpawnPlayer(null);		
	}
	
	/// <summary>
	/// Spawns the cac character, calling the delegate when complete
	/// </summary>
	/// <param name="fnSpawnComplete">The delegate to call when the player is spawned.</param>
	public void SpawnPlayer(SpawnPlayerComplete fnSpawnComplete)
	{
		CharacterDB.Recipe recipe = Recipe != null ? Recipe : CharacterManager.Instance.LocalPlayer.recipe;
		
		bool				play = false;
		
		// play is set only for a first spawn; with an instance or a spawn under way, an equal
		// recipe returns early and any other recipe updates the current instance.
		if (_instance == null && !_inSpawn)
		{
			play = true;
		}
		else if (_spawned != null && _spawned.Equals(recipe))
		{
			return;	
		}

		// A clone is kept so later edits to the source recipe stop comparing equal and cause a
		// respawn.
		_spawned = recipe.Clone();
		_inSpawn = true;
		
		CharacterDB.Update(_instance, recipe, false, EB.SafeAction.Wrap<GameObject>( this, ( GameObject player ) =>
			{
				_inSpawn = false;
				if (player != null)
				{
					// A different object replaces the old one, which goes back to the pool; that
					// clears _smCharacter, so it is fetched again below.
					if (player != _instance)
					{
						ReturnToPool();
					}
					_instance = player;
					player.transform.parent = transform;
					
					_smCharacter = player.GetComponent<SmoothMoves.BoneAnimation>();
					_smCharacter.HideBone("weapon", true);
					
					player.transform.localPosition = Vector3.zero;
					player.transform.localScale = Vector3.one;
					player.transform.localRotation = Quaternion.identity;
					
					// The character takes this display's layer so the same cameras render it.
					int		nLayer = transform.gameObject.layer;
					
					EB.Util.SetLayerRecursive(player, nLayer);
					
					player.SetActive(true);
					
					if (play)
					{
						StartCoroutine(PlayCacAnimation());
					}

					// Must follow the _smCharacter assignment, since HasExpressions reads it.
					_hasExpressions = HasExpressions();
					
					if (fnSpawnComplete != null)
					{
						fnSpawnComplete();
					}
				}
			})
		);
	}

	/// <summary>
	/// slips the render queue by one...
	/// </summary>
	private void SetQueue()
	{
		if ( _instance == null )
		{
			return;
		}

		if ( _replacement == null )
		{
			// Looked up once and cached; Shader.Find gives null when the shader is not in the
			// build.
			_replacement = Shader.Find( "Unlit/Transparent Colored" );
		}

		Renderer r = _instance.renderer;

		if ( r != null )
		{
			// Reading materials yields per-renderer instances, so the shared materials keep their
			// shader.
			foreach ( Material m in r.materials )
			{
				if ( m )
				{
					m.shader = _replacement;
				}
			}
		}
	}
	
	/// <summary>
	/// fix render queue...
	/// </summary>
	private void LateUpdate()
	{
		if (FixQueue)
		{
			SetQueue();
		}
	}

	/// <summary>
	/// Coroutine that actually plays the idle animation...
	/// </summary>
	/// <returns>
	/// The cac animation.
	/// </returns>
	private System.Collections.IEnumerator PlayCacAnimation()
	{
		yield return new WaitForFixedUpdate();
		
		if (_smCharacter != null)
		{
			_smCharacter.Play("bot_cac_idle", PlayMode.StopAll);
		}
	}

	/// <summary>
	/// On update, see if we should be playing the idle animation...
	/// </summary>
	private void Update()
	{
		if (_smCharacter == null)
		{
			return;
		}
		
		// The timer keeps counting down while bored animations are off, so one plays at once when
		// they are turned back on.
		timer -= Time.deltaTime;
		
		if (timer <= 0 && PlayBoredAnimations)
		{
			// The face is restored and the toggle reset so the face cycle starts again from the
			// default expression.
			_smCharacter.RestoreBoneTexture("Facial expression");
			expressionSwapped = false;
			
			timer = Random.Range(minIdleTime, maxIdleTime);
			_smCharacter.Play( Misc.RandomString( _idleAnims ), PlayMode.StopSameLayer);
		}
		
		// The face toggles between its own texture and the bored one every faceDuration seconds,
		// only while the base idle is playing.
		if (_smCharacter.IsPlaying("bot_cac_idle") && SwapFace && _hasExpressions)
		{
			faceTimer -= Time.deltaTime;

			if (faceTimer <= 0)
			{
				if (expressionSwapped)
				{
					_smCharacter.RestoreBoneTexture("Facial expression");
				}
				else
				{
					Debug.LogError("DOING BORED");
					_smCharacter.SwapBoneTexture("Facial expression", "robot_expressions", "generic_expression", "robot_expressions", "bored_expression");
				}
				expressionSwapped = !expressionSwapped;
				faceTimer = faceDuration;
			}
		}
	}
}
