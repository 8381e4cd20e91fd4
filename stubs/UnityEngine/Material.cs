// Stand-in for UnityEngine.Material and Shader: keep the colour, textures and values set on them.
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		Dictionary<string, object> props = new Dictionary<string, object>();
		public Shader shader;
		public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			props = new Dictionary<string, object>(source.props);
		}
		internal override Object Copy() { return new Material(this); }
		T Get<T>(string n) { object v; return props.TryGetValue(n, out v) ? (T)v : default(T); }
		public Color color { get { return HasProperty("_Color") ? GetColor("_Color") : Color.white; } set { SetColor("_Color", value); } }
		public Texture mainTexture { get { return GetTexture("_MainTex"); } set { SetTexture("_MainTex", value); } }
		public bool HasProperty(string n) { return props.ContainsKey(n); }
		public void SetColor(string n, Color c) { props[n] = c; }
		public Color GetColor(string n) { return Get<Color>(n); }
		public void SetTexture(string n, Texture t) { props[n] = t; }
		public Texture GetTexture(string n) { return Get<Texture>(n); }
		public Vector2 mainTextureOffset { get { return Get<Vector2>("_MainTex_ST_Offset"); } set { props["_MainTex_ST_Offset"] = value; } }
		public Vector2 mainTextureScale { get { return HasProperty("_MainTex_ST_Scale") ? Get<Vector2>("_MainTex_ST_Scale") : Vector2.one; } set { props["_MainTex_ST_Scale"] = value; } }
		public int renderQueue = 2000;
		public void SetVector(string n, Vector4 v) { props[n] = v; }
		public void SetFloat(string n, float f) { props[n] = f; }
	}

	public class Shader : Object
	{
		public bool isSupported { get { return true; } }
		public static Shader Find(string name) { return new Shader { name = name }; }
	}
}
