// Stand-in for EB Sparx's GachaManager: offline the server defines no gacha sets, so boxes are unknown; tokens are inventory items.
namespace EB.Sparx
{
	public abstract class GachaConfig
	{
		public abstract string[] Groups { get; }
	}

	public class GachaManager
	{
		public GachaSet GetGachaSet(string group) { return null; }

		public int GetTokenCount(string token) { return Hub.Instance.InventoryManager.GetCount(token); }

		public void AddTokenForBox(string group, string box, EB.Action<string, int> cb) { cb("unknown gacha box " + group + "/" + box, 0); }

		public void PickFromBox(string group, string set, string box, string payment, EB.Action<string, GachaPickResult> cb) { cb("unknown gacha box " + group + "/" + box, null); }

		public void RebuildSets(EB.Action<string> cb) { cb(null); }

		public void GetServerTimestamp(EB.Action<string, string> cb) { cb(null, string.Empty); }
	}
}
