// Stand-in for EB Sparx's GachaManager: the offline server holds its gacha sets as plain data beside it (gacha.json, its
// configuration: a prize is an inventorydb item, or "sc" rivets), versioned by the clock when built. Tokens are inventory
// items; a pick takes the box's tokens, draws a prize by its weight and credits an item prize to the inventory.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace EB.Sparx
{
	public abstract class GachaConfig
	{
		public abstract string[] Groups { get; }
	}

	public class GachaManager
	{
		string _version;
		readonly Dictionary<string, GachaSet> _sets = new Dictionary<string, GachaSet>();
		readonly Dictionary<GachaBox, ArrayList> _prizes = new Dictionary<GachaBox, ArrayList>();

		public GachaSet GetGachaSet(string group)
		{
			if (_version == null) RebuildSets(null);
			GachaSet set;
			return _sets.TryGetValue(group, out set) ? set : null;
		}

		public int GetTokenCount(string token) { return Hub.Instance.InventoryManager.GetCount(token); }

		public void AddTokenForBox(string group, string box, EB.Action<string, int> cb)
		{
			GachaBox b = Box(group, box);
			if (b == null) cb("unknown gacha box " + group + "/" + box, 0);
			else cb(null, Hub.Instance.InventoryManager.AddItem(b.Token, 1));
		}

		public void PickFromBox(string group, string set, string box, string payment, EB.Action<string, GachaPickResult> cb)
		{
			GachaBox b = Box(group, box);
			InventoryManager inventory = Hub.Instance.InventoryManager;
			if (b == null) { cb("unknown gacha box " + group + "/" + box, null); return; }
			if (payment == "token" && inventory.GetCount(b.Token) < b.Tokens.Cost) { cb("not enough " + b.Token, null); return; }
			if (payment == "token") inventory.UseItem(b.Token, b.Tokens.Cost);

			int total = 0;
			foreach (Hashtable p in _prizes[b]) total += Dot.Integer("weight", p, 1);
			int roll = UnityEngine.Random.Range(0, total);
			Hashtable prize = null;
			foreach (Hashtable p in _prizes[b])
			{
				prize = p;
				if ((roll -= Dot.Integer("weight", p, 1)) < 0) break;
			}
			string item = StringUtil.SafeKey(Dot.String("item", prize, ""));
			GachaPickResult r = new GachaPickResult { RewardType = Dot.String("type", prize, item), RewardData = item, RewardCount = Dot.Integer("count", prize, 1) };
			if (item.Length > 0) inventory.AddItem(item, r.RewardCount);
			r.PaymentBalance = inventory.GetCount(b.Token);
			r.SoftCurrentToPay = payment == "token" ? 0 : b.SoftCurrency.Cost;
			EB.Debug.Log("Gacha server: " + group + "/" + b.Name + " paid by " + (payment == "token" ? b.Token : "currency") + " gives " + r.RewardCount + " " + r.RewardType);
			cb(null, r);
		}

		// Reads the sets anew, stamped with the clock.
		public void RebuildSets(EB.Action<string> cb)
		{
			Hashtable config = (Hashtable)JSON.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "gacha.json")));
			_version = Time.Now.ToString();
			_sets.Clear();
			_prizes.Clear();
			foreach (DictionaryEntry g in config)
			{
				GachaSet set = new GachaSet { Name = g.Key.ToString(), Version = _version, AttractImages = new List<string>() };
				foreach (object a in Dot.Array("attract", g.Value, new ArrayList())) set.AttractImages.Add(a.ToString());
				foreach (Hashtable h in Dot.Array("boxes", g.Value, new ArrayList()))
				{
					GachaBox b = new GachaBox { Name = Dot.String("name", h, ""), Token = Dot.String("token", h, ""), DisplayName = Dot.String("display", h, ""), BannerText = Dot.String("banner", h, ""), Index = set.Boxes.Count, MinLevel = Dot.Integer("level", h, 1), Multiplier = Dot.Single("multiplier", h, 1f) };
					b.HasBanner = b.BannerText.Length > 0;
					b.Tint = UnityEngine.Color.white;
					b.Tokens.Cost = Dot.Integer("tokens", h, 1);
					b.SoftCurrency.Cost = Dot.Integer("soft", h, 0);
					b.HardCurrency.Cost = Dot.Integer("hard", h, 0);
					foreach (Hashtable p in Dot.Array("prizes", h, new ArrayList()))
					{
						string item = StringUtil.SafeKey(Dot.String("item", p, ""));
						GachaPossiblePrize prize = new GachaPossiblePrize { Type = Dot.String("type", p, item), Data = item };
						b.PossiblePrizes.Add(prize);
						set.PossiblePrizes.Add(prize);
					}
					_prizes[b] = Dot.Array("prizes", h, new ArrayList());
					set.Boxes.Add(b);
				}
				_sets[g.Key.ToString()] = set;
			}
			if (cb != null) cb(null);
		}

		public void GetServerTimestamp(EB.Action<string, string> cb)
		{
			if (_version == null) RebuildSets(null);
			cb(null, _version);
		}

		GachaBox Box(string group, string box)
		{
			GachaSet set = GetGachaSet(group);
			return set == null ? null : set.GetBox(box);
		}
	}
}
