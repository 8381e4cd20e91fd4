// Stand-in for UnityEngine.RenderTexture: a render target that keeps its size (nothing is drawn).
namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		public int depth;
		public RenderTexture(int width, int height, int depth)
		{
			this.width = width;
			this.height = height;
			this.depth = depth;
		}
		public RenderTextureFormat format;
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) : this(width, height, depth) { this.format = format; }
		public static RenderTexture active { get; set; }
		public bool Create() { return true; }
		public void Release() { }
	}

	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, RGB565 = 4, ARGB4444 = 5, Default = 7 }
	public enum RenderTextureReadWrite { Default, Linear, sRGB }
}
