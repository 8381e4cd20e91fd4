// Stand-in for EB's Util: finds objects and components in a GameObject's hierarchy and set activation and layers.
using System.Collections.Generic;
using UnityEngine;

namespace EB
{
	public static class Util
	{
		// Every object below root (not root itself), nearest levels first.
		static IEnumerable<GameObject> Below(GameObject root)
		{
			Queue<Transform> q = new Queue<Transform>();
			q.Enqueue(root.transform);
			while (q.Count > 0)
			{
				foreach (Transform c in q.Dequeue())
				{
					q.Enqueue(c);
					yield return c.gameObject;
				}
			}
		}

		// The first object below root whose name starts with name (or equals it when exact).
		public static GameObject GetObject(GameObject root, string name, bool exact = false)
		{
			foreach (GameObject g in Below(root))
			{
				if (exact ? g.name == name : g.name.StartsWith(name)) return g;
			}
			return null;
		}

		public static GameObject GetObjectExactMatch(GameObject root, string name)
		{
			return GetObject(root, name, true);
		}

		public static GameObject[] GetObjects(GameObject root, string name)
		{
			List<GameObject> r = new List<GameObject>();
			foreach (GameObject g in Below(root))
			{
				if (g.name.StartsWith(name)) r.Add(g);
			}
			return r.ToArray();
		}

		// On root or below it, active or not.
		public static T FindComponent<T>(GameObject root) where T : Component
		{
			T[] all = FindAllComponents<T>(root);
			return all.Length > 0 ? all[0] : null;
		}

		public static T[] FindAllComponents<T>(GameObject root) where T : Component
		{
			return root.GetComponentsInChildren<T>(true);
		}

		// On go or one of its parents.
		public static T FindComponentUpwards<T>(GameObject go) where T : Component
		{
			for (Transform t = go.transform; t != null; t = t.parent)
			{
				T c = t.GetComponent<T>();
				if (c != null) return c;
			}
			return null;
		}

		public static void SetActiveRecursive(GameObject go, bool active)
		{
			go.SetActive(active);
			foreach (Transform c in go.transform) SetActiveRecursive(c.gameObject, active);
		}

		public static void SetActiveRecursive(GameObject root, string name, bool active)
		{
			GameObject g = GetObjectExactMatch(root, name);
			if (g != null) SetActiveRecursive(g, active);
		}

		public static void SetLayerRecursive(GameObject go, int layer)
		{
			go.layer = layer;
			foreach (Transform c in go.transform) SetLayerRecursive(c.gameObject, layer);
		}

		public static void SetLayerRecursive(GameObject root, string name, int layer)
		{
			GameObject g = GetObjectExactMatch(root, name);
			if (g != null) SetLayerRecursive(g, layer);
		}

		// Moves to layer only the objects now on fromLayer.
		public static void SetLayerRecursive(GameObject go, int layer, int fromLayer)
		{
			if (go.layer == fromLayer) go.layer = layer;
			foreach (Transform c in go.transform) SetLayerRecursive(c.gameObject, layer, fromLayer);
		}

		// Makes child a child of parent, keeping its local position, rotation and scale.
		public static void Parent(GameObject parent, GameObject child)
		{
			child.transform.SetParent(parent.transform, false);
		}
	}
}
