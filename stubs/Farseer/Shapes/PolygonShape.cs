// Stand-in for Farseer's PolygonShape: a polygon (kept counter-clockwise) with point, ray and closest-point tests.
using System;
using System.Collections.Generic;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision.Shapes
{
	public class PolygonShape : Shape
	{
		internal Vertices Vertices;

		public PolygonShape(Vertices vertices, float density)
		{
			Vertices = new Vertices(vertices);
			if (Vertices.GetSignedArea() < 0f) Vertices.Reverse();
			Density = density;
		}

		internal override float Area { get { return Vertices.GetSignedArea(); } }

		internal override List<FVector2> Outline(Transform xf)
		{
			List<FVector2> l = new List<FVector2>(Vertices.Count);
			foreach (FVector2 v in Vertices) l.Add(xf.Mul(v));
			return l;
		}

		internal override bool TestPoint(Transform xf, FVector2 p)
		{
			// This is an even-odd crossing test, so concave outlines work; Farseer's polygon test
			// checks each edge normal and assumes a convex polygon.
			FVector2 q = xf.MulT(p);
			bool inside = false;
			for (int i = 0, j = Vertices.Count - 1; i < Vertices.Count; j = i++)
			{
				FVector2 a = Vertices[i], b = Vertices[j];
				if ((a.Y > q.Y) != (b.Y > q.Y) && q.X < (b.X - a.X) * (q.Y - a.Y) / (b.Y - a.Y) + a.X) inside = !inside;
			}
			return inside;
		}

		internal override bool RayCast(Transform xf, FVector2 p1, FVector2 p2, out float fraction, out FVector2 normal)
		{
			fraction = float.MaxValue;
			normal = FVector2.Zero;
			FVector2 d = p2 - p1;
			List<FVector2> w = Outline(xf);
			for (int i = 0; i < w.Count; i++)
			{
				FVector2 a = w[i], e = w[(i + 1) % w.Count] - a;
				FVector2 n = new FVector2(e.Y, -e.X);
				float den = FVector2.Cross(d, e);
				if (FVector2.Dot(n, d) >= 0f || den == 0f) continue;
				float t = FVector2.Cross(a - p1, e) / den, u = FVector2.Cross(a - p1, d) / den;
				if (t >= 0f && u >= 0f && u <= 1f && t < fraction)
				{
					fraction = t;
					normal = n;
				}
			}
			normal.Normalize();
			return fraction != float.MaxValue;
		}

		internal override FVector2 Closest(Transform xf, FVector2 p, out FVector2 normal)
		{
			List<FVector2> w = Outline(xf);
			FVector2 best = p;
			normal = FVector2.Zero;
			float bestD = float.MaxValue;
			for (int i = 0; i < w.Count; i++)
			{
				FVector2 a = w[i], e = w[(i + 1) % w.Count] - a;
				float t = Math.Max(0f, Math.Min(1f, FVector2.Dot(p - a, e) / Math.Max(e.LengthSquared(), 1e-12f)));
				FVector2 c = a + e * t;
				float dd = FVector2.DistanceSquared(p, c);
				if (dd < bestD)
				{
					bestD = dd;
					best = c;
					normal = new FVector2(e.Y, -e.X);
				}
			}
			normal.Normalize();
			return best;
		}
	}
}
