// Stand-in for EB's Hash: a stable 32-bit FNV-1a hash of a string.
namespace EB
{
	public static class Hash
	{
		public static int StringHash(string s)
		{
			uint h = 2166136261;
			foreach (char c in s)
			{
				h = (h ^ c) * 16777619;
			}
			return (int)h;
		}
	}
}
