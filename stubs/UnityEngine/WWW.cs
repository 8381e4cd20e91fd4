// Stand-in for UnityEngine.WWW: there is no network, and the game reads only the texture, which comes back blank.
using System;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		public WWW(string url) { }
		public Texture2D texture { get { return new Texture2D(0, 0); } }
		public void Dispose() { }
	}
}
