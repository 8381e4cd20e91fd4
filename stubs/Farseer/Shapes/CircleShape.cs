// Stand-in for Farseer's CircleShape: a circle at a local position with point, ray and closest-point tests.
using System;
using System.Collections.Generic;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision.Shapes
{
	public class CircleShape : Shape
	{
		public FVector2 Position;
		internal float Radius;

		public CircleShape(float radius, float density)
		{
			Radius = radius;
			Density = density;
		}

		internal override float Area { get { return (float)Math.PI * Radius * Radius; } }

		/// <summary>
		/// The outline is eight points at 45-degree steps. The box built from them is exact, but an
		/// overlap found through them can miss circles that touch only between points, which
		/// Farseer's exact circle tests report.
		/// </summary>
		internal override List<FVector2> Outline(Transform xf)
		{
			FVector2 c = xf.Mul(Position);
			List<FVector2> l = new List<FVector2>(8);
			for (int i = 0; i < 8; i++)
			{
				double a = i * Math.PI / 4;
				l.Add(c + new FVector2((float)Math.Cos(a), (float)Math.Sin(a)) * Radius);
			}
			return l;
		}

		internal override bool TestPoint(Transform xf, FVector2 p)
		{
			return FVector2.DistanceSquared(p, xf.Mul(Position)) <= Radius * Radius;
		}

		internal override bool RayCast(Transform xf, FVector2 p1, FVector2 p2, out float fraction, out FVector2 normal)
		{
			FVector2 s = p1 - xf.Mul(Position), d = p2 - p1;
			float b = FVector2.Dot(s, s) - Radius * Radius, c = FVector2.Dot(s, d), rr = FVector2.Dot(d, d);
			float sigma = c * c - rr * b;
			fraction = 0f;
			normal = FVector2.Zero;
			if (sigma < 0f || rr == 0f) return false;
			float a = -(c + (float)Math.Sqrt(sigma));
			if (a < 0f) return false;
			fraction = a / rr;
			normal = s + d * fraction;
			normal.Normalize();
			return true;
		}

		internal override FVector2 Closest(Transform xf, FVector2 p, out FVector2 normal)
		{
			FVector2 c = xf.Mul(Position);
			normal = p - c;
			normal.Normalize();
			return c + normal * Radius;
		}
	}
}
