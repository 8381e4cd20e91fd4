// Stand-in for EB's Assets: loads through UnityEngine.Resources and keeps track of what is loaded by path.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

namespace EB
{
	public static class Assets
	{
		static readonly Dictionary<string, Object> _loaded = new Dictionary<string, Object>();

		static string Folder
		{
			get { return Path.Combine(AppContext.BaseDirectory, "Resources"); }
		}

		public static string CurrentScene
		{
			get { return Application.loadedLevelName; }
		}

		public static Object Load(string path)
		{
			return Load(path, typeof(Object));
		}

		public static Object Load(string path, Type type)
		{
			Object o = Resources.Load(path, type);
			if (o != null) _loaded[path] = o;
			return o;
		}

		public static T Load<T>(string path) where T : Object
		{
			return Load(path, typeof(T)) as T;
		}

		public static Object[] LoadAll(string path, Type type)
		{
			return Resources.LoadAll(path, type);
		}

		public static IEnumerator LoadAsync(string path, Type type, Action<Object> cb)
		{
			cb(Load(path, type));
			yield break;
		}

		// Whether a file for path (any extension) is in the Resources folder.
		public static bool Exists(string path)
		{
			string dir = Path.GetDirectoryName(Path.Combine(Folder, path));
			return Directory.Exists(dir) && Directory.GetFiles(dir, Path.GetFileName(path) + ".*").Length > 0;
		}

		public static bool Unload(string path)
		{
			return _loaded.Remove(path);
		}

		public static bool Unload(Object asset)
		{
			foreach (KeyValuePair<string, Object> p in _loaded)
			{
				if (p.Value == asset) return _loaded.Remove(p.Key);
			}
			return false;
		}

		public static AsyncOperation UnloadUnusedAssets()
		{
			return Resources.UnloadUnusedAssets();
		}

		// All of the game's content ships with the program and nothing is downloaded: a pack the game names is there.
		public static bool HasPack(string name)
		{
			return true;
		}

		public static bool HasDLCPack(string name)
		{
			return HasPack(name);
		}
	}
}
