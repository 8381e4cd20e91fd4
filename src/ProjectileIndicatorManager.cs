using System.Collections.Generic;

// Keeps the projectiles in flight, for the indicators that point at them.
public class ProjectileIndicatorManager
{
	private static ProjectileIndicatorManager _instance;
	public static ProjectileIndicatorManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new ProjectileIndicatorManager();
			}
			return _instance;
		}
	}

	public List<RangeWeapon> Projectiles = new List<RangeWeapon>();

	public void RegisterProjectile(RangeWeapon projectile)
	{
		Projectiles.Add(projectile);
	}

	public void UnregisterProjectile(RangeWeapon projectile)
	{
		Projectiles.Remove(projectile);
	}

	public void CleanUp()
	{
		Projectiles.Clear();
	}
}
