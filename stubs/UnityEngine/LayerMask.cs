// Stand-in for UnityEngine.LayerMask: Unity's built-in layers; other names get the next free layer from 8 on.
using System.Collections.Generic;

namespace UnityEngine
{
	public struct LayerMask
	{
		static List<string> names = new List<string> { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "" };
		public static int NameToLayer(string name)
		{
			int i = names.IndexOf(name);
			if (i >= 0 || name == "") return i;
			names.Add(name);
			return names.Count - 1;
		}
	}
}
