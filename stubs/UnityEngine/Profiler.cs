// Stand-in for UnityEngine.Profiler: the size of a texture as 32-bit pixels, other objects 0.
namespace UnityEngine
{
	public static class Profiler
	{
		public static int GetRuntimeMemorySize(Object o) { Texture t = o as Texture; return t == null ? 0 : t.width * t.height * 4; }
	}
}
