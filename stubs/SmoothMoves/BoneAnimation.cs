// Stand-in for SmoothMoves' BoneAnimation: plays its clips through the object's Animation (added when missing, as
// SmoothMoves bakes its clips into one), keeps its bones as child transforms and swaps its materials. Nothing is
// drawn, so texture, atlas, colour and visibility changes have nothing to change.
using UnityEngine;

namespace SmoothMoves
{
	public class BoneAnimation : MonoBehaviour
	{
		public Material[] mMaterials = new Material[0];
		public bool updateColors;

		void Awake()
		{
			if (animation == null) gameObject.AddComponent<Animation>();
		}

		public AnimationState this[string clipName] { get { return animation[clipName]; } }
		public bool isPlaying { get { return animation.isPlaying; } }
		public bool IsPlaying(string clipName) { return animation.IsPlaying(clipName); }
		public void Play(string clipName) { animation.Play(clipName); }
		public void Play(string clipName, PlayMode mode) { animation.Play(clipName, mode); }
		public void Stop() { animation.Stop(); }

		public void Stop(string clipName)
		{
			if (animation.IsPlaying(clipName)) animation.Stop();
		}

		// A bone is the child transform named after it; a rig without that bone gets an empty one.
		public Transform GetBoneTransform(string boneName)
		{
			Transform t = Find(transform, boneName);
			if (t == null)
			{
				t = new GameObject(boneName).transform;
				t.parent = transform;
			}
			return t;
		}

		static Transform Find(Transform t, string name)
		{
			foreach (Transform c in t)
			{
				if (c.name == name) return c;
				Transform f = Find(c, name);
				if (f != null) return f;
			}
			return null;
		}

		public void HideBone(string boneName, bool hide) { }
		public void SwapBoneTexture(string boneName, string originalAtlasName, string originalTextureName, string newAtlasName, string newTextureName) { }
		public void RestoreBoneTexture(string boneName) { }
		public void SwapTexture(TextureAtlas originalAtlas, string originalGUID, TextureAtlas newAtlas, string newGUID, bool cycle) { }

		public void SwapMaterial(Material oldMaterial, Material newMaterial)
		{
			for (int i = 0; i < mMaterials.Length; i++) if (mMaterials[i] == oldMaterial) mMaterials[i] = newMaterial;
		}

		public void AddAtlas(TextureAtlas atlas) { }
		public void ClearAddedAtlases() { }
		public void GenerateMesh() { }
		public void SetMeshColor(Color color) { }
	}
}
