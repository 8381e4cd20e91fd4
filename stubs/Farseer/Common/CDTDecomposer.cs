// Stand-in for Farseer's CDTDecomposer: splits a simple polygon into convex pieces (triangles, by ear clipping).
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common.Decomposition
{
	public static class CDTDecomposer
	{
		public static List<Vertices> ConvexPartition(Vertices vertices)
		{
			// This splits by ear clipping, not by Farseer's constrained Delaunay triangulation, so
			// the triangles can differ.
			List<Vertices> result = new List<Vertices>();
			Vertices v = new Vertices(vertices);
			if (v.GetSignedArea() < 0f) v.Reverse();
			int i = 0, misses = 0;
			while (v.Count > 3 && misses < v.Count)
			{
				int n = v.Count;
				i %= n;
				FVector2 a = v[(i + n - 1) % n], b = v[i], c = v[(i + 1) % n];
				float turn = FVector2.Cross(b - a, c - b);
				if (turn == 0f)
				{
					v.RemoveAt(i);
					misses = 0;
				}
				else if (turn > 0f && !AnyInside(v, a, b, c))
				{
					result.Add(new Vertices { a, b, c });
					v.RemoveAt(i);
					misses = 0;
				}
				else
				{
					i++;
					misses++;
				}
			}
			if (v.Count == 3 && v.GetSignedArea() > 0f) result.Add(v);
			return result;
		}

		static bool AnyInside(Vertices v, FVector2 a, FVector2 b, FVector2 c)
		{
			foreach (FVector2 p in v)
			{
				if (p == a || p == b || p == c) continue;
				if (FVector2.Cross(b - a, p - a) >= 0f && FVector2.Cross(c - b, p - b) >= 0f && FVector2.Cross(a - c, p - c) >= 0f) return true;
			}
			return false;
		}
	}
}
