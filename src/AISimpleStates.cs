/*
 * Drives a bot's turn as a set of coroutine states that an AISimple controller runs and switches
 * between by name. CreateStates registers each name with its coroutine, and each coroutine
 * decides, writes aim, target, power or path data into the shared controller, then calls SetState
 * to hand over to the next state. DoThink is the hub: it picks melee, crate hunting, a
 * destructible object, a weapon-specific firing solution or hiding, and nearly every state returns
 * there after acting. FollowPath runs separately each fixed step, turning the current navigation
 * path into left, right and jump flags, so the move states only build paths and wait.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

using UnityEngine;

public class AISimpleStates : MonoBehaviour {
	/// <summary>
	/// Shared controller holding the bot's player, arsenal, path, aim and per-turn flags that every
	/// coroutine here reads and writes.
	/// </summary>
	public AISimple _aiScript;
	/// <summary>
	/// Read only by DoFire, to build the name of the beam effect object it waits on.
	/// </summary>
	public int _currentWeaponIndex=0;
    #region unityfunctions

	/// <summary>
	/// Each entry pairs a state name with the name of a coroutine on this component. The names
	/// given to SetState in this class are among these first strings. Note that
	/// StateCarpetBombFiringSoulution runs DoAirstrike.
	/// </summary>
	public void CreateStates()
	{
		_aiScript.AddState("StateAttackMove", "DoAttackMove", this);
		_aiScript.AddState("StateHideMove", "DoHideMove"  , this);
		_aiScript.AddState("StateHappyJumpBot", "DoHappyJumpBot"  , this);
		
		_aiScript.AddState("StateProjectileFiringSolution", "DoProjectileFiringSolution", this);

		_aiScript.AddState("StateThink", "DoThink", this);

		_aiScript.AddState("StateFire", "DoFire", this);
		
		_aiScript.AddState("StateMelee", "DoMelee", this);
		
		_aiScript.AddState("StateTeleport", "DoTeleport", this);
        
        _aiScript.AddState("StatePretendThink", "DoPretendThink", this);
        _aiScript.AddState("StateRandomFireFallback", "DoRandomFireFallback", this);
       
    	_aiScript.AddState("StateCarpetBombFiringSoulution", "DoAirstrike", this);
		
		_aiScript.AddState("StateLaserSolution", "DoLaserFiringSolution", this);

		_aiScript.AddState("StateGoAfterCrate", "DoGoAfterCrate", this);

		_aiScript.AddState("StateShootDestructableObject", "DoDestructableObjectSolution", this);
		
		_aiScript.AddState("StateBotOnTopOfMe", "DoBotOnTopOfMe", this);
					
		_aiScript.AddState("StateNothing", "DoNothing", this);
	}
    
    
    public IEnumerator DoPretendThink()
    {
        yield return new WaitForSeconds(3f);
        
        _aiScript.SetState("StateThink");
    }
    
    
    
	/// <summary>
	/// The loop body ends in yield break on every path, so each entry into this state makes a
	/// single decision.
	/// </summary>
	public IEnumerator DoThink() {
	while (true)
	{
		_aiScript._targetPlayer = null;
		
if(_aiScript.BotOnTopOfMe())
{
	_aiScript.SetState("StateBotOnTopOfMe");
	yield break;	
}
	
		//Get new weapons
		if(_aiScript._p.CurrentWeapon._eType != Weapon.Type.kMelee && !_aiScript.MeleeCanAtack()
			|| 
			(!_aiScript._firedThisTurn && _aiScript._weaponSwitchesThisTurn <= 2 || _aiScript._p.CurrentWeapon.FriendlyName=="Teleport Grenade"))
		{
	         _aiScript._weaponSwitchesThisTurn++;
	         StartCoroutine(_aiScript.GetNewWeaponFromArsenal());
        }
	//Prioritize melee. Don't switch if already in a melee solution. Melee damage is too high to overlook
		else if(_aiScript.MeleeCanAtack() && !_aiScript._firedThisTurn)
		{
				_aiScript.SetState("StateMelee");
			yield break;
		}

		
		// Gives the weapon-switch coroutine started above time to run before the weapon checks
		// below.
		yield return new WaitForSeconds(0.5f);
		
		//Go after crates
		if(_aiScript.GetNearestCrate(out _aiScript._CrateTargetPos) && _aiScript._GoAfterCrateAttempts!=5)
		{
		 _aiScript._GoAfterCrateAttempts++;
	     _aiScript.SetState("StateGoAfterCrate");
		}
		else
		{
			//Destructable Object??
			int chance = UnityEngine.Random.Range(0,2);
			if(chance == 0 && !_aiScript._firedThisTurn && (AISimple._destructablePhysicsObjects.Count > 0) && _aiScript._p.CurrentWeapon.FriendlyName!="Teleport Grenade")
			{
				_aiScript.SetState("StateShootDestructableObject");
				yield break;		
			}
			//Issue firing solution
			else if(_aiScript.CanFire() && _aiScript._p.CurrentWeapon.FriendlyName!="Teleport Grenade" && !_aiScript._firedThisTurn)
			{
				_aiScript.SetState(_aiScript._currentWeaponFiringState());
			}
			//If all else fails. Go hide
			else
			{
				_aiScript.SetState("StateHideMove");
			}
		}
		yield break;
	}

}

	
	/// <summary>
	/// Runs every fixed step. Move flags are cleared first, so the bot stands still unless a path
	/// step sets them again this frame.
	/// </summary>
	public IEnumerator FollowPath()
	{
		while (true)
		{
			//Follow Existing Path
			bool currLeft = _aiScript._goLeft;
			bool currRight = _aiScript._goRight;
			
			_aiScript._goLeft = false;
			_aiScript._goRight = false;
			_aiScript._jump = false;
	
			_aiScript._stuckTimer.Update();
			// Cell row of the bot, truncated. For example, Y 3.7 with a cell size of 1 gives row
			// 3, compared below with the next node's row.
			int residentCellY = (int)(_aiScript._p.Position().Y / Navigation.Node.CellSize);	
			if(!_aiScript.Paused)
			{
				if(!_aiScript.TooClose() || _aiScript.IsCurrent("StateHideMove"))
				{
					if(!ReferenceEquals(_aiScript._path,null))
					{
						AIHelp.PathMoveInstruction pmi;
						AIHelp.PathMoveStatus ePathStatus;
						_aiScript.NavPath = AIHelp.PathMove(_aiScript._p.Position(), _aiScript.NavPath, out pmi, _aiScript._p.Grounded, out ePathStatus);
						// Checked again because PathMove may have replaced or emptied the path.
						if(!ReferenceEquals(_aiScript._path,null))
						{
							Navigation.Node next = _aiScript._path.Next;
							switch(ePathStatus)
							{
								case AIHelp.PathMoveStatus.kOK:
									//Jump Support
									if(pmi.jump && !ReferenceEquals(_aiScript._path.Next,null))
									{
										// Jumps only toward a next node within the horizontal jump
										// reach.
										if(Mathf.Abs(_aiScript._myPositionF2.X - _aiScript._path.Next.Position.X) < Navigation.JumpHorizontalMax)
											_aiScript._jump = pmi.jump;
									}
									// While falling, the previous frame's direction is kept so the
									// bot keeps drifting. A direction into a wall it is touching
									// is dropped instead.
									if(pmi.fall)
									{
										if(_aiScript._hitR)
										{
											//Hit Wall-->Guide Back on path...
											if(pmi.right)	
												pmi.right = false;
										}
										else
											pmi.right |= currRight;
										if(_aiScript._hitL)
										{
											//Hit Wall-->Guide back to path...
											if(pmi.left)	
												pmi.left = false;
										}
										else
											pmi.left |= currLeft;
									
									}
									//Rough jump over a ledge when against a wall
									if((pmi.right && _aiScript._hitR) || (pmi.left && _aiScript._hitL))
									{
										// Against a wall, a jump is forced when the next node sits
										// in a higher-numbered row than the bot's cell.
										if(!ReferenceEquals(next,null) && next._y > residentCellY)
											_aiScript._jump = true;
									}
									
									//Stop Jump support
									
									_aiScript._goLeft = pmi.left;
									_aiScript._goRight = pmi.right;		
								break;
								case AIHelp.PathMoveStatus.kPathLost:
								{
									//If lost. Go to Target Point
									if(!_aiScript.TooClose())
									{	
										Navigation.PathingResult eRes;
										// When the path is lost, it repaths to the stored target
										// point and processes the new path for the following
										// steps. Any other status leaves the flags cleared.
										_aiScript.NavPath = LevelData.Instance.Path(_aiScript._p.Position(), _aiScript._targetPositionF2, out eRes);
										AIHelp.PathProcess(_aiScript.NavPath);
									}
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
	

	public IEnumerator DoProjectileFiringSolution()
	{
		while (true)
		{
			_aiScript._aiming=true;
			float power = 0.0f;
			float theta;
			
			// BestFiringTarget returns the angle and launch power through out parameters.
			// Inaccuracy is added to the angle only, and the direction is the unit vector (cos θ,
			// sin θ).
			_aiScript._targetPlayer = _aiScript.BestFiringTarget(_aiScript._myPositionF2, out theta,out power);
			bool bestTargetIsAlive = _aiScript._targetPlayer != null && !_aiScript._targetPlayer.IsDead();
			if(bestTargetIsAlive)
			{
				theta = _aiScript.AddInnacuracyForShot(theta);
				_aiScript._firingDir.x = Mathf.Cos(theta);
				_aiScript._firingDir.y = Mathf.Sin(theta);
				_aiScript.FiringMag = power;
				_aiScript.SetState("StateFire");
			}
			else
			{
				_aiScript.SetState("StateAttackMove");
				_aiScript._aiming=false;
			}

			yield break;
		}
	}
	public IEnumerator DoMelee()
	{
		_aiScript._aiming=true;
		_aiScript._targetPlayer = _aiScript.ClosestTarget();
		if(_aiScript.MeleeCanAtack())
		{
			float theta;
			// FiringMag is not set here, so the melee strike uses whatever magnitude was last
			// stored. The path is cleared so the bot stops before striking.
			Microsoft.Xna.Framework.FVector2 posFinalTarget = _aiScript.TargetingPosition(_aiScript._targetPlayer);
			AIHelp.MeleeSolution(out theta, _aiScript._myPositionF2, posFinalTarget);
		
			_aiScript._firingDir.x = Mathf.Cos(theta);
			_aiScript._firingDir.y = Mathf.Sin(theta);
			_aiScript.NavPath = null;
			_aiScript.SetState("StateFire");
			yield break;
		}
		else
		{
			_aiScript.SetState("StateAttackMove");
			_aiScript._aiming=false;
			yield break;
		}
	}
	public IEnumerator DoAirstrike()
	{
		_aiScript._targetPlayer = _aiScript.RandomTarget();
		_aiScript._aiming=true;
		float theta;
		// On failure the bot moves to attack instead of firing.
		if(AIHelp.AirstrikeSolution(out theta, _aiScript._myPositionF2, _aiScript.TargetingPosition(_aiScript._targetPlayer), _aiScript._p.MyBody))
		{
			theta = _aiScript.AddInnacuracyForShot(theta);
			_aiScript._firingDir.x = Mathf.Cos(theta);
			_aiScript._firingDir.y = Mathf.Sin(theta);
			
			_aiScript.SetState("StateFire");
		}
		else
		{
			_aiScript.SetState("StateAttackMove");
			_aiScript._aiming=false;
		}
		yield break;
	}

	public IEnumerator DoLaserFiringSolution()
	{
		_aiScript._targetPlayer = _aiScript.RandomTarget();
		_aiScript._aiming=true;
		float theta;
		if(AIHelp.LaserSolution(out theta, _aiScript._myPositionF2, _aiScript.TargetingPosition(_aiScript._targetPlayer)))
		{
			theta = _aiScript.AddInnacuracyForShot(theta);
			_aiScript._firingDir.x = Mathf.Cos(theta);
			_aiScript._firingDir.y = Mathf.Sin(theta);
			// Clears the jump flag so the bot doesn't jump as the laser fires.
			_aiScript._jump = false;
			_aiScript.SetState("StateFire");
			yield break;
		}
		else
		{
			_aiScript.SetState("StateAttackMove");
			_aiScript._aiming=false;
		}
		yield break;
	}
	
	public IEnumerator DoDestructableObjectSolution()
	{
		_aiScript._aiming = true;
		float theta=0.0f;
		float power=0.0f;
		// Unlike the player-target solutions, no inaccuracy is added here. On failure it goes back
		// to DoThink, which rolls again.
		if(_aiScript.CanShootDestructableObject(out theta,out power))
		{
			_aiScript._firingDir.x = Mathf.Cos(theta);
			_aiScript._firingDir.y = Mathf.Sin(theta);
			_aiScript.FiringMag = power;
			_aiScript.SetState("StateFire");
		}
		else
		{
			 _aiScript.SetState("StateThink");
		}
		yield break;
	}
	
	public IEnumerator DoHappyJumpBot()
	{
		while (true)
		{
			// FollowPath clears _jump on each fixed step it runs, so while it runs this gives a
			// short jump every two seconds.
			_aiScript._jump = true;
			yield return new WaitForSeconds(2.0f);
		}
	}
	
	/// <summary>
	/// Idle state that keeps a coroutine alive without acting.
	/// </summary>
	public IEnumerator DoNothing()
	{
		while (true)
		{
			yield return new WaitForSeconds(1.0f);
		}
	}
	
	public IEnumerator DoAttackMove()
	{
		_aiScript.NavPath = null;
		while (true)
		{
			if(!_aiScript.TooClose() && _aiScript._p.Grounded)
			{
				// If no move target is found, the previously stored target position is reused.
				Player p = _aiScript.BestMoveTarget(_aiScript._myPositionF2);
				if(p!=null)
					_aiScript._targetPositionF2 = _aiScript.TargetingPosition(p);
				Navigation.PathingResult eRes;
				_aiScript.NavPath = LevelData.Instance.Path(_aiScript._p.Position(), _aiScript._targetPositionF2, out eRes);
		
				if(!ReferenceEquals(_aiScript.NavPath,null))
				{
					AIHelp.PathProcess(_aiScript.NavPath);

					// FollowPath moves the bot along the processed path during these six seconds
					// before the next decision.
					yield return new WaitForSeconds(6.0f);
					_aiScript.SetState("StateThink");
					yield break;	
				}
			}
			_aiScript.SetState("StateHideMove");
			yield break;	
		}
	}
	
	
	public IEnumerator DoHideMove()
	{
		_aiScript.NavPath = null;
		while (true)
		{
			
			Microsoft.Xna.Framework.FVector2 hidePos;
			if(_aiScript.DetermineHidingPlace(out hidePos))
			{
				yield return new WaitForSeconds(0.5f);
				Navigation.PathingResult eRes;					
				_aiScript.NavPath = LevelData.Instance.Path(_aiScript._p.Position(), hidePos, out eRes);
				if(!ReferenceEquals(_aiScript.NavPath,null))
				{
					int secondsPassed = 0;
					
					// Limits the path to 10 nodes, then waits in one-second steps. The wait ends
					// after six seconds, or sooner once NavPath becomes null.
					Navigation.Node.LimitTo(_aiScript.NavPath, 10);
					AIHelp.PathProcess(_aiScript.NavPath);
				
					while(secondsPassed < 6f)
					{
						yield return new WaitForSeconds(1);
						secondsPassed++;
						if(ReferenceEquals(_aiScript.NavPath,null))
							break;
					}
					_aiScript.SetState("StateThink");
		
					yield break;
				}
			}
			// Reached when no hiding place or path was found. Teleport is tried next.
			yield return new WaitForSeconds(1.0f);

			_aiScript.SetState("StateTeleport");
			yield break;	
		}
	
	}
	public IEnumerator DoGoAfterCrate()
	{
		//Store number of crates on scene
		while (true)
		{
			// The crate count is stored so the wait below ends as soon as any crate leaves or
			// joins the scene. For example, a count of 3 dropping to 2 ends the wait.
			int crates = CrateManager.Instance._cratesInScene.Count;
			int secondsPassed = 0;
			Navigation.PathingResult eRes;					
			_aiScript.NavPath = LevelData.Instance.Path(_aiScript._p.Position(), _aiScript._CrateTargetPos, out eRes);
			if(!ReferenceEquals(_aiScript.NavPath,null))
			{
				AIHelp.PathProcess(_aiScript.NavPath);

				do
				{
					// Checked before each wait, so the loop also ends when the path is gone or
					// after six one-second waits.
					if(ReferenceEquals(_aiScript.NavPath,null) || secondsPassed == 6)
						break;
					
					yield return new WaitForSeconds(1);
					secondsPassed++;
					
				}while(crates == CrateManager.Instance._cratesInScene.Count);
					
				_aiScript.SetState("StateThink");
				
				yield break;
			}
			_aiScript.SetState("StateHideMove");
			yield break;
		}

	}
	

	public IEnumerator DoFire()
	{
		while (true)
		{
			// Half-second pause before the shot, then the controller's Fire flag triggers it.
			yield return new WaitForSeconds(0.5f);			
			_aiScript.Fire=true;
			_aiScript._firedThisTurn=true;	

			if(_aiScript._p.CurrentWeapon._eType == Weapon.Type.kBeam)
			{
				yield return new WaitForSeconds(0.2f);
				string effectName  = Arsenal.WeaponAt(_currentWeaponIndex).spriteName+"(Clone)";
				// Unity names instantiated copies with a (Clone) suffix. Unity's overloaded !=
				// treats a destroyed object as null, so the wait ends when the effect is
				// destroyed. The bot is held in place each frame until then.
				GameObject obj =GameObject.Find(effectName);
				while(obj!=null)
				{
					_aiScript.NavPath = null;
					yield return new WaitForEndOfFrame();
				}
			}
			else if(_aiScript._p.CurrentWeapon._eType == Weapon.Type.kMelee)
			{
				yield return new WaitForSeconds(0.2f);
				string[] meleeAnims = new string[]{"bot_hack_fast","bot_stab", "bot_hack", "bot_chainsaw"};
				// Holds the bot still until none of these melee animations is playing.
				while(_aiScript._p.IsPlayingOneOfTheseAnims(meleeAnims))
				{
					_aiScript.NavPath = null;
					yield return new WaitForEndOfFrame();
				}
			}
		
			
			
			//Need to decrement weapon count
			_aiScript._myArsenal[_aiScript._curWeaponType]._ammo[_aiScript._curWeaponIndexPos]--;
			_aiScript.RemoveEmptyWeapons();
			
			_aiScript._aiming=false;
			yield return new WaitForSeconds(1.0f);
			_aiScript.SetState("StateThink");
			yield break;
		}
	}
	
	
	/// <summary>
	/// _startDir is (1, 0), horizontal. _endDir is about (0.09, 0.996), near vertical. On the right
	/// half of the level both are mirrored to point left. Six slerp fractions, 0, 0.2 … 1.0, sweep
	/// from near vertical to horizontal. For example, 0.4 gives about 0.09 + 0.4 × 1.48 ≈ 0.68 rad
	/// from vertical. The first direction whose 25-unit cast returns false is used. Otherwise the
	/// result is up and false.
	/// </summary>
	public bool TeleportSolution(Microsoft.Xna.Framework.FVector2 pos, out Vector3 dir)
	{
		const float minAngle = 0.09f;
		const int steps = 6;
		const float step = 0.2f;
		Vector3 _startDir = new Vector3(Mathf.Sin(Mathf.PI/2.0f), Mathf.Cos(Mathf.PI/2.0f), 0);
		Vector3 _endDir = new Vector3(Mathf.Sin(minAngle), Mathf.Cos(minAngle), 0);
		if(pos.X > LevelData.Instance.GameplayWidth * 0.5f)
		{
			_startDir.x = -_startDir.x;
			_endDir.x = -_endDir.x;	
		}
		float pct = 0.0f;
		for(int i = 0; i < steps; ++i)
		{
			Vector3 vd = Vector3.Slerp(_endDir, _startDir, pct);
			Microsoft.Xna.Framework.FVector2 d = new Microsoft.Xna.Framework.FVector2(vd.x, vd.y);
			if(!Misc.RayCast(pos, d * 25f, _aiScript._p.MyBody))
			{
				dir = FSHelper.FVector2ToVector3(d);
				return true;
			}
			
			pct += step;
		}
		dir = Vector3.up;
		return false;
	}
	
	/// <summary>
	/// Same sweep as TeleportSolution with a 5-unit cast. dir is preset to up, so it stays up when
	/// every direction is rejected.
	/// </summary>
	public void RandomFiringSolution(Microsoft.Xna.Framework.FVector2 pos, out Vector3 dir)
	{
		const float minAngle = 0.09f;
		const int steps = 6;
		const float step = 0.2f;
		Vector3 _startDir = new Vector3(Mathf.Sin(Mathf.PI/2.0f), Mathf.Cos(Mathf.PI/2.0f), 0);
		Vector3 _endDir = new Vector3(Mathf.Sin(minAngle), Mathf.Cos(minAngle), 0);
		if(pos.X > LevelData.Instance.GameplayWidth * 0.5f)
		{
			_startDir.x = -_startDir.x;
			_endDir.x = -_endDir.x;	
		}
		float pct = 0.0f;
		dir = Vector3.up;
		for(int i = 0; i < steps; ++i)
		{
			Vector3 vd = Vector3.Slerp(_endDir, _startDir, pct);
			Microsoft.Xna.Framework.FVector2 d = new Microsoft.Xna.Framework.FVector2(vd.x, vd.y);
			
			if(!Misc.RayCast(pos, d * 5f, _aiScript._p.MyBody))
			{
				dir = FSHelper.FVector2ToVector3(d);
				return ;
			}
			
			pct += step;
		}
	}
	

	public IEnumerator DoTeleport()
	{
		bool localTeleport = false;
		if(_aiScript.PickTeleport())
		{
			if(TeleportSolution(_aiScript._myPositionF2, out _aiScript._firingDir))
			{
	 			_aiScript._aiming = true;
				yield return new WaitForSeconds(0.5f);
				
				// Power is drawn from 0.7 to 0.8.
				_aiScript.FiringMag = UnityEngine.Random.Range(0.0f, 1.0f) * 0.1f + 0.7f;
				_aiScript.Fire = true;
				_aiScript.Teleported = true;
			
				yield return new WaitForSeconds(2.0f);
				localTeleport = true;
			}
			
		}
		// Falls back to a random shot only if no teleport was thrown and nothing has been fired
		// this turn.
		if(!localTeleport && !_aiScript._firedThisTurn) {
			_aiScript.SetState("StateRandomFireFallback");
		} else {
			_aiScript.SetState("StateThink");
		}
		yield break;	
	}
	
	public IEnumerator DoRandomFireFallback()
	{
		
		_aiScript.PickAWeapon(Weapon.Type.kProjectile);
		
		yield return new WaitForSeconds(0.5f);
		
		RandomFiringSolution(_aiScript._myPositionF2, out _aiScript._firingDir);
		
		// Power is drawn from 0.8 to 1.0. The shot counts as this turn's firing.
		_aiScript.FiringMag = UnityEngine.Random.Range(0.0f, 1.0f) * 0.2f + 0.8f;
		_aiScript.Fire = true;
		_aiScript._firedThisTurn=true;	
		
		EB.Debug.Log("++++ Firing randomly");
		yield return new WaitForSeconds(1.0f);
		
		_aiScript.SetState("StateThink");
		yield break;	
	}
	
	public IEnumerator DoBotOnTopOfMe()
	{
		
		if(_aiScript._p.CurrentWeapon._eType != Weapon.Type.kMelee)
		{
			// The first choice is to switch to a melee weapon if one is held and nothing has been
			// fired this turn.
			if(_aiScript._myArsenal[(int)Weapon.Type.kMelee]._weaponIndices.Count>0 && !_aiScript._firedThisTurn)
			{
				Debug.LogWarning("MENSAJE ERALMENTE LARGO Y EN MAYUSCULAS PARA SI LO VEA CUANDO SALGA:  2qrop@fsdio");
				_aiScript.PickAWeapon(Weapon.Type.kMelee);
				yield return new WaitForSeconds(0.3f);
				_aiScript.SetState("StateMelee");
				yield break;	
			}
			else if(_aiScript._p.CurrentWeapon._eType != Weapon.Type.kCarpetBomb)
			{
				// On the first entry the bot hides to try to shake the other bot off and sets the
				// flag. On a later entry it strikes with the melee angle at power 0.
				if(_aiScript._triedToshakePlayerOff && !_aiScript._firedThisTurn)
				{
					_aiScript._aiming = true;
					float theta=0.0f;
					float power=0.0f;
					AIHelp.MeleeSolution(out theta, _aiScript._myPositionF2, _aiScript.TargetingPosition(_aiScript._targetPlayer));
					
					_aiScript._firingDir.x = Mathf.Cos(theta);
					_aiScript._firingDir.y = Mathf.Sin(theta);
					_aiScript.FiringMag = power;
					
					_aiScript.SetState("StateFire");
					yield break;	
				}
				else
				{
					_aiScript._triedToshakePlayerOff = true;
					_aiScript.SetState("StateHideMove");
					yield break;	
				}
			}
		}
		else if(_aiScript._p.CurrentWeapon._eType != Weapon.Type.kCarpetBomb)
		{
			if(_aiScript._triedToshakePlayerOff && !_aiScript._firedThisTurn)
			{
				_aiScript._aiming = true;
				float theta=0.0f;
				float power=0.0f;
				AIHelp.MeleeSolution(out theta, _aiScript._myPositionF2, _aiScript.TargetingPosition(_aiScript._targetPlayer));
				
				_aiScript._firingDir.x = Mathf.Cos(theta);
				_aiScript._firingDir.y = Mathf.Sin(theta);
				_aiScript.FiringMag = power;
				
				_aiScript.SetState("StateFire");
				yield break;	
			}
			else
			{
				_aiScript._triedToshakePlayerOff = true;
				_aiScript.SetState("StateHideMove");
				yield break;	
			}	
		}
		// Reached when the bot holds the carpet bomb and did not switch to melee.
		_aiScript.SetState("StateThink");
		yield break;	

	}

	#endregion
}
