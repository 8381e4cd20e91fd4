/*
 * Popup for buying one robot part with soft or hard currency. SetParameters fills in the prices
 * and art from the part's metadata. Each buy handler opens a blocking wait popup and sends a
 * purchase request whose result goes to OnTransactionComplete. On success that method equips the
 * part on the parent MyRobotUI and shows a celebration dialog; on failure it shows an
 * insufficient-currency popup. The fields cost and buyWithHard record the last purchase attempted,
 * and EnableInput and RunTutorial toggle input gating and tutorial mode.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EB;

public class MyRobotPartUI : PopupScript
{
  /// <summary>
  /// Records which currency the last purchase used; when false, OnTransactionComplete reports Soft
  /// in the insufficient-currency popup.
  /// </summary>
  private bool buyWithHard = true;
  private bool buyWithSoft = false;
  /// <summary>
  /// Price of the last attempted purchase, passed to the insufficient-currency popup if the
  /// purchase fails.
  /// </summary>
  private int cost;
  private CharacterDB.MetaData metadata;
  private MyRobotUI parentScreenMR;
  /// <summary>
  /// Background sprite of the SoftCurrency button, dimmed by UpdateSoftCurrency.
  /// </summary>
  private GameObject buySoft = null;

  bool _runningTutorial = false;
  /// <summary>
  /// While false, the buy, close and upgrade handlers ignore clicks.
  /// </summary>
  bool _enableInput = true;
  float previewItemUpgradeProgress = 0;

  /// <summary>
  /// buySoft must be found here before SetParameters runs, because SetParameters calls
  /// UpdateSoftCurrency, which reads it.
  /// </summary>
  private void Awake ()
  {
    // Set up the event listeners.
    Util.GetObjectExactMatch (gameObject, "SoftCurrency").GetComponent<ButtonScript> ().onButtonClick += OnBuyWithSoft;
    Util.GetObjectExactMatch (gameObject, "HardCurrency").GetComponent<ButtonScript> ().onButtonClick += OnBuyWithHard;
   
    GameObject currencyButton = Util.GetObjectExactMatch (gameObject, "SoftCurrency");
    buySoft = Util.GetObjectExactMatch (currencyButton, "Background");

    GameObject freeButton = Util.GetObjectExactMatch (gameObject, "FreeButton");
    UILabel lbl = Util.FindComponent<UILabel>(freeButton);
    lbl.text = "ID_UI_PART_UPGRADE_FREE";

    // The free button starts hidden; RunTutorial(true) shows it and hides both price buttons.
    NGUITools.SetActive(freeButton, false);
  }

  /// <summary>
  /// Must be called before any buy handler runs, since they all read metadata.
  /// </summary>
  public void SetParameters (CharacterDB.MetaData m, MyRobotUI p)
  {
    metadata = m;
    parentScreenMR = p;

    // we need to hide the coin stuff because the item is over
    // the soft currency threshold
    if (metadata.coins == 0 || metadata.coins >= Tuning.Instance.HiddenSoftCostThreshold)
    {
      Util.GetObjectExactMatch (gameObject, "SoftCurrency").SetActive(false);

      GameObject currency = Util.GetObjectExactMatch(gameObject, "HardCurrency");
      Vector3 lp = currency.transform.localPosition;
      lp.x = 0;
      currency.transform.localPosition = lp;
    }
    else
    {
      Util.GetObjectExactMatch (gameObject, "SoftCurrency").GetComponent<ButtonScript> ().SetText (metadata.coins.ToString());
    }

    Util.GetObjectExactMatch (gameObject, "HardCurrency").GetComponent<ButtonScript> ().SetText (metadata.bucks.ToString());

    // The metadata and texture path are assigned before UpdateArt and Load, which use them.
    CacUiItem cacUiItem = Util.FindComponent<CacUiItem>(gameObject);
    cacUiItem.metaData = m;
    cacUiItem.texturePath = "cac_ui_parts/" + metadata.cacTexturePath;
    
    cacUiItem.UpdateArt();
    cacUiItem.Load();

    UpdateSoftCurrency();
  }
  protected override void HandleOpenPopup ()
  {
    base.HandleOpenPopup ();

    EB.Sequence.Component.Activate(gameObject, "MyRobotPartUI", typeof(SequenceEvent_OnScreenStarted));
  }

  protected override void OnTransitionInComplete ()
  {
    EB.Sequence.Component.Activate (gameObject, "MyRobotPartUI", typeof(SequenceEvent_OnScreenOpened));
  }

  protected override void OnTransitionOutComplete ()
  {
    base.OnTransitionOutComplete ();

     CacUiItem cacUiItem = Util.FindComponent<CacUiItem>(gameObject);
    // Releases the art loaded in SetParameters.
    cacUiItem.Unload();

    EB.Sequence.Component.Activate(gameObject, "MyRobotPartUI", typeof(SequenceEvent_OnScreenClosed));    
  }
  
 
  /// <summary>
  /// Returns the first attribute of the given type, or a new attribute of that type if none exists;
  /// the new attribute is not added to the list.
  /// </summary>
  private RobotAttribute GetAttributeByType(List<RobotAttribute> attributes, RobotAttribute.RobotAttributeType type)
  {
    RobotAttribute attribute = attributes.Find(item=>item.type == type);
    if (attribute == null)
    {
      attribute = new RobotAttribute();
      attribute.type = type;
    }
    return attribute;
  }


  private void OnBuyWithHard (GameObject caller)
  {
    if (_enableInput)
    {
      buyWithHard = true;
      buyWithSoft = false;

      // Stored so a failed purchase can report this price.
      cost = metadata.bucks;

      // Open the wait dialog
      GameObject openPopup = ScreenManager.Instance.OpenPopup ("BlockingUI", true, true, false);
      BlockingUI blockingUI = openPopup.GetComponent<BlockingUI> ();
      blockingUI.SetText ("ID_UI_TRANSACTION_TITLE", "ID_UI_TRANSACTION_BODY");

      Hashtable items = new Hashtable ();
      items.Add (metadata.name, 1);

      InventoryListener.PurchaseHard (items, "parts", metadata.bucks, EB.SafeAction.Wrap (this, new EB.Action<InventoryListener.PurchaseResult> (OnTransactionComplete)));
    }
  }

  private void OnBuyWithSoft (GameObject caller)
  {
    if (_enableInput)
    {
      // Does nothing when the balance is too low; in that case UpdateSoftCurrency has already
      // dimmed the button.
      if (metadata.coins > Profile.Instance.SoftCurrency)
      {
        return;
      }

      buyWithHard = false;
      buyWithSoft = true;

      cost = metadata.coins;

      // Open the wait dialog
      GameObject openPopup = ScreenManager.Instance.OpenPopup ("BlockingUI", true, true, false);
      BlockingUI blockingUI = openPopup.GetComponent<BlockingUI> ();
      blockingUI.SetText ("ID_UI_TRANSACTION_TITLE", "ID_UI_TRANSACTION_BODY");

      Hashtable items = new Hashtable ();
      items.Add (metadata.name, 1);

      InventoryListener.PurchaseSoft (items, "parts", metadata.coins, EB.SafeAction.Wrap (this, new EB.Action<InventoryListener.PurchaseResult> (OnTransactionComplete)));
    }
  }

  protected override void Close (GameObject caller)
  {
    if (_enableInput)
    {
      base.Close (caller);
    }
  }

  /// <summary>
  /// Closes the wait popup opened before the request, then raises the purchase sequence event
  /// whatever the result.
  /// </summary>
  private void OnTransactionComplete (InventoryListener.PurchaseResult result)
  {
    // Dismiss modal dialog
    ScreenManager.Instance.ClosePopup ();

    EB.Sequence.Component.Activate(gameObject, "MyRobotPartUI", typeof(SequenceEvent_OnPurchaseComplete));

    if (result == InventoryListener.PurchaseResult.Ok)
    {
      // Outside the tutorial, a celebration dialog is shown and the part is equipped; inside it,
      // the part is equipped and this popup closes straight away.
      if (_runningTutorial == false)
      {
        GameObject openPopup = ScreenManager.Instance.OpenPopup ("ConfirmationDialogUI", true, true, false);
        ConfirmationDialogUI cdui = Util.FindComponent<ConfirmationDialogUI> (openPopup);
  
        string message1 = EB.Localizer.Format("ID_UI_PART_PURCHASE_CELEB_TITLE", new object[]{metadata.friendlyName});
        string message2 = EB.Localizer.Format("ID_UI_PART_PURCHASE_CELEB_DESC", new object[]{metadata.friendlyName});  
        
        cdui.SetParameters (true, message2, message1, "ID_UI_PART_PURCHASE_FREE_UPGRADE", null);
        cdui.SetParentScreen (gameObject);
        
        parentScreenMR.EquipItem (metadata);
        parentScreenMR.RefreshData ();
          
        // do sexp
        SeXP.CreateAtVP (new Vector3 (0.5f, 0.15f, 0), metadata.xp);
      }
      else
      {
        parentScreenMR.EquipItem (metadata);
        parentScreenMR.RefreshData ();
        OnClose ();
      }
  
      // this is run regardless of tutorial or not
      Profile.Instance.MarkTutorialDone("part_bought");
    }
    else
    {
      // Any result other than Ok is treated as a lack of currency.
      GameObject outOfCurrencyPopup = ScreenManager.Instance.OpenPopup ("CurrencyInsufficientUI", true, true, false);
      CurrencyInsufficientUI oocPopupScript = Util.FindComponent<CurrencyInsufficientUI> (outOfCurrencyPopup);

      CurrencyType type = CurrencyType.Hard;

      if (buyWithHard == false)
      {
        type = CurrencyType.Soft;
      }

      oocPopupScript.SetInfo(type, cost);
    }
    // The balance may have changed, so the soft button's dimming is recomputed.
    UpdateSoftCurrency();
  }

  private void OnUpgradeItem (GameObject caller)
  {
    if (_enableInput)
    {
      // Closes the current popup before opening UpgradeUI for the same part.
      ScreenManager.Instance.ClosePopup ();

      GameObject upgradePopup = ScreenManager.Instance.OpenPopup ("UpgradeUI", true, true, false);
      UpgradeUI upgradeScript = Util.FindComponent<UpgradeUI> (upgradePopup);

      upgradeScript.SetParameters (metadata);
    }
  }

  private void OnConfirmationDialogUIClosed(ConfirmationDialogUI.ButtonIds buttonID)
  {
    // Back closes this popup; any other button goes to the upgrade screen.
    if (buttonID == ConfirmationDialogUI.ButtonIds.Back)
    {
      ClosePopup();
    }
    else
    {
      OnUpgradeItem(gameObject);
    }
  }

  private void UpdateSoftCurrency ()
  {
    if (metadata != null)
    {
      // if it's too expensive for the player to buy
      // make the button look like it can't be bought
      float alpha = 1f;
      
      //if the item cost is more than the player has
      if (metadata.coins > Profile.Instance.SoftCurrency)
      {
        // For example, a part costing 500 coins with a balance of 300 is dimmed to 0.3; with a
        // balance of 500 it stays at 1.
        alpha = 0.3f; // dim it
      }

      buySoft.GetComponent<UISprite>().alpha = alpha;
    }
  }

  void EnableInput(bool enable)
  {
    _enableInput = enable;
  }

  /// <summary>
  /// Tutorial mode swaps the two price buttons for the free button; OnTransactionComplete also
  /// reads the flag.
  /// </summary>
  void RunTutorial(bool run)
  {
    _runningTutorial = run;

    NGUITools.SetActive(Util.GetObjectExactMatch(gameObject, "FreeButton"), run);
    NGUITools.SetActive(Util.GetObjectExactMatch(gameObject, "SoftCurrency"), !run);
    NGUITools.SetActive(Util.GetObjectExactMatch(gameObject, "HardCurrency"), !run);
  }

  /// <summary>
  /// Tutorial purchase: the part is requested through PurchaseHard at price 0, with cost set to 0,
  /// and the result is handled by OnTransactionComplete like any other purchase.
  /// </summary>
  void OnFETutorialBuy()
  {
    buyWithHard = false;
    buyWithSoft = true;

    cost = 0;

    // Open the wait dialog
    GameObject openPopup = ScreenManager.Instance.OpenPopup ("BlockingUI", true, true, false);
    BlockingUI blockingUI = openPopup.GetComponent<BlockingUI> ();
    blockingUI.SetText ("ID_UI_TRANSACTION_TITLE", "ID_UI_TRANSACTION_BODY");

    Hashtable items = new Hashtable ();
    items.Add (metadata.name, 1);

    InventoryListener.PurchaseHard (
      items, "parts", 
      0, 
      EB.SafeAction.Wrap (this, new EB.Action<InventoryListener.PurchaseResult> (OnTransactionComplete)));
  }
}
