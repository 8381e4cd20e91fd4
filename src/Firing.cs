/*
 * Fires ranged projectiles for a player. FireSingle orients one projectile, builds its physics
 * body and either launches it with a power or releases it at an angle. FireMulti runs a coroutine
 * that hands up to eight projectiles to FireSingle, fanned across an arc or spaced in time, then
 * calls owner.FinishedFiring.
 */
using UnityEngine;
using System.Collections;
public class Firing : MonoBehaviour
{
	static public Firing Instance { get; private set; }
	public void Awake () 
	{
		// Each Awake overwrites Instance, so callers reach whichever Firing woke last.
		Instance = this;
	}
	public void FireSingle( RangeWeapon projectile, Vector3 direction, Player owner, float power, Transform parent, FarseerPhysics.Dynamics.Category eCCat, bool place, string fireAnim)
	{
		owner.PlayAnim( fireAnim);
		projectile.transform.rotation = Quaternion.LookRotation(direction);
		ParticleSystem muzzle = projectile.GetComponentInChildren<ParticleSystem>();
		if( muzzle != null)
		{
			muzzle.Play();
		}
		RangeWeapon newBullet = projectile.GetComponent<RangeWeapon>();
		if( newBullet != null)
		{
			if( parent != null && Misc.IsSlow() == false)
				newBullet.CreateMuzzleFlash( parent );
			newBullet.CreateBody();
			FarseerPhysics.Dynamics.Body body = newBullet.MyBody;
			body.CollisionCategories = eCCat;
			if( place == true)
			{
				// A leftward direction is flipped so the release angle from Atan2 stays within -90
				// to 90 degrees; for example (-1, 1) becomes (1, -1), giving -45 degrees.
				if( direction.x < 0)
					direction*=-1f;
				newBullet.Release(owner, Mathf.Atan2( direction.y, direction.x));
			}
			else
				newBullet.Launch(power, owner);
		}
	}
	public void FireMulti( RangeWeapon[] projectiles, Vector3 direction, Player owner, float power, Transform parent, FarseerPhysics.Dynamics.Category eCCat)
	{
		StartCoroutine(DoFireMulti(projectiles, direction, owner, power, parent, eCCat));
	}
	public  IEnumerator DoFireMulti( RangeWeapon[] projectiles, Vector3 direction, Player owner, float power, Transform parent, FarseerPhysics.Dynamics.Category eCCat)
	{
		RangeWeapon rangeWeaponTemplate = projectiles[0].GetComponent<RangeWeapon>();
		
		int shots = Mathf.Clamp(rangeWeaponTemplate._shotCount,1,8);	 //max of 8 bullets
		// Intervals under 0.1 seconds count as a spread shot, and only a spread shot may have a
		// non-zero arc.
		bool spreadShot = rangeWeaponTemplate._shotInterval < 0.1f;
		float firingArc = Mathf.Clamp(rangeWeaponTemplate._firingArc,0.0f,spreadShot ? 90.0f :0);	// max 90deg for spread shot
		
		Vector3 dir0 = Quaternion.AngleAxis(firingArc*0.5f, Vector3.forward) * direction;
		Vector3 dir1 = Quaternion.AngleAxis(-firingArc*0.5f, Vector3.forward) * direction;
		
		// With three shots and a 60 degree arc, t takes 0, 0.5 and 1, so the shots go at +30, 0
		// and -30 degrees from direction; a single shot uses t = 0.
		float dt = 1f/(shots-1);
		float t = 0;
		for( int i=0;i<shots;i++)
		{
			// A null entry skips both the t step and the wait, so the next projectile takes that
			// angle and fires at once.
			if( projectiles[i] == null) 
				continue;
			if( i>0 && projectiles[i]._shotInterval > 0.1f) 
			{
				projectiles[i].gameObject.SetActive(true);
			}
			
			if(spreadShot)
			{
				FireSingle( projectiles[i], Vector3.Slerp(dir0,dir1,t), owner, power, parent, eCCat, false, "bot_shoot");
			}
			else
			{	
				// AimingDir is read at each shot, so timed shots follow the owner's aim between
				// intervals.
				FireSingle( projectiles[i], owner.AimingDir, owner, power, parent, eCCat, false, "bot_shoot");
			}
			
			t+=dt;
			yield return new WaitForSeconds(rangeWeaponTemplate._shotInterval);
		}
		owner.FinishedFiring();	 
	}  
}
