// Stand-in for UnityEngine.Texture and Texture2D: blank images that keep their size and pixels.
namespace UnityEngine
{
	public class Texture : Object
	{
		public int width, height;
		public TextureWrapMode wrapMode;
		public Vector2 texelSize { get { return new Vector2(width == 0 ? 0f : 1f / width, height == 0 ? 0f : 1f / height); } }
	}

	public class Texture2D : Texture
	{
		Color[] pixels;
		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			pixels = new Color[width * height];
		}
		internal override Object Copy()
		{
			Texture2D t = (Texture2D)base.Copy();
			t.pixels = (Color[])pixels.Clone();
			return t;
		}
		/// <summary>
		/// Always clamps out-of-range coordinates, whereas Unity clamps or repeats by wrapMode.
		/// </summary>
		public Color GetPixel(int x, int y) { return pixels.Length == 0 ? new Color() : pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)]; }
		public void SetPixel(int x, int y, Color c) { if (x >= 0 && y >= 0 && x < width && y < height) pixels[y * width + x] = c; }
		public Color[] GetPixels() { return (Color[])pixels.Clone(); }
		public void Apply() { }
	}

	public enum TextureWrapMode { Clamp = 1 }
}
