/*
 * Drives an AI through named states, each run as a Unity coroutine started by its method name.
 * AIBase keeps a registry of states, an optional queue and a pending next state, and on each
 * unpaused Update it stops the current coroutine and starts the pending one. AIBossStates
 * registers its own coroutines on an AISimple, passing itself as their host. Its think state picks
 * a weapon-specific aiming state or hiding, aiming hands off to firing, and the fire, move, hide
 * and teleport states end by requesting StateThink or a fallback state.
 */
using System;
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using Microsoft.Xna.Framework;

/// <summary>
/// Holds the state machine, with at most one State as Current at a time. Update is virtual, so an
/// override that skips base.Update also stops all state switching.
/// </summary>
public class AIBase : MonoBehaviour
{
	/// <summary>
	/// Pairs a state name with the coroutine method name and with the MonoBehaviour that owns that
	/// method.
	/// </summary>
	protected class State
	{
		public readonly string _name;
		public readonly string _coroutine;
		
		/// <summary>
		/// Host for the coroutine, or null when the method lives on the AIBase itself.
		/// StartCoroutine and StopCoroutine by name look the method up on the behaviour they are
		/// called on.
		/// </summary>
		public readonly MonoBehaviour _containerScript;
		
		public State(string stateName, string coroutine, MonoBehaviour script = null, params object[] args)
		{
			_name = stateName;
			_coroutine = coroutine;
			_containerScript = script;
		}
	}
	
	/// <summary>
	/// Pending state requested by SetState; it takes precedence over the queue.
	/// </summary>
	private State _next;
	/// <summary>
	/// States waiting to run in order. One is taken only when there is no pending state and Current
	/// has been cleared, for example by YieldCurrentState.
	/// </summary>
	private EB.Collections.Queue<State> _stateQ = new EB.Collections.Queue<State>();
	/// <summary>
	/// Registry by name; SetState can only reach states added here.
	/// </summary>
	private Dictionary<string, State> _states = new Dictionary<string, State>();
	
	protected State Current  { get; private set; }
	/// <summary>
	/// Reading Next can dequeue, so the getter has a side effect. With Current null and the queue
	/// holding [A, B], the first read moves A into _next, and later reads return A until StartNext
	/// clears it.
	/// </summary>
	private State Next { get { if (_next == null && Current == null && _stateQ.Count > 0) _next = _stateQ.Dequeue(); return _next; } set { _next = value; } }
	/// <summary>
	/// While this is true, Update performs no switches, so requested states wait until the AI is
	/// unpaused.
	/// </summary>
	internal bool Paused { get; set; }
	
	protected virtual void Update()
	{
		if (Paused == false)
			SwitchState();
	}
	
	/// <summary>
	/// Runs at most one switch per frame, and the outgoing state's coroutine is stopped before the
	/// incoming one starts.
	/// </summary>
	private void SwitchState()
	{
		if(Next != null)
		{
			ExitCurrent();
			StartNext();
		}
	}
	
	/// <summary>
	/// Drops everything queued and overrides any earlier pending state. The switch itself happens
	/// on the next unpaused Update, so a calling coroutine keeps running until it yields. An
	/// unknown name only logs an error and leaves the machine unchanged.
	/// </summary>
	internal void SetState(string name)
	{
		State n;
		if (_states.TryGetValue(name, out n))
		{
			_stateQ.Clear();
			Next = n;
		}
		else
			EB.Debug.LogError("AIBase: Tried to SetState on unregistered state: " + name);
	}
	
	/// <summary>
	/// Queued states run only once Current is null; while a state is current, the queue is not
	/// consulted.
	/// </summary>
	protected void QueueState(State stateToQueue)
	{
		_stateQ.Enqueue(stateToQueue);
	}
	
	/// <summary>
	/// Clears Current without stopping its coroutine, so the next Update can pull the head of the
	/// queue; ExitCurrent then has nothing to stop.
	/// </summary>
	protected void YieldCurrentState()
	{
		Current = null;
	}
	
	/// <summary>
	/// Stopping by string affects only coroutines started with the string overload, which is how
	/// StartNext and Pause start them. Current is left set, so IsCurrent still reports the stopped
	/// state.
	/// </summary>
	protected void ExitCurrent()
	{
		if (Current != null)
		{
			if(Current._containerScript == null )
				StopCoroutine(Current._coroutine);
			else
				Current._containerScript.StopCoroutine(Current._coroutine);
		}
	}
	
	/// <summary>
	/// Pausing stops the current coroutine but keeps Current. Unpausing starts it again by name,
	/// which builds a fresh iterator, so the state restarts from its first line rather than from
	/// where it stopped.
	/// </summary>
	public virtual void Pause(bool bPause)
	{
		Paused = bPause;
		if (Paused == true)
			ExitCurrent();
		else if (Current != null)
			if(Current._containerScript == null )
				StartCoroutine(Current._coroutine);
			else
				Current._containerScript.StartCoroutine(Current._coroutine);
	}
	
	/// <summary>
	/// Next is read before it is cleared because the getter may dequeue. Setting it to null
	/// afterwards consumes the pending entry, so it is not started twice.
	/// </summary>
	private void StartNext()
	{
		Current = Next;
		Next = null;
		if (Current != null)
			if(Current._containerScript == null )
				StartCoroutine(Current._coroutine);
			else
				Current._containerScript.StartCoroutine(Current._coroutine);
	}
	
	/// <summary>
	/// Returns false when no state is current, including after YieldCurrentState.
	/// </summary>
	internal bool IsCurrent(string stateName)
	{
		if (Current != null)
			return Current._name == stateName;
		return false;
	}
	
	/// <summary>
	/// With no current state this returns a fixed message rather than null, so name comparisons
	/// find no match.
	/// </summary>
	protected string CurrentStateName
	{
		get
		{
			if(Current != null)
				return Current._name;
			else
				return "The state you have tried to reach is unavailable";
		}
	}
	
	/// <summary>
	/// Dictionary.Add throws on a duplicate name, so each name can be registered only once. This
	/// overload runs the coroutine on this AIBase.
	/// </summary>
	protected void AddState(string name, string coroutine)
	{
		_states.Add(name, new State(name, coroutine));
	}
	
	/// <summary>
	/// Lets another component supply the coroutine, as AIBossStates does with its Do methods.
	/// </summary>
	internal void AddState(string name, string coroutine, MonoBehaviour script)
	{
		_states.Add(name, new State(name, coroutine, script));
	}

}

/// <summary>
/// Holds the state coroutines and the helpers they use. Every state reads and writes shared fields
/// on _aiScript, such as the firing direction, the aim flag and the path.
/// </summary>
public class AIBossStates : MonoBehaviour
{
	public AISimple _aiScript;
	/// <summary>
	/// Read only by DoFire to build the beam effect's object name; it comes from this component,
	/// not from _aiScript.
	/// </summary>
	public int _currentWeaponIndex;
	
	/// <summary>
	/// The keys here must match the strings later passed to SetState exactly, including
	/// StateCarpetBombFiringSoulution.
	/// </summary>
	public void CreateStates()
	{
		_aiScript.AddState("StateAttackMove", "DoAttackMove", this);
		_aiScript.AddState("StateHideMove", "DoHideMove", this);
		_aiScript.AddState("StateHappyJumpBot", "DoHappyJumpBot", this);
		_aiScript.AddState("StateProjectileFiringSolution", "DoProjectileFiringSolution", this);
		_aiScript.AddState("StateThink", "DoThink", this);
		_aiScript.AddState("StateFire", "DoFire", this);
		_aiScript.AddState("StateMelee", "DoMelee", this);
		_aiScript.AddState("StateTeleport", "DoTeleport", this);
		_aiScript.AddState("StatePretendThink", "DoPretendThink", this);
		_aiScript.AddState("StateRandomFireFallback", "DoRandomFireFallback", this);
		_aiScript.AddState("StateCarpetBombFiringSoulution", "DoAirstrike", this);
		_aiScript.AddState("StateLaserSolution", "DoLaserFiringSolution", this);
		_aiScript.AddState("StateNothing", "DoNothing", this);
	}
		
	/// <summary>
	/// Idles for three seconds, then hands over to StateThink.
	/// </summary>
	public IEnumerator DoPretendThink()
	{
		yield return new WaitForSeconds(3f);
		_aiScript.SetState("StateThink");
	}
		
	/// <summary>
	/// Runs a single pass despite the loop, since both branches end with yield break. It clears the
	/// target, may start a weapon swap, waits half a second, then picks the aiming state for the
	/// weapon type. It picks StateHideMove instead when it cannot fire or holds the teleport
	/// grenade. For a weapon type outside the four listed, no state is requested and the coroutine
	/// simply ends.
	/// </summary>
	public IEnumerator DoThink()
	{
		while (true)
		{
			_aiScript._targetPlayer = null;
			
			// The swap is started from an IEnumerator, not by name, so stopping a state by name
			// does not stop it.
			if ((_aiScript._p.CurrentWeapon._eType != Weapon.Type.kMelee) & (_aiScript.MeleeCanAtack() == false))
				StartCoroutine(_aiScript.GetNewWeaponFromArsenal());
			
			yield return new WaitForSeconds(1f / 2f);
			if (_aiScript.CanFire() && _aiScript._p.CurrentWeapon.FriendlyName != "Teleport Grenade")
			{
				if (_aiScript._p.CurrentWeapon._eType == Weapon.Type.kMelee)
					_aiScript.SetState("StateMelee");
				else if (_aiScript._p.CurrentWeapon._eType == Weapon.Type.kProjectile)
					_aiScript.SetState("StateProjectileFiringSolution");
				else if (_aiScript._p.CurrentWeapon._eType == Weapon.Type.kCarpetBomb)
					_aiScript.SetState("StateCarpetBombFiringSoulution");
				else if (_aiScript._p.CurrentWeapon._eType == Weapon.Type.kBeam)
					_aiScript.SetState("StateLaserSolution");
				yield break;
			}
			else
				_aiScript.SetState("StateHideMove");
			yield break;
		}
	}
		
	/// <summary>
	/// Steering loop, run once per physics step, that turns the path into left, right and jump
	/// flags; it is not among the states registered in CreateStates. The flags are reset at every
	/// step, so a direction persists only if it is recomputed, and while paused the flags just stay
	/// cleared.
	/// </summary>
	public IEnumerator FollowPath()
	{
		while (true)
		{
			// The previous step's directions, kept so that a fall can continue the earlier
			// horizontal motion.
			bool currLeft = _aiScript._goLeft;
			bool currRight = _aiScript._goRight;
			_aiScript._goLeft = false;
			_aiScript._goRight = false;
			_aiScript._jump = false;
			
			_aiScript._stuckTimer.Update();
			// Cell row the bot occupies, used to decide a wall jump. For example, a Y of 3.5 with
			// a cell size of 1 gives row 3.
			int residentCellY = (int)(_aiScript._p.Position().Y / Navigation.Node.CellSize);
			
			if (_aiScript.Paused == false)
			{
				// Steering is skipped when the bot is too close to the target, except while
				// StateHideMove is current.
				if (_aiScript.TooClose() == false || _aiScript.IsCurrent("StateHideMove"))
				{
					if (_aiScript._path != null)
					{
						AIHelp.PathMoveInstruction pmi;
						AIHelp.PathMoveStatus ePathStatus;
						_aiScript.NavPath = AIHelp.PathMove(_aiScript._p.Position(), _aiScript.NavPath, out pmi, _aiScript._p.Grounded, out ePathStatus);
						
						if (_aiScript._path != null)
						{
							Navigation.Node next = _aiScript._path.Next;
							switch (ePathStatus)
							{
								case AIHelp.PathMoveStatus.kOK:
									if (pmi.jump && _aiScript._path.Next != null)
										if (Mathf.Abs(_aiScript._myPositionF2.X - _aiScript._path.Next.Position.X) < Navigation.JumpHorizontalMax) //don't jump if we can fall
										_aiScript._jump = pmi.jump;
		
									// While falling, a blocked side (_hitR or _hitL) loses its
									// direction, and an unblocked side keeps the previous step's
									// direction. For example, moving right last step with no right
									// hit keeps right true.
									if (pmi.fall)
									{
										if (_aiScript._hitR)
										{
											if (pmi.right)
												pmi.right = false;
										}
										else
											pmi.right = pmi.right || currRight;
		
										if (_aiScript._hitL)
										{
											if(pmi.left)
												pmi.left = false;
										}
										else
											pmi.left = pmi.left || currLeft;
									}
									
									// Pushing into a blocked side toward a node in a larger cell
									// row than the current one forces a jump.
									if ((pmi.right && _aiScript._hitR) || (pmi.left && _aiScript._hitL))
										if (next != null && next._y > residentCellY)
											_aiScript._jump = true;
									
									_aiScript._goLeft = pmi.left;
									_aiScript._goRight = pmi.right;
									break;
								
								// On a lost path, replanning toward _targetPositionF2 happens only
								// when the bot is grounded and not too close; otherwise the flags
								// stay cleared for this step.
								case AIHelp.PathMoveStatus.kPathLost:
									if (_aiScript.TooClose() == false && _aiScript._p.Grounded)
									{
										Navigation.PathingResult eRes;
										_aiScript.NavPath = LevelData.Instance.Path(_aiScript._p.Position(), _aiScript._targetPositionF2, out eRes);
										AIHelp.PathProcess(_aiScript.NavPath);
									}
									break;
							}
						}
					}
				}
			}
			
			yield return new WaitForFixedUpdate();
		}
	}
	
	/// <summary>
	/// Single pass: aims at the best target with the angle and power it returns, then requests
	/// StateFire, or StateAttackMove when there is no living target.
	/// </summary>
	public IEnumerator DoProjectileFiringSolution()
	{
		while (true)
		{
			_aiScript._aiming = true;
			
			float power = 0f;
			float theta;
			_aiScript._targetPlayer = _aiScript.BestFiringTarget(_aiScript._myPositionF2, out theta, out power);
			
			if (_aiScript._targetPlayer != null && _aiScript._targetPlayer.IsDead() == false)
			{
				// Converts the angle to a unit vector; for example, a theta of π/2 gives (0, 1).
				_aiScript._firingDir.x = Mathf.Cos(theta);
				_aiScript._firingDir.y = Mathf.Sin(theta);
				_aiScript.FiringMag = power;
				_aiScript.SetState("StateFire");
				yield break;
			}
			
			_aiScript._aiming = false;
			_aiScript.SetState("StateAttackMove");
			yield break;
		}
	}
	
	/// <summary>
	/// Aims at the current target and clears NavPath, so no path is followed during the strike.
	/// </summary>
	public IEnumerator DoMelee()
	{
		_aiScript._aiming = true;
		
		if (_aiScript.MeleeCanAtack())
		{
			float theta;
			AIHelp.MeleeSolution(out theta, _aiScript._myPositionF2, _aiScript.TargetingPosition(_aiScript._targetPlayer));
			_aiScript._firingDir.x = Mathf.Cos(theta);
			_aiScript._firingDir.y = Mathf.Sin(theta);
			_aiScript.NavPath = null;
			_aiScript.SetState("StateFire");
			yield break;
		}
		
		_aiScript.SetState("StateAttackMove");
		_aiScript._aiming = false;
		yield break;
	}
	
	/// <summary>
	/// Same handoff as the other aiming states: with a solution it sets the direction and requests
	/// StateFire, otherwise it drops aiming and requests StateAttackMove.
	/// </summary>
	public IEnumerator DoAirstrike()
	{
		_aiScript._aiming = true;
		float theta;
		if(AIHelp.AirstrikeSolution(out theta, _aiScript._myPositionF2, _aiScript.TargetingPosition(_aiScript._targetPlayer), _aiScript._p.MyBody))
		{
			_aiScript._firingDir.x = Mathf.Cos(theta);
			_aiScript._firingDir.y = Mathf.Sin(theta);
			_aiScript.SetState("StateFire");
			yield break;
		}
		else
		{
			_aiScript.SetState("StateAttackMove");
			_aiScript._aiming = false;
			yield break;
		}
	}
	
	/// <summary>
	/// On success it also clears _jump before requesting StateFire; on failure the coroutine ends
	/// after requesting StateAttackMove.
	/// </summary>
	public IEnumerator DoLaserFiringSolution()
	{
		_aiScript._aiming = true;
		float theta;
		if (AIHelp.LaserSolution(out theta, _aiScript._myPositionF2, _aiScript.TargetingPosition(_aiScript._targetPlayer)))
		{
			_aiScript._firingDir.x = Mathf.Cos(theta);
			_aiScript._firingDir.y = Mathf.Sin(theta);
			_aiScript._jump = false;
			_aiScript.SetState("StateFire");
			yield break;
		}
		
		_aiScript.SetState("StateAttackMove");
		_aiScript._aiming = false;
	}
	
	//**********************
	//Bar the door for jumpbot!!!! (just how many of them are lurking in here?)
	public IEnumerator DoHappyJumpBot()
	{
		// Requests a jump every two seconds for as long as this state is current.
		while (true)
		{
			_aiScript._jump = true;
			yield return new WaitForSeconds(2f);
		}
	}
	//***********************
	
	
	public IEnumerator DoNothing()
	{
		// Keeps the coroutine alive, so the state stays current without acting until SetState
		// replaces it.
		while(true)
			yield return new WaitForSeconds(1);
	}
	
	/// <summary>
	/// Drops the old path first, then follows a fresh path to the target for six seconds before
	/// StateThink. When the bot is too close, airborne or has no path, it goes to StateThink if a
	/// melee strike is possible and to StateHideMove otherwise.
	/// </summary>
	public IEnumerator DoAttackMove()
	{
		_aiScript.NavPath = null;
			
		while (true)
		{
			if (_aiScript.TooClose() == false)
			{
				if (_aiScript._p.Grounded) //just path directly to the target. navigation.path will get second node if too close
				{
					//set new targetPlayer each time we go to Pathing for bot, so he can interrupt the players in pursuit of others
					if(_aiScript.IsBot == true)
					{
						// When no best move target is found, the previous _targetPositionF2 is
						// kept.
						Player player = _aiScript.BestMoveTarget(_aiScript._myPositionF2);
						if(player != null)
							_aiScript._targetPositionF2 = _aiScript.TargetingPosition(player);
					}
					
					Navigation.PathingResult eRes;
					_aiScript.NavPath = LevelData.Instance.Path(_aiScript._p.Position(), _aiScript._targetPositionF2, out eRes);
					if (_aiScript.NavPath != null)
					{
						AIHelp.PathProcess(_aiScript.NavPath);
					
						// The wait gives the new path six seconds before StateThink is requested.
						yield return new WaitForSeconds(6f);
					
						_aiScript.SetState("StateThink");
						yield break;
					}
					
				}
			}
			
			if (_aiScript._p.CurrentWeapon._eType == Weapon.Type.kMelee && _aiScript.MeleeCanAtack())
				_aiScript.SetState("StateThink");
			else
				_aiScript.SetState("StateHideMove");
			yield break;
		}
	}
	
	/// <summary>
	/// Single pass: finds a hiding place, pauses half a second, then follows a path to it for six
	/// seconds before StateThink. If no hiding place or no path is found, it waits a second and
	/// requests StateTeleport.
	/// </summary>
	public IEnumerator DoHideMove()
	{
		_aiScript.NavPath = null;
		
		while (true)
		{
			bool hideResult = false;
			
			FVector2 hidePos;
			hideResult = _aiScript.DetermineHidingPlace(out hidePos);
			
			if(hideResult == true)
			{
				yield return new WaitForSeconds(1f / 2f);
				
				Navigation.PathingResult eRes;
				_aiScript.NavPath = LevelData.Instance.Path(_aiScript._p.Position(), hidePos, out eRes);
				
				if(_aiScript.NavPath != null)
				{
					Navigation.Node.LimitTo(_aiScript.NavPath, 10);
					AIHelp.PathProcess(_aiScript.NavPath);
					
					yield return new WaitForSeconds(6f);
					
					_aiScript.SetState("StateThink");
					yield break;
				}
			}
			
			yield return new WaitForSeconds(1f);
			_aiScript.SetState("StateTeleport");
			yield break;
		}
	}
	
	/// <summary>
	/// Single pass: waits, sets Fire and _firedThisTurn, and for beams and melee keeps NavPath
	/// cleared each frame until the attack is over. Afterwards it requests StateThink and spends
	/// one unit of ammo.
	/// </summary>
	public IEnumerator DoFire()
	{
		while (true)
		{
			yield return new WaitForSeconds(1f / 2f);
			
			_aiScript.Fire = true;
			_aiScript._firedThisTurn = true;
			
			if (_aiScript._p.CurrentWeapon._eType == Weapon.Type.kBeam)
			{
				yield return new WaitForSeconds(1f / 5f);
				// Unity names instantiated objects after their source with a "(Clone)" suffix, so
				// this finds the live beam effect. Unity's null check turns true once that object
				// is destroyed, which ends the wait below.
				string effectName = Arsenal.WeaponAt(_currentWeaponIndex).spriteName + "(Clone)";	
				GameObject effect = GameObject.Find(effectName);
				
				while (effect != null)
				{
					_aiScript.NavPath = null;
					yield return new WaitForEndOfFrame();
				}
			}
			else if (_aiScript._p.CurrentWeapon._eType == Weapon.Type.kMelee)
			{
				yield return new WaitForSeconds(1f / 5f);
				// The wait ends as soon as none of these animations is playing, so a melee
				// animation missing from this list ends it at once.
				string[] meleeAnims = new string[]{"bot_hack_fast","bot_stab","bot_hack","bot_chainsaw"};
				
				while(_aiScript._p.IsPlayingOneOfTheseAnims(meleeAnims))
				{
					_aiScript.NavPath = null;
					yield return new WaitForEndOfFrame();
				}
			}
			
			_aiScript.SetState("StateThink");
			
			// Ammo is spent from the slot picked by _curWeaponType and _curWeaponIndexPos on
			// _aiScript, after the attack has finished.
			_aiScript._myArsenal[_aiScript._curWeaponType]._ammo[_aiScript._curWeaponIndexPos]--;
	
			_aiScript._aiming = false;
			yield break;
		}
	}
	/// <summary>
	/// Tries six directions in the upper half, pointing toward the level's centre, and returns the
	/// first whose 15-unit ray from pos hits nothing. If none is clear, dir is Vector3.up and the
	/// result is false.
	/// </summary>
	public bool TeleportSolution(FVector2 pos, out Vector3 dir)
	{
		// outDir is (1, about 0), which is horizontal; outDirOutBound is about (0.09, 0.996),
		// which is nearly vertical.
		Vector3 outDir = new Vector3(Mathf.Sin(Mathf.PI / 2), Mathf.Cos(Mathf.PI / 2), 0);
		Vector3 outDirOutBound = new Vector3(Mathf.Sin(.09f), Mathf.Cos(.09f), 0);
			
		// In the right half of the level both vectors are mirrored to point left, so the search
		// stays aimed inward.
		if (pos.X > LevelData.Instance.GameplayWidth * 0.5f)
		{
			outDir.x = -outDir.x;
			outDirOutBound.x = -outDirOutBound.x;
		}
			
		float step = 1f / 5f;
		float t = 0f;
		
		// Six samples at t = 0, 0.2, ..., 1.0 sweep from near-vertical to horizontal; at t = 0.5
		// the direction is about 42 degrees above horizontal.
		for (int i = 0; i < 6; i++)
		{
			Vector3 currDir = Vector3.Slerp(outDirOutBound, outDir, t);
			
			FVector2 f2CurrDir = new FVector2(currDir.x, currDir.y);
			
			if (Misc.RayCast(pos, f2CurrDir * 15f, _aiScript._p.MyBody) == false)
			{
				dir = FSHelper.FVector2ToVector3(f2CurrDir);
				return true;
			}
			
			t += step;
		}
		
		dir = Vector3.up;
		return false;
	}

	/// <summary>
	/// Same sweep as TeleportSolution with a 5-unit ray, but with no result flag: dir stays
	/// Vector3.up when all six directions are blocked.
	/// </summary>
	public void RandomFiringSolution(FVector2 pos, out Vector3 dir)
	{
		Vector3 outDir = new Vector3(Mathf.Sin(Mathf.PI / 2), Mathf.Cos(Mathf.PI / 2), 0);
		Vector3 outDirOutBound = new Vector3(Mathf.Sin(.09f), Mathf.Cos(.09f), 0);
			
		if (pos.X > LevelData.Instance.GameplayWidth * 0.5f)
		{
			outDir.x = -outDir.x;
			outDirOutBound.x = -outDirOutBound.x;
		}
			
		float step = 1f / 5f;
		float t = 0f;
		
		dir = Vector3.up;
		
		for (int i = 0; i < 6; i++)
		{
			Vector3 currDir = Vector3.Slerp(outDirOutBound, outDir, t);
			
			FVector2 f2CurrDir = new FVector2(currDir.x, currDir.y);
			
			if (Misc.RayCast(pos, f2CurrDir * 5f, _aiScript._p.MyBody) == false)
			{
				dir = FSHelper.FVector2ToVector3(f2CurrDir);
				break;
			}
			
			t += step;
		}
	}
	
	/// <summary>
	/// PickTeleport is evaluated first, so TeleportSolution runs only when it returns true; the
	/// solution writes its direction straight into _firingDir.
	/// </summary>
	public IEnumerator DoTeleport()
	{
		bool localTeleport = false;
		
		if (_aiScript.PickTeleport() && TeleportSolution(_aiScript._myPositionF2, out _aiScript._firingDir))
		{	
			yield return new WaitForSeconds(1f / 2);
			// Magnitude lies in [0.7, 0.8]: a roll of 0.5 gives 0.5 × 0.1 + 0.7 = 0.75.
			_aiScript.FiringMag = UnityEngine.Random.Range(0f, 1f) * (0.8f - 0.7f) + (0.7f);
			_aiScript.Fire = true;
			_aiScript.Teleported = true;
			yield return new WaitForSeconds(2);
			localTeleport = true;
		}
		
		// Falls back to random fire only if no teleport happened, nothing was fired this turn and
		// the weapon is not melee; otherwise it rethinks.
		if (localTeleport == false && _aiScript._firedThisTurn == false && _aiScript._p.CurrentWeapon._eType != Weapon.Type.kMelee )
			_aiScript.SetState("StateRandomFireFallback");
		else
			_aiScript.SetState("StateThink");
	}
	
	public IEnumerator DoRandomFireFallback()
	{
		// Switches to a projectile weapon and waits half a second before aiming.
		_aiScript.PickAWeapon(Weapon.Type.kProjectile);
		
		yield return new WaitForSeconds(1f / 2f);
		RandomFiringSolution( _aiScript._myPositionF2, out _aiScript._firingDir); 
		
		// Magnitude lies in [0.8, 1.0]: a roll of 0.25 gives 0.25 × 0.2 + 0.8 = 0.85.
		_aiScript.FiringMag = UnityEngine.Random.Range(0f, 1f) * (1f - 0.8f) + 0.8f;
		_aiScript.Fire = true;
		_aiScript._firedThisTurn = true;
		EB.Debug.Log("++++ Firing randomly");
		
		yield return new WaitForSeconds(1f);
		
		_aiScript.SetState("StateThink");
	}
};
