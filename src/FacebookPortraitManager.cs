/*
 * Hands portrait textures to callers by path through a callback. Repeat requests are served from a
 * static in-memory pool, and new ones are loaded through TexturePoolManager. Each pooled entry
 * records when it was last requested; once the pool exceeds its size limit, the entry with the
 * oldest time is destroyed and removed. Failed loads and textures rejected by IsValidPortrait get
 * a placeholder and are not pooled. That placeholder is loaded by Init, so Init must run first for
 * it to be non-null.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Text;

/**
 * Static class for loading and caching Facebook portraits.
 * Loaded portraits are kept in a pool; when the pool grows
 * too large the least recently used portrait is evicted.
 * */
public static class FacebookPortraitManager
{
    private const int POOL_SIZE = 50;

    private class PortraitInfo
    {
        public float time;
        public string path;
        public Texture2D texture;
    }

    static List<PortraitInfo> _texturePool = new List<PortraitInfo>(POOL_SIZE);

    private static Texture2D unknownPortraitTexture = null;

    public static void Init()
    {
        string resourcePath = "Textures/fb_unknownportrait";
        unknownPortraitTexture = UnityEngine.Resources.Load(resourcePath) as Texture2D;
    }

    public static void Load(string path, EB.Action<Texture2D> cb)
    {
        PortraitInfo pi = _texturePool.Find( o => o.path.Equals(path) );

        if (pi != null)
        {
            // A cache hit refreshes the timestamp, making this portrait the newest for eviction,
            // and the callback runs immediately.
            pi.time = Time.realtimeSinceStartup;
            cb(pi.texture);
        }
        else
        {
            EB.Debug.Log("Loading texture for " + path);
            // On a miss the callback runs later, from inside the loader's own callback.
            TexturePoolManager.Instance.LoadTexture(path, (Texture2D loadedTexture) =>
            {
                if (loadedTexture == null)
                {
                    cb(unknownPortraitTexture);
                    return;
                }

                if (IsValidPortrait(loadedTexture))
                {
                    pi = new PortraitInfo();
                    pi.time = Time.realtimeSinceStartup;
                    pi.path = path;
                    pi.texture = loadedTexture;
                    _texturePool.Add(pi);
         
                    // Eviction runs after the add and removes one entry, so the pool is back at
                    // POOL_SIZE entries afterwards.
                    if (_texturePool.Count > POOL_SIZE) 
                        Evict();

                    DebugPrintInfo();

                    cb(pi.texture);
                }
                else
                {
                    cb(unknownPortraitTexture);
                }
            });
        }
    }

    static bool IsValidPortrait(Texture2D tex)
    {
        // Textures exactly 8 by 8 pixels are treated as not being a portrait.
        return !(tex.width == 8 && tex.height == 8);
    }

    /// <summary>
    /// Destroys every pooled texture, so callers still holding one are left with a destroyed
    /// object.
    /// </summary>
    public static void FlushAll()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("FacebookPortraitManager flushing:");
        foreach (PortraitInfo pi in _texturePool)
        {
            sb.AppendLine(" PortraitInfo [" + pi.path + "]: t[" + pi.time + "], s[" + Profiler.GetRuntimeMemorySize(pi.texture) + "]");
            GameObject.Destroy(pi.texture);
        }

        EB.Debug.Log(sb.ToString());

        _texturePool.Clear();
    }

    static void DebugPrintInfo()
    {
        StringBuilder sb = new StringBuilder();
        sb.AppendLine("Currently loaded portraits:");
       
        foreach (PortraitInfo pi in _texturePool)
        {
            sb.AppendLine("PortraitInfo [" + pi.path + "]: t[" + pi.time + "], s[" + Profiler.GetRuntimeMemorySize(pi.texture) + "]");
        }

        EB.Debug.Log(sb.ToString());
    }

    static void Evict()
    {
        if (_texturePool.Count > 0)
        {
            // An ascending sort puts the least recently requested entry at index 0; the pool order
            // changes as a side effect.
            _texturePool.Sort((PortraitInfo x, PortraitInfo y) => { return x.time.CompareTo(y.time); });
            PortraitInfo evictee = _texturePool[0];
            EB.Debug.Log("Evicting PortraitInfo [" + evictee.path + "]: t[" + evictee.time + "], s[" + Profiler.GetRuntimeMemorySize(evictee.texture) + "]");
            GameObject.Destroy(evictee.texture);
            _texturePool.RemoveAt(0);
        }
    }
}
