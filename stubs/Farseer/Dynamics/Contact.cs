// Stand-in for Farseer's Contact and ContactEdge: a touching pair of fixtures, its friction and a world manifold.
using System;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics.Contacts
{
	public class Contact
	{
		internal Fixture FixtureA, FixtureB;
		internal bool Enabled, Touched;
		internal float Friction;

		internal Contact(Fixture a, Fixture b)
		{
			FixtureA = a;
			FixtureB = b;
			ResetFriction();
		}

		public void ResetFriction()
		{
			Friction = (float)Math.Sqrt(FixtureA.Friction * FixtureB.Friction);
		}

		// The point of B's outline nearest to A's body, and the normal from A into B.
		public void GetWorldManifold(out FVector2 normal, out FixedArray2<FVector2> points)
		{
			FVector2 n;
			points = new FixedArray2<FVector2>();
			// Only the first point is filled, unlike Farseer's manifold, which can hold two.
			points[0] = FixtureB.Shape.Closest(FixtureB.Body.Xf, FixtureA.Body.Position, out n);
			normal = -n;
		}
	}

	public class ContactEdge
	{
		public Contact Contact;
		public ContactEdge Next;
	}
}

namespace FarseerPhysics.Dynamics
{
	public class ContactManager
	{
		public FarseerPhysics.Collision.BroadPhase BroadPhase = new FarseerPhysics.Collision.BroadPhase();
	}
}
