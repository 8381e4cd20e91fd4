// Stand-in for SmoothMoves' TextureAtlas: its material and, per texture, a name, a GUID and a UV rectangle.
using System.Collections.Generic;
using UnityEngine;

namespace SmoothMoves
{
	public class TextureAtlas : Object
	{
		public Material material;
		public List<string> textureNames = new List<string>();
		public List<string> textureGUIDs = new List<string>();
		public List<Rect> uvs = new List<Rect>();

		public string GetTextureGUIDFromName(string textureName)
		{
			int i = textureNames.IndexOf(textureName);
			return i < 0 ? "" : textureGUIDs[i];
		}

		public int GetTextureIndex(string guid)
		{
			return textureGUIDs.IndexOf(guid);
		}
	}
}
