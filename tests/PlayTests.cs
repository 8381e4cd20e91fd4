/*
 * Covers gameplay pieces built on the Farseer physics world: destructible terrain, falling simple
 * physics objects, shields, player effects and weapon proxies. The terrain tests use one 10-by-10
 * square as the only ground and probe it with downward ray casts, so every expected height is a
 * point on that square. Several tests call World.Reset rather than World.Boot and build their
 * objects by hand.
 */
using System.Collections.Generic;
using FarseerPhysics.Collision;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Terrain;
using UnityEngine;
using Xunit;

public class PlayTests
{
	static TerrainBody Ground()
	{
		// The physics world component is created before the terrain body. The body is one square
		// spanning 0 to 10 on both axes.
		new GameObject("physics").AddComponent<FSWorldComponent>();
		Vertices square = new Vertices { new FVector2(0, 0), new FVector2(10, 0), new FVector2(10, 10), new FVector2(0, 10) };
		return new TerrainBody(new List<Vertices> { square }, Misc.ComputeAABB(square));
	}

	static float GroundAt(float x)
	{
		FVector2 hit, normal;
		Fixture fixture;
		// Casts from y 20 straight down 30 units to y -10. Returns the hit height, or NaN when no
		// terrain body is struck.
		return AIHelp.GroundTerrainBody(new FVector2(x, 20), new FVector2(0, -30), out hit, out normal, out fixture, null) != null ? hit.Y : float.NaN;
	}

	static GameObject Box(float x, bool killAtFloor)
	{
		GameObject go = new GameObject("box");
		// The object stays inactive while its size and kill flag are set, so Unity runs the new
		// component's Awake only after they hold their values.
		go.SetActive(false);
		go.transform.position = new Vector3(x, 15, 0);
		SimplePhysicsObject spo = go.AddComponent<SimplePhysicsObject>();
		spo.size = new Vector2(1, 1);
		spo._killAtFloor = killAtFloor;
		go.SetActive(true);
		return go;
	}

	[Fact]
	public void BlastingAHoleInTheTerrainLowersTheGround()
	{
		World.Reset();
		TerrainBody ground = Ground();
		Assert.Equal(10f, GroundAt(5), 3);

		// A 12-sided circle of radius 3 centred at (5, 10) on the top edge lowers the surface at x
		// 5 to 7, while x 1 stays at 10. The point at y 8 is empty and the point at y 6 is solid.
		Vertices hole = PolygonTools.CreateCircle(3, 12);
		hole.Translate(new FVector2(5, 10));
		ground.Bool(hole, Misc.ComputeAABB(hole));
		// CreateBody is called after Bool and before the casts that see the hole.
		ground.CreateBody();
		Assert.Equal(7f, GroundAt(5), 2);
		Assert.Equal(10f, GroundAt(1), 3);
		Assert.False(Misc.TestPoint(new FVector2(5, 8), null));
		Assert.True(Misc.TestPoint(new FVector2(5, 6), null));

		List<Vertices> polys = ground.Polys;
		// A cut centred at (50, 50) lies outside the square. The Polys list stays the same
		// instance afterwards.
		Vertices far = PolygonTools.CreateCircle(3, 12);
		far.Translate(new FVector2(50, 50));
		ground.Bool(far, Misc.ComputeAABB(far));
		Assert.Same(polys, ground.Polys);
	}

	[Fact]
	public void SimplePhysicsObjectsLandOnTerrainOrDieBelowTheKillFloor()
	{
		World.Boot();
		Ground();
		GameObject landed = Box(5, true);
		GameObject lost = Box(20, true);
		// Only the box at x 5 gets LootZ. It comes to rest centred at 10.5, its 1-unit height on
		// ground at 10. The box at x 20, off the square, falls past the kill floor and is
		// destroyed.
		landed.SendMessage("SetZ", Misc.LootZ);
		Engine.Run(300);

		Assert.Equal(10.5f, landed.transform.position.y, 1);
		Assert.Equal(Misc.LootZ, landed.transform.position.z);
		Assert.True(lost == null);
		// No terrain remains under x 20 for a ray cast from y 100.
		Assert.False(Misc.RayCast(new FVector2(20, 100), new FVector2(0, -1000), null));
	}

	[Fact]
	public void ShieldSoaksDamageBeforeHealthUntilSpent()
	{
		World.Boot();
		new GameObject("Main Camera", typeof(Camera), typeof(CameraController)).tag = "MainCamera";
		Healthbar healthbar = ((GameObject)Object.Instantiate(World.Prefab("healthbar"))).GetComponent<Healthbar>();
		GameObject robot = new GameObject("robot");
		robot.AddComponent<ReplicationView>();
		Health health = robot.AddComponent<Health>();
		health.hitPoints = 100;
		Engine.Frame();
		Shield shield = robot.AddComponent<Shield>();
		// The shield has 50 points. While inactive it passes the full 30 damage through. Once
		// active it absorbs all 30, leaving 20 of 50, shown as 0.4 on the bar.
		shield.Initialize(50);
		shield.RegisterHealthbar(healthbar, healthbar.GetShieldProgressBar());

		Misc.HitInfo hit = new Misc.HitInfo { _damage = 30, _attackerID = 7 };
		Assert.False(shield.ApplyHit(ref hit));
		Assert.Equal(30f, hit._damage);
		shield.Activate();
		Assert.False(shield.ApplyHit(ref hit));
		Assert.Equal(0f, hit._damage);
		Assert.Equal(0.4f, healthbar.GetShieldProgressBar().sliderValue, 3);

		// A hit of 40 exceeds the 20 left, so ApplyHit returns true. The remaining 20 reaches
		// health, leaving 80, and the bar drops to 0.
		hit._damage = 40;
		Assert.True(shield.ApplyHit(ref hit));
		health.ApplyHit(hit);
		Assert.Equal(80f, health._hitPoints);
		Assert.Equal(0f, healthbar.GetShieldProgressBar().sliderValue);
		// Deactivate removes the Shield component, which is gone after the next frame.
		shield.Deactivate();
		Engine.Frame();
		Assert.Null(robot.GetComponent<Shield>());
	}

	[Fact]
	public void PlayerEffectShowsWhileAnyCauseHoldsIt()
	{
		World.Reset();
		GameObject go = new GameObject("Player_1");
		go.SetActive(false);
		new GameObject("head").transform.parent = go.transform;
		PlayerEffects effects = go.AddComponent<PlayerEffects>();
		effects._effects = new[]
		{
			new PlayerEffects.Effect { _type = PlayerEffects.Type.kFire, _prefab = new GameObject("fire"), _bone = "head" },
			new PlayerEffects.Effect { _type = PlayerEffects.Type.kPoison, _prefab = new GameObject("poison") },
		};
		// Fire is added before AttachEffects and is still shown once the effects are instanced.
		// Its instance is parented under the bone named head.
		effects.AddEffect(PlayerEffects.Type.kFire);
		effects.AttachEffects(go.AddComponent<Player>());
		GameObject fire = effects._effects[0]._instance, poison = effects._effects[1]._instance;
		Assert.Equal("head", fire.transform.parent.name);
		Assert.True(fire.activeSelf);
		Assert.False(poison.activeSelf);

		// Each effect counts its causes. Two adds need two removes to hide fire, an extra remove
		// does not leave a debt, and a single add shows it again.
		effects.AddEffect(PlayerEffects.Type.kFire);
		effects.RemoveEffect(PlayerEffects.Type.kFire);
		Assert.True(fire.activeSelf);
		effects.RemoveEffect(PlayerEffects.Type.kFire);
		effects.RemoveEffect(PlayerEffects.Type.kFire);
		Assert.False(fire.activeSelf);
		effects.AddEffect(PlayerEffects.Type.kFire);
		Assert.True(fire.activeSelf);
		// Adding kNone leaves poison hidden.
		effects.AddEffect(PlayerEffects.Type.kNone);
		Assert.False(poison.activeSelf);
	}

	[Fact]
	public void WeaponTypeFollowsItsPrefabAndItsProxyIsHeldWhileAiming()
	{
		World.Reset();
		// Builds a weapon whose inactive prefab carries the given component. After Init, the
		// weapon's type matches that component.
		Weapon Make(System.Type fires)
		{
			GameObject prefab = new GameObject("prefab");
			prefab.SetActive(false);
			prefab.AddComponent(fires);
			Weapon w = new GameObject("weapon").AddComponent<Weapon>();
			w.weaponPrefab = prefab;
			w.Init();
			return w;
		}
		Assert.Equal(Weapon.Type.kMelee, Make(typeof(MeleeWeapon))._eType);
		Assert.Equal(Weapon.Type.kBeam, Make(typeof(BeamWeapon))._eType);
		Assert.Equal(Weapon.Type.kCarpetBomb, Make(typeof(CarpetBomb))._eType);
		Weapon rocket = Make(typeof(RangeWeapon));
		Assert.Equal(Weapon.Type.kProjectile, rocket._eType);
		Assert.Equal(InventoryItem.Category.Weapon, rocket.ItemCategory);
		// GravityScale is read from the prefab's RangeWeapon, so a change there shows at once.
		rocket.weaponPrefab.GetComponent<RangeWeapon>()._gravityScale = 0.5f;
		Assert.Equal(0.5f, rocket.GravityScale);

		UnityEngine.Transform bone = new GameObject("gun_flash").transform;
		rocket._proxyPrefab = new GameObject("rocket_in_hand");
		// Aiming parents the proxy to the bone and hiding deactivates it. Aiming again reuses and
		// reactivates the same instance. DestroyProjectileProxy clears the field and leaves the
		// bone with no children.
		rocket.OnBeginAim(bone);
		GameObject proxy = rocket._currentProxy;
		Assert.Same(bone, proxy.transform.parent);
		rocket.ShowProjectile(bone, false);
		Assert.False(proxy.activeSelf);
		rocket.OnBeginAim(bone);
		Assert.Same(proxy, rocket._currentProxy);
		Assert.True(proxy.activeSelf);
		rocket.DestroyProjectileProxy(bone);
		Assert.Null(rocket._currentProxy);
		Assert.Equal(0, bone.childCount);
	}
}
