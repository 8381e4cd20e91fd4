// Stand-in for EB's ArrayUtils: an array as a List.
using System.Collections.Generic;

namespace EB
{
	public static class ArrayUtils
	{
		public static List<T> ToList<T>(T[] array)
		{
			return new List<T>(array);
		}
	}
}
