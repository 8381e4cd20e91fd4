// Stand-in for Farseer's GiftWrap convex hull.
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common
{
	// Used as FarseerPhysics.Common's ConvexHull.GiftWrap.
	public static class ConvexHull
	{
		public static class GiftWrap
		{
			public static Vertices GetConvexHull(Vertices vertices)
			{
				Vertices hull = new Vertices();
				if (vertices.Count < 3) return new Vertices(vertices);
				int start = 0;
				for (int i = 1; i < vertices.Count; i++)
				{
					if (vertices[i].X < vertices[start].X || (vertices[i].X == vertices[start].X && vertices[i].Y < vertices[start].Y)) start = i;
				}
				int p = start;
				do
				{
					hull.Add(vertices[p]);
					int q = (p + 1) % vertices.Count;
					for (int i = 0; i < vertices.Count; i++)
					{
						float turn = FVector2.Cross(vertices[q] - vertices[p], vertices[i] - vertices[p]);
						if (turn < 0f || (turn == 0f && FVector2.DistanceSquared(vertices[p], vertices[i]) > FVector2.DistanceSquared(vertices[p], vertices[q]))) q = i;
					}
					p = q;
				}
				while (p != start);
				return hull;
			}
		}
	}
}
