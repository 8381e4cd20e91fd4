/*
 * Runs the timed in-game sale popup that offers one inventory item at a discount, either as an
 * impulse offer or a revenge offer. SetData looks up the item and loads its picture through the
 * texture pool, then calls UpdateContents. UpdateContents works out and caches the discounted hard
 * and soft prices and lays out the prompt, background and buttons. Show starts a countdown that
 * Update ticks down until Hide. The buy buttons lead to PurchaseItem for unlocked items or
 * UnlockItem for locked ones, and a completed transaction equips the weapon and hides the popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class ImpulseWeaponPurchaseUI : MonoBehaviour
{
    private GameObject m_discountHolder;
    private GameObject m_backgroundHolder;
    private UILabel    m_promptLabel;
    private UITexture  m_itemTextureHolder;
    private GameObject m_lockFader;
    private GameObject m_padlock;
    private GameObject m_buttonSoft;
    private GameObject m_buttonHard;
    /// <summary>
    /// Pulses the timer label between its original scale and 1.5 times that in x and y, and is
    /// enabled only between Show and Hide.
    /// </summary>
    private TweenScale m_timerTweenScale;
    private UILabel    m_timer;
    private UILabel    m_discountLabel;

    public float timerPulseDuration = 0.5f;

    /// <summary>
    /// Discounted prices cached by UpdateContents. CanPaySoft, CanPayHard, PurchaseItem and the
    /// hard path of UnlockItem all read these, so UpdateContents must have run before a button can
    /// act.
    /// </summary>
    private int m_hardCost;
    private int m_softCost;
    /// <summary>
    /// Pool path from the last successful SetData, released on the next call so each new item gives
    /// back the previous item's picture.
    /// </summary>
    private string m_previousItemTexturePath;
    private InventoryDB.MetaData m_itemMetadata;
    /// <summary>
    /// Currency of the current transaction, read by UnlockTransaction to pick the telemetry event.
    /// </summary>
    private CurrencyType m_purchaseType;
    private string m_revengeTargetName;

    /// <summary>
    /// Seconds since Show, which Update compares with availabilityTime.
    /// </summary>
    private float m_offerElapsedTime;
    private Mode m_mode;
    /// <summary>
    /// Set when a purchase or unlock starts so that repeated clicks are ignored, and cleared by
    /// Hide.
    /// </summary>
    private bool m_transactionInProgress;

    private Vector3 defaultPromptScale;

    /// <summary>
    /// Static, so it is shared by every instance and can be read without a reference to the popup.
    /// </summary>
    private static bool _isActive = false;
    public static bool IsActive
    {
        get { return _isActive; }
    }

    /// <summary>
    /// For the background holder this stores the scale of its first sliced sprite, and for the two
    /// buttons their local positions; UpdateContents restores layout from these.
    /// </summary>
    private Dictionary<GameObject, Vector3> m_originalPositions = new Dictionary<GameObject, Vector3>();
    private void Awake()
    {
        m_backgroundHolder          = EB.Util.GetObjectExactMatch(gameObject, "BackgroundHolder");
        m_discountHolder            = EB.Util.GetObjectExactMatch(gameObject, "Discount");
        m_promptLabel               = EB.Util.GetObjectExactMatch(gameObject, "Prompt").GetComponent<UILabel>();
        m_itemTextureHolder         = EB.Util.GetObjectExactMatch(gameObject, "ItemTexture").GetComponent<UITexture>();
        m_lockFader                 = EB.Util.GetObjectExactMatch(gameObject, "LockFader");
        m_padlock                   = EB.Util.GetObjectExactMatch(gameObject, "padlock_item");
        defaultPromptScale          = m_promptLabel.transform.localScale;

        m_discountLabel = EB.Util.GetObjectExactMatch(m_discountHolder, "DiscountLabel").GetComponent<UILabel>();

        m_buttonSoft = EB.Util.GetObjectExactMatch(gameObject, "ButtonSoft");
        m_buttonSoft.GetComponent<ButtonScript>().onButtonClick += new ButtonScript.buttonEventHandler(onBuyWithSoftCurrency);

        m_buttonHard = EB.Util.GetObjectExactMatch(gameObject, "ButtonHard");
        m_buttonHard.GetComponent<ButtonScript>().onButtonClick += new ButtonScript.buttonEventHandler(onBuyWithHardCurrency);

        GameObject timerHolder = EB.Util.GetObjectExactMatch(gameObject, "Timer");
        m_timer = timerHolder.GetComponent<UILabel>();
        
        // The tween is added at runtime, and 'to' starts as a copy of 'from' before Scale
        // multiplies its x and y by 1.5, so a scale of (20,20,1) pulses up to (30,30,1). The
        // duration is copied once here, so later changes to timerPulseDuration do not reach the
        // tween.
        m_timerTweenScale = timerHolder.AddComponent<TweenScale>();
        m_timerTweenScale.from = m_timer.transform.localScale;
        m_timerTweenScale.to = m_timer.transform.localScale;
        m_timerTweenScale.to.Scale(new Vector3(1.5f, 1.5f, 1f));
        m_timerTweenScale.style = UITweener.Style.PingPong;
        m_timerTweenScale.duration = timerPulseDuration;
        m_timerTweenScale.enabled = false;

        // Parks the popup at twice the screen width and height, outside the visible area.
        gameObject.transform.localPosition = new Vector3(Screen.width * 2, Screen.height * 2, gameObject.transform.localPosition.z);

        // These snapshots are taken before UpdateContents shifts or resizes anything, because
        // later layout restores from them.
        m_originalPositions.Add(m_backgroundHolder, m_backgroundHolder.GetComponentInChildren<UISlicedSprite>().transform.localScale);
        m_originalPositions.Add(m_buttonHard, m_buttonHard.transform.localPosition);
        m_originalPositions.Add(m_buttonSoft, m_buttonSoft.transform.localPosition);
    }

    private void Start()
    {
        m_offerElapsedTime      = 0.0f;
        m_transactionInProgress = false;
        m_timerTweenScale.enabled = false;
    }

    public void Show()
    {
        // Resets the countdown so each Show gets the full availability time.
        m_offerElapsedTime = 0.0f;
        m_timerTweenScale.enabled = true;
        EBUI_TransitionManager.Instance.RunIntroTransitions(gameObject, null);
        _isActive = true;

        // Only revenge offers are reported to the profile when shown.
        if (m_mode == Mode.kRevenge)
        {
            Profile.Instance.OnRevengeSaleShown();
        }
    }
    public void Hide()
    {
        m_offerElapsedTime = 0.0f;
        m_transactionInProgress = false;
        m_timerTweenScale.enabled = false;
        EBUI_TransitionManager.Instance.RunOutroTransitions(gameObject, null);
        _isActive = false;
    }

    private void Update()
    {
        // The countdown works in whole seconds. With 30 seconds available and 24.6 elapsed,
        // remaining is 30 - 25 = 5, which turns the label red.
        if (_isActive)
        {
            m_offerElapsedTime += Time.deltaTime;
            // In kNone mode availabilityTime is 0, so the first active frame hides the popup.
            if (m_offerElapsedTime >= availabilityTime)
            {
                m_timer.text = "ID_UI_BEGINNERS_SALE_EXPIRED";
                Hide();
                return;
            }

            int remainingTime = availabilityTime - Mathf.RoundToInt(m_offerElapsedTime);
            m_timer.text = EB.Localizer.FormatTime(remainingTime, true);

            if (remainingTime <= 5)
            {
                m_timer.color = new Color(1.0f, 0.0f, 0.0f, 1.0f);
            }
            else
            {
                m_timer.color = new Color(1.0f, 1.0f, 1.0f, 1.0f);
            }
        }
        else
        {
            // Blanked on every frame while the popup is inactive.
            m_timer.text = string.Empty;
        }
    }

    /// <summary>
    /// Returns the discount as a fraction, where 0.25 means 25% off. Impulse offers use one tuning
    /// value for locked items and another for unlocked ones, and kNone gets no discount.
    /// </summary>
    private float Discount()
    {
        if (m_mode == Mode.kImpulse)
        {
            return m_itemMetadata.IsLocked ? Tuning.Instance.ImpulseWeaponSaleUnlockDiscount : Tuning.Instance.ImpulseWeaponSalePurchaseDiscount;
        }
        else if (m_mode == Mode.kRevenge)
        {
            return Tuning.Instance.RevengeSaleDiscount;
        }
        return 0.0f;
    }

    private bool IsRevengeSale
    {
        get { return m_mode == Mode.kRevenge; }
    }

    public void UpdateContents()
    {
        // The badge shows the fraction floored to a whole percent, so 0.25 gives "-25%".
        bool isDiscount = Discount() > 0.0f;
        m_discountHolder.SetActive(isDiscount);
        if (isDiscount)
        {
            int discountAmount = Mathf.FloorToInt(Discount() * 100.0f);
            m_discountLabel.text = "-" + discountAmount.ToString() + "%";
        }
        
        // The lock overlay appears only in non-revenge modes on locked items. Revenge offers never
        // show it, even for a locked item.
        m_lockFader.SetActive(!IsRevengeSale && m_itemMetadata.IsLocked);
        m_padlock.SetActive(!IsRevengeSale && m_itemMetadata.IsLocked);

        string prompt;
        // Revenge offers always use the purchase costs whatever the lock state, while the other
        // modes use the unlock costs for locked items.
        if (IsRevengeSale)
        {
            prompt = EB.Localizer.Format("ID_UI_INGAME_REVENGE_PURCHASE_PROMPT", m_revengeTargetName, m_itemMetadata.friendlyName);
            m_hardCost = m_itemMetadata.hardCost;
            m_softCost = m_itemMetadata.softCost;
        }
        else if (m_itemMetadata.IsLocked)
        {
            prompt = EB.Localizer.Format("ID_UI_INGAME_IMPULSE_UNLOCK_PROMPT", m_itemMetadata.friendlyName);
            m_hardCost = m_itemMetadata.unlockHardCost;
            m_softCost = m_itemMetadata.unlockSoftCost;
        }
        else
        {
            prompt = EB.Localizer.Format("ID_UI_INGAME_IMPULSE_PURCHASE_PROMPT", m_itemMetadata.friendlyName, m_itemMetadata.quantity);
            m_hardCost = m_itemMetadata.hardCost;
            m_softCost = m_itemMetadata.softCost;
        }

        // Rounds the discounted price up. A cost of 10 with a 0.25 discount gives ceil(7.5) = 8,
        // and a zero cost stays zero.
        m_hardCost = Mathf.CeilToInt(m_hardCost * (1.0f - Discount()));
        m_softCost = Mathf.CeilToInt(m_softCost * (1.0f - Discount()));

        EB.UIUtils.SetLabelContents(m_buttonHard, "LabelAmount", m_hardCost);
        EB.UIUtils.SetLabelContents(m_buttonSoft, "LabelAmount", m_softCost);
        EB.UIUtils.AssignTextAndResize(m_promptLabel, prompt, defaultPromptScale);
        // The background is first reset to its stored sprite scale. When there is no discount
        // badge, its x scale is then reduced by 405 units.
        ResizeBackground(m_originalPositions[m_backgroundHolder]);
        m_discountHolder.SetActive(isDiscount);
        if (!isDiscount)
        {
            ResizeBackground(m_originalPositions[m_backgroundHolder] - (Vector3.right * 405.0f));
        }

        EB.UIUtils.CenterSpriteAndLabel(m_buttonHard, "CurrencyIcon", "LabelAmount");
        EB.UIUtils.CenterSpriteAndLabel(m_buttonSoft, "CurrencyIcon", "LabelAmount");

        // A soft cost of zero, or one at or above the tuning threshold, hides the soft button and
        // centres the hard button. Otherwise both buttons return to their stored positions, and
        // the soft button is enabled only if the player has enough soft currency.
        if (m_softCost == 0 || m_softCost >= Tuning.Instance.HiddenSoftCostThreshold)
        {
            // Cannot buy with soft currency --> Cool.
            m_buttonSoft.SetActive(false);
            m_buttonHard.transform.localPosition = Vector3.zero;
        }
        else
        {
            m_buttonSoft.SetActive(true);
            m_buttonSoft.GetComponent<ButtonScript>().SetEnabled(CanPaySoft());

            // Keep buttons where they're meant to be.
            m_buttonSoft.transform.localPosition = m_originalPositions[m_buttonSoft];
            m_buttonHard.transform.localPosition = m_originalPositions[m_buttonHard];
        }
    }
    /// <summary>
    /// Applies one scale to every sliced sprite under the background holder, not only the first one
    /// whose scale was stored.
    /// </summary>
    private void ResizeBackground(Vector3 newScale)
    {
        foreach (UISlicedSprite slicedSprite in m_backgroundHolder.GetComponentsInChildren<UISlicedSprite>())
        {
            slicedSprite.gameObject.transform.localScale = newScale;     
        }
    }

    public enum Mode { kImpulse, kRevenge, kNone }
    
    /// <summary>
    /// Mode and target name change at once, but the item changes only after its texture loads, so
    /// until then m_itemMetadata and the shown contents remain from the previous call. When the
    /// hashed name has no metadata, the previous texture is still released and nothing else
    /// changes.
    /// </summary>
    public void SetData(Mode mode, string itemName, string targetPlayerName, InventoryItem.Category itemCategory)
    {
        m_mode = mode;
        m_revengeTargetName = targetPlayerName;
        if (m_previousItemTexturePath != null)
        {
            TexturePoolManager.Instance.ReleaseTexture(m_previousItemTexturePath);
        }

        InventoryItem ifc = Arsenal.InventoryItemWithName(itemCategory, itemName);

        InventoryDB.MetaData metaData = InventoryDB.GetMetaData(EB.Hash.StringHash(itemName));
        
        if (metaData != null)
        {
            m_previousItemTexturePath = ifc.uiTexturePath;

            // Metadata is stored and UpdateContents runs inside the load callback, so prices and
            // prompt are laid out only once the picture is ready.
            TexturePoolManager.Instance.LoadTexture(ifc.uiTexturePath, EB.SafeAction.Wrap(this, (Texture2D texture) =>
            {
                m_itemMetadata              = metaData;
                m_itemTextureHolder.mainTexture = texture;
                UpdateContents();
            }));
        }
    }
    
    /// <summary>
    /// The locally computed cost is the undiscounted price and goes only to logging, telemetry and
    /// the insufficient-currency popup. The affordability check and the actual charge use the
    /// discounted m_hardCost.
    /// </summary>
    private void onBuyWithHardCurrency(GameObject caller)
    {
        if (!m_transactionInProgress)
        {
            int cost = m_itemMetadata.IsLocked ? m_itemMetadata.unlockHardCost : m_itemMetadata.hardCost;
            if (CanPayHard())
            {
                m_transactionInProgress = true;
                if (m_itemMetadata.IsLocked)
                {
                    UnlockItem(CurrencyType.Hard, cost);
                }
                else //purchase
                {
                    PurchaseItem(CurrencyType.Hard, cost);		
                }
            }
            else
            {
                InsufficientCurrency(CurrencyType.Hard, cost);
            }
        }
    }
    /// <summary>
    /// A shortfall here does nothing, unlike the hard path; UpdateContents disables the soft button
    /// when CanPaySoft is false.
    /// </summary>
    private void onBuyWithSoftCurrency(GameObject caller)
    {
        if (!m_transactionInProgress)
        {
            if (CanPaySoft())
            {
                m_transactionInProgress = true;
                if (m_itemMetadata.IsLocked)
                {
                    UnlockItem(CurrencyType.Soft, m_itemMetadata.unlockSoftCost);
                }
                else //purchase
                {
                    PurchaseItem(CurrencyType.Soft, m_itemMetadata.softCost);
                }
            }
        }
    }
    
    /// <summary>
    /// Both checks compare the cached discounted prices with the profile balances, and a cost equal
    /// to the balance counts as affordable.
    /// </summary>
    private bool CanPaySoft()
    {
        return (m_softCost <= Profile.Instance.SoftCurrency);
    }
    private bool CanPayHard()
    {
        return (m_hardCost <= Profile.Instance.HardCurrency);
    }
    /// <summary>
    /// Sends a one-entry catalog that maps the item name to its quantity. It is tagged "impulse" in
    /// impulse mode and "revenge" in any other mode, and it charges the cached discounted price;
    /// the cost argument is only logged.
    /// </summary>
    private void PurchaseItem(CurrencyType currencyType, int cost)
    {
        EB.Debug.Log("Purchase " + m_itemMetadata.name + " for " + cost + " " + currencyType.ToString() + " currency ...");

        string src = (m_mode == Mode.kImpulse) ? "impulse" : "revenge";
        m_purchaseType = currencyType;

        if (currencyType == CurrencyType.Hard)
        {
            Hashtable catalog = new Hashtable();
            catalog.Add(m_itemMetadata.name, m_itemMetadata.quantity);
            InventoryListener.PurchaseHard(catalog, src, m_hardCost, new EB.Action<InventoryListener.PurchaseResult>(OnPurchaseComplete));
        }
        else
        {
            Hashtable catalog = new Hashtable();
            catalog.Add(m_itemMetadata.name, m_itemMetadata.quantity);
            InventoryListener.PurchaseSoft(catalog, src, m_softCost, new EB.Action<InventoryListener.PurchaseResult>(OnPurchaseComplete));
        }
    }

    /// <summary>
    /// Opens the insufficient-currency popup for the given amount and subscribes to its close
    /// event, which retries the transaction in hard currency.
    /// </summary>
    private void InsufficientCurrency(CurrencyType currencyType, int cost)
    {
        GameObject popup = ScreenManager.Instance.OpenPopup(
            "CurrencyInsufficientUI",
            true,
            false,
            false,
            true);
        CurrencyInsufficientUI insufficient = EB.Util.FindComponent<CurrencyInsufficientUI>(popup);

        insufficient.SetInfo(currencyType, cost);
        insufficient.onClosed += onCurrencyInsufficientUIClosed;
    }

    /// <summary>
    /// After the popup closes, the balance is checked again against the hard price. If it now
    /// suffices, the unlock or purchase is retried in hard currency whichever currency was tried
    /// first; otherwise the sale popup is hidden.
    /// </summary>
    private void onCurrencyInsufficientUIClosed(PopupScript ps)
    {
        if (CanPayHard())
        {
            if (m_itemMetadata.IsLocked)
            {
                UnlockItem(CurrencyType.Hard, m_hardCost);
            }
            else
            {
                PurchaseItem(CurrencyType.Hard, m_hardCost);	
            }
        }
        else
        {
            Hide();
        }
    }

    /// <summary>
    /// Only a SUCCESS result equips and hides, and any other result leaves the popup shown.
    /// </summary>
    private void OnPurchaseComplete(InventoryListener.PurchaseResult pr)
    {
        if (pr == InventoryListener.PurchaseResult.SUCCESS)
        {
            EquipWeapon();
            Hide();
        }
    }
    /// <summary>
    /// Hard unlocks debit the wallet asynchronously and continue in the callback, while soft
    /// unlocks remove the cached soft price from the profile at once. On success, both paths record
    /// spend telemetry under a "boost" or "weapon" source and start UnlockTransaction by name. On
    /// failure, both open the insufficient-currency popup.
    /// </summary>
    private void UnlockItem(CurrencyType currencyType, int cost)
    {
        EB.Debug.Log("Unlock " + m_itemMetadata.name + " for " + cost + " " + currencyType.ToString() + " currency ...");

        string src = m_itemMetadata.ItemCategory == InventoryItem.Category.Boost ? "boost" : "weapon";
        m_purchaseType = currencyType;
        if (currencyType == CurrencyType.Hard)
        {
            WalletListener.Instance.Debit(m_hardCost, "unlock: " + m_itemMetadata.name, EB.SafeAction.Wrap(this, (bool result) =>
            {
                if (result)
                {
                    Telemetry.Event("spend_hard", cost);
                    Telemetry.Event("spend_hard_src/unlock_" + src, cost);
                    StartCoroutine("UnlockTransaction");
                }
                else
                {
                    InsufficientCurrency(currencyType, cost);
                }
            }));
        }
        else
        {
            if (Profile.Instance.RemoveSoftCurrency(m_softCost))
            {
                Telemetry.Event("spend_soft", cost);
                Telemetry.Event("spend_soft_src/unlock_" + src, cost);
                StartCoroutine("UnlockTransaction");
            }
            else
            {
                InsufficientCurrency(currencyType, cost);
            }
        }
    }
    
    /// <summary>
    /// Selects the first weapon slot whose name matches the item and that the player can use.
    /// Nothing happens if there is no player or no such slot.
    /// </summary>
    private void EquipWeapon()
    {
        Player player = LevelData.Instance.GetPlayer();

        EB.Debug.Log("ImpulseWeaponPurchaseUI > EquipWeapon > " + m_itemMetadata.name);
        if (player != null)
        {
            int numWeapons = Arsenal.NumItems(InventoryItem.Category.Weapon);
            for (int i = 0; i < numWeapons; ++i)
            {
                if (Arsenal.ItemName(InventoryItem.Category.Weapon, i) == m_itemMetadata.name && player.CanUseWeapon(i))
                {
                    player.SelectWeapon(i);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Offer length in whole seconds for the current mode, taken from tuning, with kNone giving 0.
    /// </summary>
    private int availabilityTime
    {
        get
        {
            if (m_mode == Mode.kImpulse)
            {
                return Tuning.Instance.ImpulseWeaponPopupDurationSecs;
            }
            else if (m_mode == Mode.kRevenge)
            {
                return Tuning.Instance.RevengeSalePopupDurationSecs;
            }
            return 0;
        }
    }

    /// <summary>
    /// Waits for the unlock manager, then records and flushes unlock telemetry and adds the item's
    /// quantity to the inventory. It then raises the category's max unlock level by one, equips the
    /// weapon and hides. It runs only from UnlockItem, after the currency has been taken.
    /// </summary>
    IEnumerator UnlockTransaction()
    {
        yield return UnlocksManager.Instance.Unlock(m_itemMetadata.name);

        string src = m_itemMetadata.ItemCategory == InventoryItem.Category.Boost ? "boost" : "weapon";
        Telemetry.Event("unlock/" + m_itemMetadata.name, 1);
        Telemetry.Event("unlock_" + src, 1);
        if (m_purchaseType == CurrencyType.Hard)
        {
            Telemetry.Event("unlock_hard/" + m_itemMetadata.name, 1);
        }
        else
        {
            Telemetry.Event("unlock_soft/" + m_itemMetadata.name, 1);
        }
        if (m_mode == Mode.kRevenge)
        {
            Telemetry.Event(
            "item/revenge", m_itemMetadata.quantity, new Hashtable
            {
                { "name", m_itemMetadata.name }
            });
        }
        else
        {
            Telemetry.Event(
            "item/impulse", m_itemMetadata.quantity, new Hashtable
            {
                { "name", m_itemMetadata.name }
            });
        }
        Telemetry.Flush();

        EB.Sparx.Hub.Instance.InventoryManager.AddItem(m_itemMetadata.name, m_itemMetadata.quantity);
        
        // Add to unlocked tier.
        Profile.Instance.SetNextMaxUnlockLevel(m_itemMetadata.ItemCategory, Profile.Instance.GetMaxItemUnlockLevel(m_itemMetadata.ItemCategory) + 1);

        EquipWeapon();
        Hide();
    }
}
