using EB.Sparx;
using UnityEngine;

// Spends hard currency (gears) from the server wallet for the store and upgrade screens, and passes
// the wallet's news (offers fetched, purchase failed) on to the open screens.
public class WalletListener : MonoBehaviour
{
	public static WalletListener Instance { get; private set; }

	void Awake()
	{
		Instance = this;
		Hub.Instance.WalletManager.OffersFetched += OnOffersFetched;
		Hub.Instance.WalletManager.OfferPurchaseFailed += OnOfferPurchaseFailed;
	}

	void OnOffersFetched()
	{
		ScreenManager.Instance.BroadcastMessage("OnOffersFetched", SendMessageOptions.DontRequireReceiver);
	}

	void OnOfferPurchaseFailed(string error)
	{
		ScreenManager.Instance.BroadcastMessage("OnOfferPurchaseFailed", error, SendMessageOptions.DontRequireReceiver);
	}

	// Takes 'cost' gears from the wallet if the balance covers it; tells the caller whether it did.
	public void Debit(int cost, string reason, EB.Action<bool> onComplete)
	{
		bool ok = Hub.Instance.WalletManager.Debit(cost, reason);
		EB.Debug.Log("WalletListener: debit " + cost + " for '" + reason + "': " + ok);
		onComplete(ok);
	}

	// Buys an offer of rivets with gears; the open screens hear how it went.
	public void PurchaseSoftWithHard(EB.IAP.Item offer)
	{
		Debit((int)offer.cost, "soft: " + offer.value, delegate(bool ok)
		{
			if (ok)
			{
				Profile.Instance.AddSoftCurrency(offer.value);
				Profile.Instance.Save();
				ScreenManager.Instance.BroadcastMessage("OnOfferPurchaseSucceeded", SendMessageOptions.DontRequireReceiver);
			}
			else
			{
				OnOfferPurchaseFailed(null);
			}
		});
	}
}
