/*
 * Lazily created singleton holding a list of RangeWeapon projectiles that callers add and remove;
 * CleanUp empties the whole list at once.
 */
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

	private List<RangeWeapon> _projectiles = new List<RangeWeapon>();

	public void RegisterProjectile(RangeWeapon projectile)
	{
		// No duplicate check; a projectile registered twice needs two unregisters, because
		// List.Remove drops only the first match.
		_projectiles.Add(projectile);
	}

	public void UnregisterProjectile(RangeWeapon projectile)
	{
		_projectiles.Remove(projectile);
	}

	public void CleanUp()
	{
		_projectiles.Clear();
	}
}
