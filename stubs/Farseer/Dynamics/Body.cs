// Stand-in for Farseer's Body: position, rotation, velocity, fixtures, user data and contact events; the World moves it.
using System;
using System.Collections.Generic;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
	public class Body : IDisposable
	{
		internal World World;
		public List<Fixture> FixtureList = new List<Fixture>();
		/// <summary>
		/// These are plain fields here. In Farseer, setting Position runs SetTransform and moves
		/// the fixtures' broad-phase boxes, and a velocity set on a static body is ignored; here
		/// nothing runs on assignment.
		/// </summary>
		public FVector2 Position, LinearVelocity;
		internal FVector2 Force;
		public float Rotation, AngularVelocity, LinearDamping, GravityScale = 1f;
		public BodyType BodyType;
		/// <summary>
		/// In Farseer, turning Enabled off destroys the body's proxies and contacts; here it is a
		/// plain flag.
		/// </summary>
		public bool Enabled = true, IgnoreGravity, FixedRotation, SleepingAllowed = true, IsBullet;
		public short CollisionGroup;
		public object UserData;
		public string UserTag;
		public ContactEdge ContactList;
		public event OnCollisionEventHandler OnCollision;
		internal List<Body> Ignored = new List<Body>();

		public Body(World world)
		{
			World = world;
			world.BodyList.Add(this);
		}

		internal Transform Xf { get { return new Transform(Position, Rotation); } }
		// Only dynamic bodies respond to forces; one without mass counts as mass 1.
		internal float InvMass { get { return BodyType == BodyType.Dynamic ? 1f / (Mass > 0f ? Mass : 1f) : 0f; } }

		public float Mass;

		public Category CollisionCategories { set { foreach (Fixture f in FixtureList) f.CollisionCategories = value; } }
		public Category CollidesWith { set { foreach (Fixture f in FixtureList) f.CollidesWith = value; } }
		public float Restitution { set { foreach (Fixture f in FixtureList) f.Restitution = value; } }
		public float Friction
		{
			get { return FixtureList[0].Friction; }
			set { foreach (Fixture f in FixtureList) f.Friction = value; }
		}

		public Fixture CreateFixture(Shape shape)
		{
			Fixture f = new Fixture(this, shape);
			FixtureList.Add(f);
			Mass += shape.Density * shape.Area;
			return f;
		}

		public void SetTransform(FVector2 position, float rotation)
		{
			Position = position;
			Rotation = rotation;
		}

		public void GetTransform(out Transform xf)
		{
			xf = Xf;
		}

		public void ApplyForce(FVector2 force)
		{
			Force += force;
		}

		public void ApplyLinearImpulse(FVector2 impulse)
		{
			LinearVelocity += impulse * InvMass;
		}

		public void ResetDynamics()
		{
			LinearVelocity = FVector2.Zero;
			AngularVelocity = 0f;
			Force = FVector2.Zero;
		}

		public void IgnoreCollisionWith(Body other)
		{
			Ignored.Add(other);
			other.Ignored.Add(this);
		}

		public void RestoreCollisionWith(Body other)
		{
			Ignored.Remove(other);
			other.Ignored.Remove(this);
		}

		public void Dispose()
		{
			if (World != null) World.RemoveBody(this);
		}

		internal bool FireCollision(Fixture mine, Fixture other, Contact c)
		{
			bool ok = true;
			if (mine.OnCollision != null) ok &= mine.OnCollision(mine, other, c);
			if (OnCollision != null) ok &= OnCollision(mine, other, c);
			return ok;
		}

		internal void FireSeparation(Fixture mine, Fixture other)
		{
			if (mine.OnSeparation != null) mine.OnSeparation(mine, other);
		}
	}
}
