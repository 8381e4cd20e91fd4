// Stand-in for UnityEngine.WWW: reads file:// URLs; anything else fails at once, as there is no network.
using System;
using System.IO;

namespace UnityEngine
{
	public class WWW : IDisposable
	{
		public string url, error;
		public byte[] bytes = new byte[0];
		public WWW(string url)
		{
			this.url = url;
			string f = url.StartsWith("file://") ? url.Substring(7) : null;
			if (f != null && File.Exists(f)) bytes = File.ReadAllBytes(f);
			else error = "Could not resolve host: no network";
		}
		public bool isDone { get { return true; } }
		public float progress { get { return 1f; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
		public Texture2D texture { get { return new Texture2D(0, 0); } }
		public void Dispose() { }
	}
}
