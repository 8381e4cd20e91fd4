// Stand-in for the Farseer Unity bridge's FSHelper: conversions between Unity vectors and FVector2.
using Microsoft.Xna.Framework;
using UnityEngine;

public static class FSHelper
{
	public static FVector2 Vector3ToFVector2(this Vector3 v) { return new FVector2(v.x, v.y); }
	public static FVector2 Vector2ToFVector2(this Vector2 v) { return new FVector2(v.x, v.y); }
	public static Vector3 FVector2ToVector3(this FVector2 v) { return new Vector3(v.X, v.Y, 0f); }
	public static Vector3 ToVector3(this FVector2 v) { return new Vector3(v.X, v.Y, 0f); }
}
