/*
 * Popup shown when energy is full. It displays an animated character and offers a paid raise of
 * the energy cap, unless the cap already equals the upgraded maximum. Start and OnClose each call
 * UserInputToggle, so opening and closing each flip input once. A purchase shows a blocking popup
 * and debits the wallet. On success this popup closes and EnergyLimitIncreaseUI opens; on failure
 * the blocking popup is swapped for a currency-shortfall popup.
 */
using UnityEngine;
using SmoothMoves;

public class EnergyFullUI : PopupScript
{
    public CharacterPrefab _mickE;
    public CacDisplay _display;
    private BoneAnimation _smAnim;

    void Start()
    {
        _display.Recipe = _mickE.ToRecipe();
        // The animation handle exists only once the spawn callback runs, so Update does nothing
        // until then.
        _display.SpawnPlayer(delegate ()
        {
            _smAnim = _display.gameObject.GetComponentInChildren<BoneAnimation>();
            return;
        }
        );

        // At the cap there is nothing to buy, so the bottom section is hidden and the remaining
        // labels are centered.
        if (Profile.Instance.EnergyMax == Tuning.Instance.EnergyUpgradedMax)
        {
            EB.Util.GetObjectExactMatch(gameObject, "Bottom").SetActive(false);
            MoveObjectsToCenter();
        }
        else
        {
            EB.Util.FindComponent<ButtonScript>(EB.Util.GetObjectExactMatch(gameObject, "IncreaseLimitButton")).onButtonClick += IncreaseEnergyLimit;
            EB.Util.FindComponent<UILabel>(EB.Util.GetObjectExactMatch(gameObject, "LabelBottom")).text = EB.Localizer.Format("ID_UI_ENERGY_INCREASE_LIMIT", Tuning.Instance.EnergyUpgradedMax.ToString());
        }

        SinglePlayerUI.UserInputToggle();
        base.OnStart();
    }

    void MoveObjectsToCenter()
    {
        EB.Util.GetObjectExactMatch(gameObject, "divider").SetActive(false);
        GameObject tmp = EB.Util.GetObjectExactMatch(gameObject, "LabelTop");
        Vector3 pos = tmp.transform.localPosition;
        // Only y is zeroed, keeping x and z, so each object sits on its parent's vertical middle.
        pos.y = 0;
        tmp.transform.localPosition = pos;

        tmp = EB.Util.GetObjectExactMatch(gameObject, "CreateACharacterInstance");
        pos = tmp.transform.localPosition;
        pos.y = 0;
        tmp.transform.localPosition = pos;
    }

    void IncreaseEnergyLimit(GameObject caller)
    {
        GameObject blockingUI = ScreenManager.Instance.OpenPopup("BlockingUI", true, true, false, true);
        BlockingUI blockingScreen = blockingUI.GetComponent<BlockingUI>();
        blockingScreen.SetText("ID_UI_TRANSACTION_TITLE", "ID_UI_TRANSACTION_BODY");

        int cost = Tuning.Instance.EnergyUpgradeCost;
        WalletListener.Instance.Debit(cost, "Increase Energy Limit", EB.SafeAction.Wrap(this, delegate (bool result)
        {
            if (result == true)
            {
                Profile.Instance.EnergyMax = Tuning.Instance.EnergyUpgradedMax;
                Profile.Instance.FullyRestoreEnergy();
                // Subscribing before OnClose makes the success popup open only after this one has
                // closed.
                onClosed += HandleonIncreased;
                OnClose();
            }
            else
            {
                InsufficientCurrency(CurrencyType.Hard, Tuning.Instance.EnergyUpgradeCost);
            }
        }));
    }

    void HandleonIncreased(PopupScript ps)
    {
        GameObject uiLimitPrefab = ScreenManager.Instance.OpenPopup("EnergyLimitIncreaseUI", true, true, false, true);
    }

    void InsufficientCurrency(CurrencyType currencyType, int cost)
    {
        ScreenManager.Instance.ClosePopup("BlockingUI");
        GameObject insufficientPopup = ScreenManager.Instance.OpenPopup("CurrencyInsufficientUI", true, true, false, true);

        if (insufficientPopup != null)
        {
            CurrencyInsufficientUI currencyPopup = EB.Util.FindComponent<CurrencyInsufficientUI>(insufficientPopup);
            currencyPopup.SetInfo(currencyType, cost);
        }
    }

    protected override void OnClose()
    {
        SinglePlayerUI.UserInputToggle();
        // Closes the blocking popup opened by IncreaseEnergyLimit; on the success path this is
        // where it goes away.
        ScreenManager.Instance.ClosePopup("BlockingUI");
        base.OnClose();
    }

    void Update()
    {
        // Restarts the idle loop whenever it stops playing.
        if (_smAnim != null && !_smAnim.IsPlaying("bot_idle_mick-E"))
        {
            _smAnim.Play("bot_idle_mick-E");
        }
    }
}
