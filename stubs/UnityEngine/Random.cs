// Stand-in for UnityEngine.Random: a seedable, deterministic generator.
namespace UnityEngine
{
	public static class Random
	{
		/// <summary>
		/// Fixed seed 0, whereas Unity seeds randomly at startup.
		/// </summary>
		internal static System.Random rng = new System.Random(0);
		public static float value { get { return (float)rng.NextDouble(); } }
		public static float Range(float min, float max) { return min + (float)rng.NextDouble() * (max - min); }
		public static int Range(int min, int max) { return max <= min ? min : rng.Next(min, max); }
		public static Vector2 insideUnitCircle
		{
			get
			{
				float a = value * Mathf.PI * 2f, r = Mathf.Sqrt(value);
				return new Vector2(Mathf.Cos(a) * r, Mathf.Sin(a) * r);
			}
		}
	}
}
