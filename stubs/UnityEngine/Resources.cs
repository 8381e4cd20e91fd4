// Stand-in for UnityEngine.Resources: text assets and prefabs (text views, see Prefab) from Resources/ beside the
// program; a material (.mat) there is blank; blank placeholders for the rest.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace UnityEngine
{
	public static class Resources
	{
		internal static Dictionary<string, Object> cache = new Dictionary<string, Object>();
		public static Object Load(string path) { return Load(path, typeof(Object)); }
		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }
		public static Object Load(string path, Type type)
		{
			string name = path.Substring(path.LastIndexOf('/') + 1);
			string f = Locate(path);
			if (type.IsAssignableFrom(typeof(TextAsset)))
			{
				foreach (string ext in new string[] { ".txt", ".json", ".bytes", ".xml", "" })
					if (File.Exists(f + ext)) return new TextAsset { name = name, data = File.ReadAllBytes(f + ext) };
				if (type == typeof(TextAsset)) return null;
			}
			Object o;
			string key = (type.IsAssignableFrom(typeof(GameObject)) ? "" : type.FullName) + ":" + f;
			if (cache.TryGetValue(key, out o) && o != null) return o;
			string prefab = f + ".prefab";
			if (File.Exists(prefab) && typeof(Component).IsAssignableFrom(type)) return ((GameObject)Load(path, typeof(GameObject))).components.Find(type.IsInstanceOfType);
			// Where none of these files exists, this chain still makes a blank object of the asked
			// type and caches it, whereas Unity's Resources.Load gives null for a path with no
			// asset.
			if (File.Exists(prefab) && type.IsAssignableFrom(typeof(GameObject))) o = Prefab.Build(prefab);
			else if (File.Exists(Path.ChangeExtension(prefab, ".mat")) && type.IsAssignableFrom(typeof(Material))) o = new Material((Shader)null);
			else if (type.IsAssignableFrom(typeof(GameObject))) o = new GameObject(name, true);
			else if (type.IsAssignableFrom(typeof(Texture2D))) o = new Texture2D(1, 1);
			else if (type.IsAssignableFrom(typeof(Material))) o = new Material((Shader)null);
			else if (typeof(Component).IsAssignableFrom(type)) o = new GameObject(name, true).AddComponent(type);
			else o = (Object)Activator.CreateInstance(type, true);
			o.name = name;
			return cache[key] = o;
		}
		// As in Unity, a path finds its folders whatever the case of their names.
		static string Locate(string path)
		{
			string d = Path.Combine(AppContext.BaseDirectory, "Resources");
			string[] parts = path.Split('/');
			for (int i = 0; i < parts.Length - 1; i++)
			{
				string next = Path.Combine(d, parts[i]);
				if (!Directory.Exists(next) && Directory.Exists(d))
					next = Directory.GetDirectories(d).FirstOrDefault(s => string.Equals(Path.GetFileName(s), parts[i], StringComparison.OrdinalIgnoreCase)) ?? next;
				d = next;
			}
			return Path.Combine(d, parts[parts.Length - 1]);
		}
		public static Object[] LoadAll(string path, Type type)
		{
			List<Object> l = new List<Object>();
			string d = Path.Combine(AppContext.BaseDirectory, "Resources", path);
			if (type.IsAssignableFrom(typeof(TextAsset)) && Directory.Exists(d))
				foreach (string f in Directory.GetFiles(d, "*", SearchOption.AllDirectories))
					if (!f.EndsWith(".prefab")) l.Add(new TextAsset { name = Path.GetFileNameWithoutExtension(f), data = File.ReadAllBytes(f) });
			if (type.IsAssignableFrom(typeof(GameObject)) && Directory.Exists(d))
				foreach (string f in Directory.GetFiles(d, "*.prefab", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
					l.Add(Load(Path.GetRelativePath(Path.Combine(AppContext.BaseDirectory, "Resources"), f)[..^7], typeof(GameObject)));
			return l.ToArray();
		}
		/// <summary>
		/// The asset stays loaded and cached in this stub, while Unity's UnloadAsset frees it from
		/// memory.
		/// </summary>
		public static void UnloadAsset(Object o) { }
		/// <summary>
		/// Nothing is unloaded, and the operation returned is an empty object, unlike Unity's,
		/// which unloads unused assets in the background and reports its progress.
		/// </summary>
		public static AsyncOperation UnloadUnusedAssets() { return new AsyncOperation(); }
	}

	public class AsyncOperation : YieldInstruction
	{
	}
}
