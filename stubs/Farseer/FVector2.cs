// Stand-in for the Farseer Unity port's Microsoft.Xna.Framework.FVector2: a 2D vector with real math.
using System;

namespace Microsoft.Xna.Framework
{
	public struct FVector2
	{
		public float X, Y;
		public FVector2(float x, float y) { X = x; Y = y; }
		public static FVector2 Zero { get { return new FVector2(0f, 0f); } }
		public static FVector2 UnitX { get { return new FVector2(1f, 0f); } }
		public static FVector2 UnitY { get { return new FVector2(0f, 1f); } }
		public float Length() { return (float)Math.Sqrt(X * X + Y * Y); }
		public float LengthSquared() { return X * X + Y * Y; }
		/// <summary>
		/// A zero vector is left as it is here, while XNA's Vector2.Normalize divides by the zero
		/// length and gives NaN components.
		/// </summary>
		public void Normalize()
		{
			float l = Length();
			if (l > 0f) { X /= l; Y /= l; }
		}
		public static float Dot(FVector2 a, FVector2 b) { return a.X * b.X + a.Y * b.Y; }
		public static float Cross(FVector2 a, FVector2 b) { return a.X * b.Y - a.Y * b.X; }
		public static float Distance(FVector2 a, FVector2 b) { return (a - b).Length(); }
		public static float DistanceSquared(FVector2 a, FVector2 b) { return (a - b).LengthSquared(); }
		public static FVector2 Lerp(FVector2 a, FVector2 b, float t) { return a + (b - a) * t; }
		public static FVector2 Min(FVector2 a, FVector2 b) { return new FVector2(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y)); }
		public static FVector2 Max(FVector2 a, FVector2 b) { return new FVector2(Math.Max(a.X, b.X), Math.Max(a.Y, b.Y)); }
		public static FVector2 operator +(FVector2 a, FVector2 b) { return new FVector2(a.X + b.X, a.Y + b.Y); }
		public static FVector2 operator -(FVector2 a, FVector2 b) { return new FVector2(a.X - b.X, a.Y - b.Y); }
		public static FVector2 operator -(FVector2 a) { return new FVector2(-a.X, -a.Y); }
		public static FVector2 operator *(FVector2 a, float s) { return new FVector2(a.X * s, a.Y * s); }
		public static FVector2 operator *(float s, FVector2 a) { return new FVector2(a.X * s, a.Y * s); }
		public static bool operator ==(FVector2 a, FVector2 b) { return a.X == b.X && a.Y == b.Y; }
		public static bool operator !=(FVector2 a, FVector2 b) { return !(a == b); }
		public override bool Equals(object o) { return o is FVector2 && this == (FVector2)o; }
		public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() << 2); }
	}
}
