// Stand-in for EB's Memory: marks objects as locked (read-only data) and unlocks them for edits. Nothing asks whether an object is locked, so no mark is kept.
namespace EB
{
	public static class Memory
	{
		public static void Lock(object o, bool deep = false)
		{
		}

		public static void Unlock(object o)
		{
		}
	}
}
