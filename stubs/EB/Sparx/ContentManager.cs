// Stand-in for EB Sparx's ContentManager: offline there is never new downloadable content.
namespace EB.Sparx
{
	public class ContentManager
	{
		public static void CheckForNewContent(EB.Action<bool> cb) { cb(false); }
	}
}
