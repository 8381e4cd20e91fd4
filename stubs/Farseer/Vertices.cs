// Stand-in for Farseer's Vertices: a polygon's points with the geometry its callers ask for.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common
{
	public class Vertices : List<FVector2>
	{
		public Vertices() { }
		public Vertices(IEnumerable<FVector2> points) : base(points) { }

		public void Translate(FVector2 v)
		{
			for (int i = 0; i < Count; i++) this[i] += v;
		}

		internal float GetSignedArea()
		{
			float a = 0f;
			for (int i = 0; i < Count; i++) a += FVector2.Cross(this[i], this[(i + 1) % Count]);
			return a * 0.5f;
		}

		// Winding-angle test: the angles from p to each edge add up to 2*pi when p is inside.
		public bool PointInPolygonAngle(ref FVector2 p)
		{
			double angle = 0;
			for (int i = 0; i < Count; i++)
			{
				FVector2 a = this[i] - p, b = this[(i + 1) % Count] - p;
				angle += Math.Atan2(FVector2.Cross(a, b), FVector2.Dot(a, b));
			}
			return Math.Abs(angle) > Math.PI;
		}
	}
}
