// Stand-in for UnityEngine.RenderTexture: a render target that keeps its size (nothing is drawn).
namespace UnityEngine
{
	public class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite)
		{
			this.width = width;
			this.height = height;
		}
		public static RenderTexture active;
		public bool Create() { return true; }
	}

	public enum RenderTextureFormat { ARGB32 }
	public enum RenderTextureReadWrite { Default }
}
