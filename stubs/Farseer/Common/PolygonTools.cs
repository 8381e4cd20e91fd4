// Stand-in for Farseer's PolygonTools: builds rectangle, circle, ellipse and capsule outlines (counter-clockwise).
using System;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common
{
	public static class PolygonTools
	{
		public static Vertices CreateRectangle(float hx, float hy)
		{
			return new Vertices { new FVector2(-hx, -hy), new FVector2(hx, -hy), new FVector2(hx, hy), new FVector2(-hx, hy) };
		}

		public static Vertices CreateCircle(float radius, int numberOfEdges)
		{
			return CreateEllipse(radius, radius, numberOfEdges);
		}

		public static Vertices CreateEllipse(float xRadius, float yRadius, int numberOfEdges)
		{
			Vertices v = new Vertices();
			for (int i = 0; i < numberOfEdges; i++)
			{
				double a = 2 * Math.PI * i / numberOfEdges;
				v.Add(new FVector2(xRadius * (float)Math.Cos(a), yRadius * (float)Math.Sin(a)));
			}
			return v;
		}

		// height is the whole height, ends included; each end is a half circle of endRadius drawn with edges segments.
		public static Vertices CreateCapsule(float height, float endRadius, int edges)
		{
			Vertices v = new Vertices();
			float half = height * 0.5f - endRadius;
			for (int end = 0; end < 2; end++)
			{
				float cy = end == 0 ? half : -half;
				for (int i = 0; i <= edges; i++)
				{
					double a = Math.PI * (end + (double)i / edges);
					v.Add(new FVector2(endRadius * (float)Math.Cos(a), cy + endRadius * (float)Math.Sin(a)));
				}
			}
			return v;
		}
	}
}
