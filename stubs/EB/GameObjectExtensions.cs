// Stand-in for EB's GameObject extension methods (global, as callers use them without `using EB;`): forward to EB.Util.
using UnityEngine;

public static class GameObjectExtensions
{
	public static GameObject GetObjectExactMatch(this GameObject root, string name)
	{
		return EB.Util.GetObjectExactMatch(root, name);
	}

	public static GameObject[] GetObjects(this GameObject root, string name)
	{
		return EB.Util.GetObjects(root, name);
	}

	public static T FindComponent<T>(this GameObject root) where T : Component
	{
		return EB.Util.FindComponent<T>(root);
	}
}
