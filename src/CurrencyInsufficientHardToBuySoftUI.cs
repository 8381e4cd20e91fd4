/*
 * Offers a hard-currency purchase when the player lacks hard currency for something. SetParameters
 * records the shortfall, fills the message and starts fetching offers, with the Loading objects
 * shown until OnOffersFetched arrives. That handler keeps hard-currency payouts large enough to
 * cover the shortfall and shows the smallest one. Accepting it sets offerAccepted and starts the
 * purchase behind a blocking dialog. The success, failure and cancel handlers act only when
 * offerAccepted is set: they close the blocking dialog and show a result message.
 */
using UnityEngine;
using System.Collections.Generic;

public class CurrencyInsufficientHardToBuySoftUI : PopupScript
{
    private int missingHardCurrency;
    private StoreCurrencyUI.PurchaseOption displayedOffer = null;
    /// <summary>
    /// Lets the purchase result handlers ignore results for purchases this popup did not start.
    /// </summary>
    private bool offerAccepted = false;
 
    /// <summary>
    /// Write-only: true shows the "Loading" object and hides "DoneLoading", and false does the
    /// reverse.
    /// </summary>
    private bool Loading
    {
        set
        {
            EB.Util.GetObject(gameObject, "Loading").SetActive(value);
            EB.Util.GetObject(gameObject, "DoneLoading").SetActive(!value);
        }
    }

    /// <summary>
    /// Must be called before offers arrive, because OnOffersFetched filters on the stored
    /// shortfall.
    /// </summary>
    public void SetParameters(int missingHardCurrency, int purchaseRivetsQuantity )
    {
        this.missingHardCurrency = missingHardCurrency;
        var localizedBody = EB.Localizer.Format("ID_UI_CURRENCY_INSUFFICIENT_HARD_TO_BUY_SOFT", missingHardCurrency, purchaseRivetsQuantity);

        EB.UIUtils.SetLabelContents(this.gameObject, "LabelBody", localizedBody);
        FetchOffers();
    }

    private void FetchOffers()
    {
        Loading = true;
        EB.Sparx.Hub.Instance.WalletManager.FetchOffers(false);
    }

    public void OnOffersFetched()
    {
        Loading = false;

        // Only hard-currency payouts whose value covers the shortfall are kept. For example, with
        // a shortfall of 40 and payouts of 25, 50 and 100, the options are 50 and 100.
        List<StoreCurrencyUI.PurchaseOption> purchaseoption = new List<StoreCurrencyUI.PurchaseOption>();

        foreach (EB.IAP.Item item in EB.Sparx.Hub.Instance.WalletManager.Payouts)
        {
            if (item.type == EB.IAP.ItemType.Hard && item.value >= missingHardCurrency)
            {
                StoreCurrencyUI.PurchaseOption option = new StoreCurrencyUI.PurchaseOption();
                option.price = item.localizedCost;
                option.currency = CurrencyType.Hard;
                option.quantity = item.value;
                option.notes = EB.Dot.String("notes", item.info, string.Empty);
                option.offer = item;

                purchaseoption.Add(option);
            }
        }
        // Sorting by ascending quantity puts the smallest sufficient offer first. In the example
        // above, that is 50.
        purchaseoption.Sort(CompareOffers);

        GameObject orgObject = EB.Util.GetObjectExactMatch(gameObject, "Offer");
        StoreCurrencyInteractive offer = EB.Util.FindComponent<StoreCurrencyInteractive>(orgObject);
        // With no qualifying payout, the offer object is hidden and displayedOffer keeps its
        // previous value, which starts as null.
        if (purchaseoption.Count >= 1)
        {
            displayedOffer = purchaseoption[0];
            orgObject.SetActive(true);
            offer.purchaseOption = displayedOffer;
        }
        else
        {
            orgObject.SetActive(false);
        }

 
    }

    private static int CompareOffers(StoreCurrencyUI.PurchaseOption option1, StoreCurrencyUI.PurchaseOption option2 )
    {
        // Returns a negative, zero or positive value by subtracting the quantities, which gives
        // ascending order.
        return option1.quantity - option2.quantity;
    }

    public void OnBackButtonPressed(GameObject caller)
    {
        ScreenManager.Instance.ClosePopup();
    }

    public void OnAcceptOffer(GameObject caller)
    {
        offerAccepted = true;
        ScreenManager.Instance.BlockingUI("ID_UI_TRANSACTION_TITLE", "ID_UI_TRANSACTION_BODY");
        // Uses the offer chosen in OnOffersFetched. The blocking dialog opened here is closed by
        // whichever result handler runs.
        EB.Sparx.Hub.Instance.WalletManager.PurchaseOffer(displayedOffer.offer);
    }

    private void OnOfferPurchaseFailed(string error)
    {
        if (!offerAccepted)
        {
            return;
        }
        ScreenManager.Instance.ClosePopup("BlockingUI");
        string localizedBody = error;
        // A null error falls back to the generic failure key. A non-null error is shown as given.
        localizedBody = localizedBody ?? "ID_UI_TRANSACTION_FAILED_UNKOWN";
        ScreenManager.Instance.Confirmation(false, "ID_UI_TRANSACTION_FAILED_TITLE",
                                                    localizedBody, 
                                                    "ID_UI_COMMON_OK", string.Empty, null, true);
    }

    private void OnOfferPurchaseSucceeded()
    {
        if (!offerAccepted)
        {
            return;
        }

        ScreenManager.Instance.ClosePopup("BlockingUI");
        EB.IAP.Item item = displayedOffer.offer;
        // Chooses the soft or hard "bought" message from the offer's currency, with the purchased
        // amount as its argument.
        bool isSoft = displayedOffer.currency == CurrencyType.Soft;
        string localizedBody = EB.Localizer.Format(isSoft ? "ID_UI_CURRENCY_BOUGHT_OFFER_SOFT" : "ID_UI_CURRENCY_BOUGHT_OFFER_HARD", item.value);
        ScreenManager.Instance.Confirmation(false, "ID_UI_CURRENCY_BOUGHT_OFFER_TITLE",
                                                    localizedBody, 
                                                    "ID_UI_COMMON_OK", string.Empty, null, true);
    }

    private void OnOfferPurchaseCanceled()
    {
        if (!offerAccepted)
        {
            return;
        }

        ScreenManager.Instance.ClosePopup("BlockingUI");
        ScreenManager.Instance.Confirmation(false, "ID_UI_TRANSACTION_CANCELED_TITLE",
                                                    "ID_UI_TRANSACTION_CANCELED_BODY",
                                                    "ID_UI_COMMON_OK", string.Empty, null, true);
    }
}
