// Stand-in for Farseer's Fixture: a shape on a body with collision filter, material, tag and contact events.
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Dynamics
{
	public class FixtureProxy
	{
		public int ProxyId;
	}

	public class Fixture
	{
		public Body Body;
		internal Shape Shape;
		public Category CollisionCategories = Category.Cat1;
		public Category CollidesWith = (Category)(-1);
		public float Friction = 0.2f;
		public float Restitution;
		public string UserTag;
		public OnCollisionEventHandler OnCollision;
		public OnSeparationEventHandler OnSeparation;
		public FixtureProxy[] Proxies;

		internal Fixture(Body body, Shape shape)
		{
			Body = body;
			Shape = shape;
			BroadPhase bp = body.World.ContactManager.BroadPhase;
			Proxies = new FixtureProxy[] { new FixtureProxy { ProxyId = bp.Fixtures.Count } };
			bp.Fixtures.Add(this);
		}

		public int ProxyCount { get { return Body.World != null && Body.Enabled ? 1 : 0; } }

		// The shape's box in the body's own frame.
		public void GetAABB(out AABB aabb, int childIndex)
		{
			// Farseer gives the proxy's world-space box here; this stub ignores childIndex and the
			// body's position and rotation.
			aabb = Bounds(new Transform(FVector2.Zero, 0f));
		}

		public bool RayCast(out RayCastOutput output, ref RayCastInput input, int childIndex)
		{
			output = new RayCastOutput();
			return Shape.RayCast(Body.Xf, input.Point1, input.Point2, out output.Fraction, out output.Normal) && output.Fraction <= input.MaxFraction;
		}

		internal AABB WorldAABB()
		{
			return Bounds(Body.Xf);
		}

		AABB Bounds(Transform xf)
		{
			var pts = Shape.Outline(xf);
			AABB b = new AABB(pts[0], pts[0]);
			foreach (FVector2 p in pts)
			{
				b.LowerBound = FVector2.Min(b.LowerBound, p);
				b.UpperBound = FVector2.Max(b.UpperBound, p);
			}
			return b;
		}

		// Overlap: a point of either outline lies inside the other shape.
		internal bool Overlaps(Fixture o)
		{
			if (!AABB.TestOverlap(WorldAABB(), o.WorldAABB())) return false;
			foreach (FVector2 p in Shape.Outline(Body.Xf)) if (o.Shape.TestPoint(o.Body.Xf, p)) return true;
			foreach (FVector2 p in o.Shape.Outline(o.Body.Xf)) if (Shape.TestPoint(Body.Xf, p)) return true;
			return false;
		}
	}
}
