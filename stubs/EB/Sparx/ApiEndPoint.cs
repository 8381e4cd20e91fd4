// Stand-in for EB Sparx's ApiEndPoint: offline there is no server address and no session data.
namespace EB.Sparx
{
	public class ApiEndPoint
	{
		public string Url { get { return string.Empty; } }
		public string GetData(string key) { return null; }
	}
}
