// Stand-in for EB Sparx's WalletManager: a hard-currency balance kept in memory; billing answers unpaid and offers are empty.
namespace EB.Sparx
{
	public class WalletManager
	{
		public int Balance { get; private set; }
		public IAP.Item[] Payouts { get { return new IAP.Item[0]; } }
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
			if (OfferPurchaseFailed != null) OfferPurchaseFailed(null);
		}

		public void GetOfferUrl(string offerName, EB.Action<string, string> cb) { cb("offline", null); }
	}
}
