// Stand-in for Farseer's FarseerPhysics.Common.Transform: a body's position and rotation, mapping local points to world and back.
using System;
using Microsoft.Xna.Framework;

namespace FarseerPhysics.Common
{
	public struct Transform
	{
		internal FVector2 p;
		internal float c, s;
		public Transform(FVector2 position, float angle) { p = position; c = (float)Math.Cos(angle); s = (float)Math.Sin(angle); }
		internal FVector2 Mul(FVector2 v) { return new FVector2(c * v.X - s * v.Y + p.X, s * v.X + c * v.Y + p.Y); }
		internal FVector2 MulT(FVector2 v) { float x = v.X - p.X, y = v.Y - p.Y; return new FVector2(c * x + s * y, -s * x + c * y); }
	}

	public struct FixedArray2<T>
	{
		T Value0, Value1;
		public T this[int i]
		{
			get { return i == 0 ? Value0 : Value1; }
			set { if (i == 0) Value0 = value; else Value1 = value; }
		}
	}
}
