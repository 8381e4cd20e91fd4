// Stand-in for EB's Time: Now is whole seconds of the engine's simulated time, so runs repeat.
namespace EB
{
	public static class Time
	{
		public static int Now
		{
			get { return (int)UnityEngine.Time.time; }
		}
	}
}
