/*
 * A popup that lets the player choose the hard or the soft currency store. Awake wires the two
 * buttons. Each one runs this popup's outro transition, and only when that completes opens
 * StoreCurrencyUI set to the chosen currency. The back button closes the popup directly.
 */
using UnityEngine;



public class CurrencySelectUI : PopupScript
{
    // Use this for initialization
    void Awake()
    {
        GameObject obj = EB.Util.GetObjectExactMatch(gameObject,"HardButton");
        obj.GetComponent<ButtonScript>().onButtonClick += OnHardCurrencyPressed;

        obj = EB.Util.GetObjectExactMatch(gameObject,"SoftButton");
        obj.GetComponent<ButtonScript>().onButtonClick += OnSoftCurrencyPressed;
        
    }


    public void OnBackButtonPressed(GameObject caller)
    {
        ScreenManager.Instance.ClosePopup();
    }

  
    public void OnSoftCurrencyPressed(GameObject caller)
    {
        // The store opens only after the outro finishes, through GotoSoftCurrency.
        EBUI_TransitionManager.Instance.RunOutroTransitions(this.gameObject, GotoSoftCurrency);

    }
    private void GotoSoftCurrency()
    {
        // Opens the store and sets its currencyType at once, so it shows soft-currency items.
        GameObject popup = ScreenManager.Instance.OpenPopup("StoreCurrencyUI", false, true);
        StoreCurrencyUI store = EB.Util.FindComponent<StoreCurrencyUI>(popup);
        store.currencyType = CurrencyType.Soft;
    }

    public void OnHardCurrencyPressed(GameObject caller)
    {
        // Same sequence as the soft button, ending in GotoHardCurrency.
        EBUI_TransitionManager.Instance.RunOutroTransitions(this.gameObject, GotoHardCurrency);
    }

    private void GotoHardCurrency()
    {
        GameObject popup =  ScreenManager.Instance.OpenPopup("StoreCurrencyUI", false, true);
        StoreCurrencyUI store = EB.Util.FindComponent<StoreCurrencyUI>(popup);
        store.currencyType = CurrencyType.Hard;
    }

}
