// Stand-in for EB Sparx's WalletManager: a hard-currency balance kept in memory; the store's offers are plain data beside
// it (offers.json, its configuration); billing answers unpaid.
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace EB.Sparx
{
	public class WalletManager
	{
		IAP.Item[] _payouts;

		public int Balance { get; private set; }

		public IAP.Item[] Payouts
		{
			get
			{
				if (_payouts != null) return _payouts;
				List<IAP.Item> items = new List<IAP.Item>();
				foreach (Hashtable h in (ArrayList)JSON.Parse(File.ReadAllText(Path.Combine(System.AppContext.BaseDirectory, "offers.json"))))
				{
					items.Add(new IAP.Item { type = (IAP.ItemType)System.Enum.Parse(typeof(IAP.ItemType), Dot.String("type", h, "")), value = Dot.Integer("value", h, 0), cost = Dot.Single("cost", h, 0f), localizedCost = Dot.String("localizedCost", h, ""), show = true, info = Dot.Object("info", h, new Hashtable()) });
				}
				return _payouts = items.ToArray();
			}
		}

		// Raised when offers have been fetched and when a real-money purchase has failed (with its error, or null).
		public event System.Action OffersFetched;
		public event System.Action<string> OfferPurchaseFailed;

		public void Credit(int amount, string reason) { Balance += amount; }

		public bool Debit(int amount, string reason)
		{
			if (amount > Balance) return false;
			Balance -= amount;
			return true;
		}

		// The balance lives here, so there is nothing to fetch.
		public void Fetch() { }

		public void FetchOffers(bool force)
		{
			if (OffersFetched != null) OffersFetched();
		}

		public void PurchaseOffer(IAP.Item offer)
		{
			EB.Debug.Log("WalletManager: " + offer.value + " for " + offer.localizedCost + " answers unpaid");
			if (OfferPurchaseFailed != null) OfferPurchaseFailed(null);
		}

		public void GetOfferUrl(string offerName, EB.Action<string, string> cb) { cb("offline", null); }
	}
}
