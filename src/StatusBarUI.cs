/*
 * Status bar showing soft and hard currency, XP and level, the beginner sale timer and the Hall of
 * Fame badge and points. Awake finds the child widgets by name, records the default label scales,
 * hooks up the buttons and runs Update once. Update polls Profile every frame and redraws a label
 * only when its cached value differs. The -1 starting values force the first draw, and
 * OnLoginStateChanged resets the XP and level caches. The HoF badge texture comes from the texture
 * pool. Its path is tracked so it can be released before another load and when the object is
 * destroyed.
 */
using System;
using UnityEngine;

public class StatusBarUI : MonoBehaviour
{
    UILabel _rivets;
    UILabel _gears;
    UILabel _level;
    UILabel _xp;
    UISlider _progress;
    UILabel _bgSaleTimer;
    GameObject _bgSaleObj;
    Vector3 _defaultGearsScale;
    Vector3 _defaultRivetsScale;
    Vector3 _defaultXpScale;

    /// <summary>
    /// When false, Update stops refreshing the rivets label, which keeps its last value.
    /// </summary>
    [NonSerialized]
    public bool checkSoftCurrency = true;
    /// <summary>
    /// -1 means "not drawn yet" and differs from any real value, so the first Update fills every
    /// label.
    /// </summary>
    int _rivetsValue = -1;
    int _gearsValue = -1;
    int _levelValue = -1;
    int _xpValue = -1;

    // HOF
    UILabel hofText;

    int _hofLevel = -1;
    string hofTexturePath;
    GameObject _hofObject;
    UITexture hofBadgeTexture;
    /// <summary>
    /// Set true in Awake and by EnableInput. Both click handlers check it.
    /// </summary>
    bool InputEnabled
    {
        get;
        set;
    }
    [NonSerialized]
    public bool blockCurrencyStoreForUi;

    void Awake()
    {
        InputEnabled = true;
        GameObject go = EB.Util.GetObject(gameObject, "Rivets");
        _rivets = go.GetComponentInChildren<UILabel>();

        go = EB.Util.GetObject(gameObject, "Gears");
        _gears = go.GetComponentInChildren<UILabel>();

        go = EB.Util.GetObject(gameObject, "Label_level");
        _level = go.GetComponentInChildren<UILabel>();

        go = EB.Util.GetObject(gameObject, "Label_xp");
        _xp = go.GetComponentInChildren<UILabel>();

        go = EB.Util.GetObject(gameObject, "XP bar");
        _progress = go.GetComponentInChildren<UISlider>();


        _bgSaleObj = EB.Util.GetObject(gameObject, "BeginnerSale");
        go = EB.Util.GetObject(_bgSaleObj, "Timer");
        _bgSaleTimer = go.GetComponent<UILabel>();

        go = EB.Util.GetObject(_bgSaleObj, "Sticker");
        UILabel stickerText = go.GetComponentInChildren<UILabel>();
        stickerText.text = EB.Localizer.GetString("ID_UI_BEGINNERS_SALE_STATUSBAR_SALE");

        // Get More button
        ButtonScript button = EB.Util.GetObjectExactMatch(gameObject, "GetMoreButton").GetComponent<ButtonScript>();
        button.onButtonClick += OnGetMorePressed;

        // These original scales are passed to AssignTextAndResize on every change, so each resize
        // starts from the same base.
        _defaultGearsScale = _gears.transform.localScale;
        _defaultRivetsScale = _rivets.transform.localScale;
        _defaultXpScale = _xp.transform.localScale;

        GameObject hofGo = EB.Util.GetObjectExactMatch(gameObject, "HoF");
        UIEventListener.Get(hofGo).onClick += new UIEventListener.VoidDelegate(OnHoF);

        _hofObject = EB.Util.GetObjectExactMatch(gameObject, "HoF");
        hofBadgeTexture = EB.Util.GetObjectExactMatch(_hofObject, "Badge").GetComponent<UITexture>();
        hofText = EB.Util.FindComponent<UILabel>(_hofObject);

        // Running Update here fills every label before the first frame is drawn.
        Update();
    }

    void OnDestroy()
    {
        ReleaseHofTexture();
    }

    void OnOpenScreen()
    {
        EBUI_TransitionManager.Instance.RunIntroTransitions(gameObject, EB.SafeAction.Wrap(this, OnReady));
        EnableInput(true);
    }

    void EnableInput(bool enable)
    {
        InputEnabled = enable;
    }

    void OnReady()
    {
        UpdateHoFElements();
    }

    void OnLoginStateChanged()
    {
        // Only XP and level are reset, which forces them to redraw. The currency labels redraw
        // only when their values change.
        _xpValue = -1;
        _levelValue = -1;
    }

    void Update()
    {
        int value = Profile.Instance.SoftCurrency;

        // While checkSoftCurrency is false, _rivetsValue keeps its old value. A change made in
        // that time is drawn after the flag is set back to true.
        if (checkSoftCurrency && value != _rivetsValue)
        {
            _rivetsValue = value;
            EB.UIUtils.AssignTextAndResize(_rivets, value.ToString(), _defaultRivetsScale);
        }

        value = Profile.Instance.HardCurrency;

        if (value != _gearsValue)
        {
            _gearsValue = value;
            EB.UIUtils.AssignTextAndResize(_gears, value.ToString(), _defaultGearsScale);
        }

        value = Profile.Instance.XP;

        if (value != _xpValue)
        {
			// The text shows the current XP against the next level's XP. The slider is updated in
			// the same branch, so the bar moves only when XP changes.
			string xpStr = EB.Localizer.Format("ID_UI_STATUS_BAR_XP", value, Profile.Instance.NextLevelInfo.XP);

            _progress.sliderValue = Profile.Instance.LevelProgress;
            _xpValue = value;
            EB.UIUtils.AssignTextAndResize(_xp, xpStr, _defaultXpScale);
        }

        value = Profile.Instance.Level;

        if (value != _levelValue)
        {
            _level.text = EB.Localizer.Format("ID_UI_STATUS_BAR_LEVEL", value);
            _levelValue = value;
        }

        // The sale badge shows only after the sale has started and before it expires. While it is
        // visible the remaining time is recalculated every frame.
        if (Profile.Instance.HasBeginnerSaleExpired() || !Profile.Instance.HasBeginnerSaleStarted())
        {
            _bgSaleObj.SetActive(false);
        }
        else
        {
            _bgSaleObj.SetActive(true);
            value = Profile.Instance.UpdateBeginnerSaleTimeRemaining();
            _bgSaleTimer.text = EB.Localizer.FormatTime(value, true);
        }

        // Runs every frame, but the badge texture reloads only when the HoF level changes. The
        // points label changes only when its text differs.
        UpdateHoFElements();
    }

    /// <summary>
    /// Returns true only when the hub is READY. In the NONE state it starts a login and returns
    /// false, so the caller stops. Any other state simply returns false.
    /// </summary>
    bool RequireLogin()
    {
        EB.Sparx.HubState state = EB.Sparx.Hub.Instance.State;

        if (state == EB.Sparx.HubState.READY)
        {
            return true;
        }

        if (state == EB.Sparx.HubState.NONE)
        {
            Setup.Instance.Login(false);
        }

        return false;
    }

    public void OnGetMorePressed(GameObject button)
    {
        // RequireLogin is checked last. The && short-circuits, so a login is started only after
        // every other check has passed and no store or vault popup is already open.
        if (InputEnabled && !blockCurrencyStoreForUi && ScreenManager.Instance.GetPopup("StoreCurrencyUI") == null && ScreenManager.Instance.GetPopup("VaultRewardsUI") == null && RequireLogin())
        {
            GameObject popup = ScreenManager.Instance.OpenPopup("StoreCurrencyUI", false, true, false, true);
            StoreCurrencyUI store = EB.Util.FindComponent<StoreCurrencyUI>(popup);
            store.currencyType = CurrencyType.Hard;
        }
    }

    public void UpdateHoFElements(bool forceTextureLoad = false)
    {
        int currHofLevel = Profile.Instance.HoFLevel();

        // The HoF object is made active on every call, whatever its earlier state.
        if (!_hofObject.activeSelf)
            _hofObject.SetActive(true);

        // For example, a level change from 2 to 3 releases "badges/hof_level_2" and then loads
        // "badges/hof_level_3".
        if (forceTextureLoad || _hofLevel != currHofLevel)
        {
            _hofLevel = currHofLevel;

            ReleaseHofTexture();
            hofTexturePath = "badges/hof_level_" + _hofLevel;

            hofBadgeTexture.enabled = true;

            TexturePoolManager.Instance.LoadTexture(hofTexturePath, OnTextureLoaded);

        }

        if (hofText.text != Profile.Instance.HoFPoints.ToString())
        {
            hofText.text = Profile.Instance.HoFPoints.ToString();
        }
    }

    private void ReleaseHofTexture()
    {
        if (!string.IsNullOrEmpty(hofTexturePath))
        {
            TexturePoolManager.Instance.ReleaseTexture(hofTexturePath);
            // Clearing the path makes a second release, such as OnDestroy after a reload, do
            // nothing.
            hofTexturePath = null;
        }
    }

    void OnTextureLoaded(Texture2D t)
    {
        // The texture can arrive after the badge is destroyed, or not at all. In either case the
        // badge is left as it is.
        if (hofBadgeTexture != null && t != null)
        {
            hofBadgeTexture.mainTexture = t;
            hofBadgeTexture.color = Color.white;
            hofBadgeTexture.enabled = true;
        }
    }

    void OnHoF(GameObject go)
    {
        // The Hall of Fame page opens only for a HoF level above 0, and only under the same input
        // and store-block checks as the Get More button.
        if (!blockCurrencyStoreForUi && InputEnabled && Profile.Instance.HoFLevel() > 0)
        {
            HomeUI.OpenWebPage(HomeUI.PageType.HallOfFame, false);
        }
    }
}
