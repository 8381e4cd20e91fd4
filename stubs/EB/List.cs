// Stand-in for EB's List helpers: Shuffle puts a list in random order (the engine's seeded Random, so runs repeat).
using System.Collections.Generic;

namespace EB
{
	public static class List
	{
		public static void Shuffle<T>(List<T> list)
		{
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = UnityEngine.Random.Range(0, i + 1);
				T t = list[i];
				list[i] = list[j];
				list[j] = t;
			}
		}
	}
}
