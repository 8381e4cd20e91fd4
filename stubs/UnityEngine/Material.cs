// Stand-in for UnityEngine.Material and Shader: keep the shader, colours and texture set on them (nothing is drawn).
using System.Collections.Generic;

namespace UnityEngine
{
	public class Material : Object
	{
		Dictionary<string, Color> colors = new Dictionary<string, Color>();
		public Shader shader;
		public Texture mainTexture;
		public Vector2 mainTextureOffset, mainTextureScale;
		public int renderQueue;
		public Material(Shader shader) { this.shader = shader; name = shader == null ? "" : shader.name; }
		public Material(Material source)
		{
			shader = source.shader;
			name = source.name;
			mainTexture = source.mainTexture;
			colors = new Dictionary<string, Color>(source.colors);
		}
		internal override Object Copy() { return new Material(this); }
		public Color color { get { Color c; return colors.TryGetValue("_Color", out c) ? c : Color.white; } set { colors["_Color"] = value; } }
		public void SetColor(string n, Color c) { colors[n] = c; }
		public Color GetColor(string n) { Color c; colors.TryGetValue(n, out c); return c; }
		// Nothing reads these values back.
		public void SetVector(string n, Vector4 v) { }
		public void SetFloat(string n, float f) { }
	}

	public class Shader : Object
	{
		public bool isSupported { get { return true; } }
		/// <summary>
		/// Any name gives a shader here, while Unity returns null when no shader has that name.
		/// </summary>
		public static Shader Find(string name) { return new Shader { name = name }; }
	}
}
