/*
 * A popup telling the player they lack a currency, with a button that leads to the store for that
 * currency. SetInfo stores the currency and builds the title and body keys from fixed prefixes
 * plus the currency name in upper case. Buy More runs the outro, then opens the store set to the
 * stored currency.
 */
using UnityEngine;



public class CurrencyInsufficientUI : PopupScript
{
    const string TitlePrefix = "ID_UI_CURRENCY_INSUFFICIENT_TITLE_";
    const string BodyPrefix = "ID_UI_CURRENCY_INSUFFICIENT_BODY_";

    private CurrencyType currencyType = CurrencyType.Hard;

    protected override void OnStart()
    {
        base.OnStart();
        GameObject buyMoreButton = EB.Util.GetObjectExactMatch(gameObject,"ButtonBuyMore");
        ButtonScript buttonScript = EB.Util.FindComponent<ButtonScript>(buyMoreButton);
        buttonScript.onButtonClick += OnBuyMorePressed;
    }

    public void SetInfo(CurrencyType currencyType, int attemptedPurchaseCost )
    {
        this.currencyType = currencyType;
        // For example, CurrencyType.Hard gives the title key
        // ID_UI_CURRENCY_INSUFFICIENT_TITLE_HARD.
        EB.UIUtils.SetLabelContents(this.gameObject, "LabelTitle", TitlePrefix + currencyType.ToString().ToUpper() );
        EB.UIUtils.SetLabelContents(this.gameObject, "LabelBody", BodyPrefix + currencyType.ToString().ToUpper() );
    }

    public void OnBuyMorePressed(GameObject caller)
    {
        EBUI_TransitionManager.Instance.RunOutroTransitions(this.gameObject, OnTransitionOutToCurrencyStore);
    }

    private void OnTransitionOutToCurrencyStore()
    {
        base.OnTransitionOutComplete();
        GameObject popup = ScreenManager.Instance.OpenPopup("StoreCurrencyUI", true, true);
        StoreCurrencyUI store = EB.Util.FindComponent<StoreCurrencyUI>(popup);
        // The store receives whichever currency SetInfo stored, defaulting to Hard if SetInfo was
        // never called.
        store.currencyType = this.currencyType;
    }
}
