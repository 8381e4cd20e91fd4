// Stand-in for UnityEngine.TextAsset: the text of a data file.
namespace UnityEngine
{
	public class TextAsset : Object
	{
		internal byte[] data;
		public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }
	}
}
