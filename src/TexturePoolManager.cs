using System.Collections.Generic;
using UnityEngine;

// Shares UI textures by path: each load takes a reference, each release gives one back; ClearPool unloads the unused ones.
public class TexturePoolManager
{
	class Entry
	{
		public Texture2D texture;
		public int refCount;
	}

	private static TexturePoolManager _instance;
	public static TexturePoolManager Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new TexturePoolManager();
			}
			return _instance;
		}
	}

	private Dictionary<string, Entry> _pool = new Dictionary<string, Entry>();

	public void LoadTexture(string path, EB.Action<Texture2D> callback)
	{
		Entry entry;
		if (!_pool.TryGetValue(path, out entry))
		{
			entry = new Entry { texture = EB.Assets.Load<Texture2D>(path) };
			_pool[path] = entry;
		}
		entry.refCount++;
		callback(entry.texture);
	}

	// Calls back only while the owner is still alive.
	public void LoadTexture(string path, MonoBehaviour owner, EB.Action<Texture2D> callback)
	{
		LoadTexture(path, delegate(Texture2D tex)
		{
			if (owner != null)
			{
				callback(tex);
			}
		});
	}

	public void ReleaseTexture(string path)
	{
		Entry entry;
		if (path != null && _pool.TryGetValue(path, out entry) && entry.refCount > 0)
		{
			entry.refCount--;
		}
	}

	public void ClearPool(bool force)
	{
		foreach (string path in new List<string>(_pool.Keys))
		{
			Entry entry = _pool[path];
			if (force || entry.refCount == 0)
			{
				EB.Assets.Unload(entry.texture);
				_pool.Remove(path);
			}
		}
	}
}
