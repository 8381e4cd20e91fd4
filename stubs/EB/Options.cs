// Stand-in for EB's Options: the player's sound switch (1 on, 0 off).
namespace EB
{
	public static class Options
	{
		public static int sound = 1;
	}
}
