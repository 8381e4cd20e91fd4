// Stand-in for Farseer's Shape: the geometry tests a fixture needs, done in world space through the body's transform.
using System.Collections.Generic;
using FarseerPhysics.Common;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Collision.Shapes
{
	public abstract class Shape
	{
		internal float Density;
		internal abstract float Area { get; }
		// Points on the outline (world space), used for overlap and bounds.
		internal abstract List<FVector2> Outline(Transform xf);
		internal abstract bool TestPoint(Transform xf, FVector2 p);
		// Where the segment p1-p2 enters the shape, as a fraction of it, with the surface normal there.
		internal abstract bool RayCast(Transform xf, FVector2 p1, FVector2 p2, out float fraction, out FVector2 normal);
		// The closest point of the outline to p, with the outward normal there.
		internal abstract FVector2 Closest(Transform xf, FVector2 p, out FVector2 normal);
	}
}
