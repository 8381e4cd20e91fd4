// Stand-in for EB's StringUtil: SafeKey turns a display name into a lower-case key of letters, digits and '_'.
using System.Text;

namespace EB
{
	public static class StringUtil
	{
		public static string SafeKey(string s)
		{
			StringBuilder b = new StringBuilder();
			foreach (char c in s.ToLowerInvariant())
			{
				if (char.IsLetterOrDigit(c) || c == '_') b.Append(c);
			}
			return b.ToString();
		}
	}
}
