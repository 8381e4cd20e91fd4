// Stand-in for EB's IAP items: an offer the store shows (real-money or for currency).
using System.Collections;

namespace EB.IAP
{
	public enum ItemType { IAP, Payout, Hard }

	public class Item
	{
		public ItemType type;
		public int value;
		public float cost;
		public string localizedCost;
		public bool show;
		public Hashtable info;
	}
}
