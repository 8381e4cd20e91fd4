// Stand-in for UnityEngine.Time: simulated time, a fixed step of 1/30 s a frame.
namespace UnityEngine
{
	public static class Time
	{
		public const float Step = 1f / 30f;
		public static float time { get; private set; }
		public static float deltaTime { get; private set; }
		public static float smoothDeltaTime { get { return deltaTime; } }
		public static float fixedDeltaTime { get { return Step; } }
		public static float realtimeSinceStartup { get; private set; }
		public static float timeSinceLevelLoad { get { return time; } }
		public static float timeScale { get; set; }
		public static int frameCount { get; private set; }

		static Time() { Reset(); }
		internal static void Reset()
		{
			time = deltaTime = realtimeSinceStartup = 0f;
			frameCount = 0;
			timeScale = 1f;
		}
		internal static void Advance()
		{
			frameCount++;
			deltaTime = Step * timeScale;
			time += deltaTime;
			// Advances by the fixed step, unlike Unity, where it follows the real clock.
			realtimeSinceStartup += Step;
		}
	}
}
