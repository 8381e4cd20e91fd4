// Stand-in for Farseer's AABB, RayCastInput and RayCastOutput: an axis-aligned box and ray records.
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision
{
	public struct AABB
	{
		public FVector2 LowerBound, UpperBound;
		public AABB(FVector2 min, FVector2 max) { LowerBound = min; UpperBound = max; }
		public AABB(FVector2 center, float width, float height)
		{
			FVector2 h = new FVector2(width * 0.5f, height * 0.5f);
			LowerBound = center - h;
			UpperBound = center + h;
		}
		public FVector2 Center { get { return (LowerBound + UpperBound) * 0.5f; } }
		public FVector2 Extents { get { return (UpperBound - LowerBound) * 0.5f; } }
		public void Combine(ref AABB a, ref AABB b)
		{
			LowerBound = FVector2.Min(a.LowerBound, b.LowerBound);
			UpperBound = FVector2.Max(a.UpperBound, b.UpperBound);
		}
		public bool Contains(ref FVector2 p)
		{
			return p.X >= LowerBound.X && p.X <= UpperBound.X && p.Y >= LowerBound.Y && p.Y <= UpperBound.Y;
		}
		public static bool TestOverlap(AABB a, AABB b)
		{
			return a.LowerBound.X <= b.UpperBound.X && b.LowerBound.X <= a.UpperBound.X && a.LowerBound.Y <= b.UpperBound.Y && b.LowerBound.Y <= a.UpperBound.Y;
		}
	}

	public struct RayCastInput
	{
		public FVector2 Point1, Point2;
		public float MaxFraction;
	}

	public struct RayCastOutput
	{
		public FVector2 Normal;
		public float Fraction;
	}

	// The proxies of the fixtures in a world, by id: their world boxes, widened by a small margin.
	public class BroadPhase
	{
		internal System.Collections.Generic.List<FarseerPhysics.Dynamics.Fixture> Fixtures = new System.Collections.Generic.List<FarseerPhysics.Dynamics.Fixture>();
		/// <summary>
		/// This box is computed fresh from the fixture's current world box on each call. Farseer
		/// returns the stored fat box from its tree, which only changes once the fixture moves out
		/// of it.
		/// </summary>
		public void GetFatAABB(int proxyId, out AABB aabb)
		{
			aabb = Fixtures[proxyId].WorldAABB();
			FVector2 m = new FVector2(0.1f, 0.1f);
			aabb.LowerBound -= m;
			aabb.UpperBound += m;
		}
	}
}
