// Stand-in for UnityEngine.Screen: a fixed 1024x768 landscape screen unless set.
namespace UnityEngine
{
	public static class Screen
	{
		public static int width = 1024, height = 768;
	}
}
