/*
 * Lets the player pick a display name, either for free or for hard currency. OnStart sets the
 * validator, wires the Done and currency buttons and leaves only one of them visible. Either
 * button disables input and sends the name to the login manager. A paid pick only sets shouldPay;
 * the debit itself happens in OnClose, which closes only once the wallet reports success.
 * ReportLoginError clears shouldPay, and its dialog callback turns input back on.
 */
using UnityEngine;
using EB;
using EB.Sparx;

// for changing name
public class ChangeNameUI : PopupScript {

    public string Email;
    public string Password;

    private bool shouldPay = false;

    string oldUserName;

    /// <summary>
    /// Reads and writes the UIInput under "Input_Name", looking it up again on every access.
    /// </summary>
    private string Name {
        get {
            GameObject input = EB.Util.GetObjectExactMatch(gameObject, "Input_Name");
            UIInput inputName = EB.Util.FindComponent<UIInput>(input);
            return inputName.text;
        } set {
            GameObject input = EB.Util.GetObjectExactMatch(gameObject, "Input_Name");
            UIInput inputName = EB.Util.FindComponent<UIInput>(input);
            inputName.text = value;
        }
    }

    /// <summary>
    /// Write-only switch for the colliders of the name field, the Done button and the close button,
    /// so nothing can be pressed while a name request is pending; OnLoginErrorClosed enables them
    /// again.
    /// </summary>
    public bool InputHandlingEnabled {
        set {
            GameObject input = EB.Util.GetObjectExactMatch(gameObject, "Input_Name");
            Collider collider = EB.Util.FindComponent<UnityEngine.Collider>(input);
            collider.enabled = value;
            GameObject buttonDone = EB.Util.GetObjectExactMatch(gameObject, "ButtonDone");
            collider = EB.Util.FindComponent<UnityEngine.Collider>(buttonDone);
            collider.enabled = value;
            GameObject xButton = EB.Util.GetObjectExactMatch(gameObject, "CloseButton");
            collider = EB.Util.FindComponent<UnityEngine.Collider>(xButton);
            collider.enabled = value;
        }
    }

    private bool canPurchase
    {
        get
        {
            // True when the balance covers the cost, e.g. a balance of 50 against a cost of 50
            // passes, 49 does not.
            return Profile.Instance.HardCurrency >= Tuning.Instance.NameChangeCost;
        }
    }

    protected override void OnStart() {
        base.OnStart();
        GameObject input = EB.Util.GetObjectExactMatch(gameObject, "Input_Name");
        UIInput inputName = EB.Util.FindComponent<UIInput>(input);
        inputName.validator = EB.UIUtils.TextValidatorForName;

        GameObject button = EB.Util.GetObjectExactMatch(gameObject, "ButtonDone");
        ButtonScript buttonScript = EB.Util.FindComponent<ButtonScript>(button);
        buttonScript.onButtonClick += OnSelect;

        button = EB.Util.GetObjectExactMatch(gameObject, "ButtonHardCurrency");
        buttonScript = EB.Util.FindComponent<ButtonScript>(button);

        EB.UIUtils.SetLabelContents(button, "LabelAmount", Tuning.Instance.NameChangeCost.ToString());

        buttonScript.onButtonClick += OnPurchase;

        oldUserName = EB.Sparx.Hub.Instance.LoginManager.LocalUser.Name;
        
        // A player still on the default or an empty name keeps the free Done button and loses the
        // paid one; anyone else gets only the paid button.
        if(oldUserName == EB.Localizer.GetString("ID_UI_HOME_DEFAULT_NAME") || string.IsNullOrEmpty(EB.Sparx.Hub.Instance.LoginManager.LocalUser.Name))
        {
            button.SetActive(false);
        }
        else
        {
            GameObject button2 = EB.Util.GetObjectExactMatch(gameObject, "ButtonDone");
            button2.SetActive(false);
        }

        // With no name yet the close button is hidden as well, so the popup can only be left by
        // choosing a name.
        if(string.IsNullOrEmpty(EB.Sparx.Hub.Instance.LoginManager.LocalUser.Name))
        {
            button = EB.Util.GetObjectExactMatch(gameObject, "CloseButton");
            button.SetActive(false);
        }

        // The current name goes through the field's validator before it is shown, so characters
        // the validator rejects are dropped from the prefill.
        if (EB.Sparx.Hub.Instance.LoginManager.LocalUser != null && !string.IsNullOrEmpty(EB.Sparx.Hub.Instance.LoginManager.LocalUser.Name))
			Name = ValidateName(EB.Sparx.Hub.Instance.LoginManager.LocalUser.Name);
    }

    public void OnSelect(GameObject caller) {
        InputHandlingEnabled = false;
        EB.Sparx.Hub.Instance.LoginManager.SelectName(Name);
        Profile.Instance.recentRename = true;
    }

    public void OnPurchase(GameObject caller)
    {
        // Resubmitting the unchanged name goes through without setting shouldPay, so it is not
        // charged.
        if (Name == oldUserName)
        {
            InputHandlingEnabled = false;
            EB.Sparx.Hub.Instance.LoginManager.SelectName(Name);
            Profile.Instance.recentRename = true;
        }
        else if (canPurchase)
        {
            shouldPay = true;

            InputHandlingEnabled = false;
            EB.Sparx.Hub.Instance.LoginManager.SelectName(Name);
            Profile.Instance.recentRename = true;

        }
        else if(!canPurchase)
        {
            InsufficientCurrency(CurrencyType.Hard, Tuning.Instance.NameChangeCost);
        }
    }
    
    private void InsufficientCurrency(CurrencyType currencyType, int cost)
    {
        // The blocking popup is closed first so the shortage prompt is not left behind it.
        ScreenManager.Instance.ClosePopup("BlockingUI");
        GameObject popup = ScreenManager.Instance.OpenPopup("CurrencyInsufficientUI", true, true, false, true);

        if (popup != null)
        {
            CurrencyInsufficientUI currencyInsufficientUI = EB.Util.FindComponent<CurrencyInsufficientUI>(popup);
            currencyInsufficientUI.SetInfo(currencyType, cost);
        }
    }

    public void OnUserClose(GameObject caller) {
        ClosePopup();   // get this event even if I DIDN'T open the popup
    }

    void ReportLoginError(string msg) {
        GameObject cdui = ScreenManager.Instance.OpenPopup("ConfirmationDialogUI", true, true, false, true);
        ConfirmationDialogUI confirmationDialog = EB.Util.FindComponent<ConfirmationDialogUI>(cdui);

        confirmationDialog.SetParameters(
            false,
            msg,
            "ID_UI_LOGIN_ERROR_TITLE",
            "ID_UI_COMMON_OK",
            string.Empty);

        confirmationDialog.callback = OnLoginErrorClosed;

        // In case the request failed on select, make sure you
        // don't pay for it

        shouldPay = false;
    }

    protected override void OnClose() {
        if (shouldPay) {
			// The debit completes through a callback; the popup closes only on success, otherwise
			// the currency prompt opens and this popup stays.
			WalletListener.Instance.Debit(Tuning.Instance.NameChangeCost, "Increase Energy Limit", 
				SafeAction.Wrap<bool>(this,
	            (bool result) => {
					if (result) {
						base.OnClose();
					} else {
		                InsufficientCurrency(CurrencyType.Hard, Tuning.Instance.NameChangeCost);
					}
				}));
        } else {
            base.OnClose();
        }
    }

    void OnLoginErrorClosed(ConfirmationDialogUI.ButtonIds b) {
        InputHandlingEnabled = true;
    }

    /// <summary>
    /// Rebuilds the text one character at a time, passing the validator the text accepted so far; a
    /// '\0' result drops that character, so a validator rejecting spaces would turn "Al Bo" into
    /// "AlBo".
    /// </summary>
    private string ValidateName(string text) {
        GameObject input = EB.Util.GetObjectExactMatch(gameObject, "Input_Name");
        UIInput inputName = EB.Util.FindComponent<UIInput>(input);
        if (inputName.validator != null) {
            string finalText = string.Empty;
            for (int i = 0; i < text.Length; ++i) {
                char newChar = text[i];
                newChar = inputName.validator(finalText, newChar);
                if (newChar != '\0') {
                    finalText += newChar;
                }
            }
            return finalText;
        } else {
            return text;
        }
    }
}
