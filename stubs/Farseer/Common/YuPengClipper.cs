// Stand-in for Farseer's YuPengClipper: polygon difference against a convex clip polygon (the callers cut circles):
// the part of the subject outside each clip edge, and inside the edges before it, is one piece of the result.
using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common.PolygonManipulation
{
	public enum PolyClipError { None }

	public static class YuPengClipper
	{
		public static List<Vertices> Difference(Vertices polygon1, Vertices polygon2, out PolyClipError error)
		{
			error = PolyClipError.None;
			Vertices clip = new Vertices(polygon2);
			if (clip.GetSignedArea() < 0f) clip.Reverse();
			List<Vertices> pieces = new List<Vertices>();
			Vertices rest = polygon1;
			for (int i = 0; i < clip.Count && rest.Count >= 3; i++)
			{
				FVector2 a = clip[i], b = clip[(i + 1) % clip.Count];
				Vertices outside = KeepLeft(rest, b, a);
				if (outside.Count >= 3 && System.Math.Abs(outside.GetSignedArea()) > 1e-6f) pieces.Add(outside);
				rest = KeepLeft(rest, a, b);
			}
			if (rest.Count < 3 || System.Math.Abs(rest.GetSignedArea()) <= 1e-6f) return new List<Vertices> { polygon1 };
			return pieces;
		}

		// Sutherland-Hodgman: the part of poly left of the line a->b.
		static Vertices KeepLeft(Vertices poly, FVector2 a, FVector2 b)
		{
			Vertices o = new Vertices();
			FVector2 d = b - a;
			for (int i = 0; i < poly.Count; i++)
			{
				FVector2 p = poly[i], q = poly[(i + 1) % poly.Count];
				float sp = FVector2.Cross(d, p - a), sq = FVector2.Cross(d, q - a);
				if (sp >= 0f) o.Add(p);
				if ((sp >= 0f) != (sq >= 0f)) o.Add(p + (q - p) * (sp / (sp - sq)));
			}
			return o;
		}
	}
}
