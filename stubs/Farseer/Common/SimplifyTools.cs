// Stand-in for Farseer's SimplifyTools: Douglas-Peucker simplification and removal of repeated points.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common.PolygonManipulation
{
	public static class SimplifyTools
	{
		public static Vertices DouglasPeuckerSimplify(Vertices vertices, float distanceTolerance)
		{
			bool[] keep = new bool[vertices.Count];
			if (vertices.Count > 0)
			{
				keep[0] = keep[vertices.Count - 1] = true;
				Simplify(vertices, keep, 0, vertices.Count - 1, distanceTolerance);
			}
			Vertices result = new Vertices();
			for (int i = 0; i < vertices.Count; i++) if (keep[i]) result.Add(vertices[i]);
			return result;
		}

		static void Simplify(Vertices v, bool[] keep, int i, int j, float tolerance)
		{
			if (j <= i + 1) return;
			FVector2 a = v[i], e = v[j] - a;
			float len = e.Length(), maxD = -1f;
			int far = i;
			for (int k = i + 1; k < j; k++)
			{
				float d = len > 0f ? Math.Abs(FVector2.Cross(e, v[k] - a)) / len : FVector2.Distance(v[k], a);
				if (d > maxD)
				{
					maxD = d;
					far = k;
				}
			}
			if (maxD <= tolerance) return;
			keep[far] = true;
			Simplify(v, keep, i, far, tolerance);
			Simplify(v, keep, far, j, tolerance);
		}

		public static Vertices MergeIdenticalPoints(Vertices vertices)
		{
			HashSet<FVector2> seen = new HashSet<FVector2>();
			Vertices result = new Vertices();
			foreach (FVector2 p in vertices) if (seen.Add(p)) result.Add(p);
			return result;
		}
	}
}
