// Stand-in for UnityEngine.Renderer and MeshRenderer: keep their materials and flags (nothing is drawn).
namespace UnityEngine
{
	public class Renderer : Component
	{
		[SerializeField] Material[] mats = new Material[0];
		public bool enabled = true;
		public Material material
		{
			get
			{
				if (mats.Length == 0) mats = new Material[] { new Material((Shader)null) };
				return mats[0];
			}
			set { mats = new Material[] { value }; }
		}
		public Material sharedMaterial { get { return material; } set { material = value; } }
		public Material[] materials { get { return mats; } set { mats = value; } }
	}

	public class MeshRenderer : Renderer
	{
	}
}
