// Stand-in for EB's MessengerManager (a Sparx manager): offline no messages and no message of the day arrive.
using System.Collections;

namespace EB
{
	public class MessengerManager
	{
		public int Count { get { return 0; } }
		public void LoadMotd(Action<Hashtable> cb) { cb(null); }
	}
}
