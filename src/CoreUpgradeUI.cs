/*
 * Shows the player's attribute levels, skill points and upgrade buttons, and handles upgrading,
 * resetting and leaving. OnOpenPopup spawns the character preview and runs the intro transition,
 * and only when that finishes does _enableInput let the back button work. Start wires the back and
 * reset buttons, records the reset button's colour and hides the background cliff, then draws the
 * screen once. Every change (an upgrade or a paid reset) ends in RefreshScreen, which rewrites all
 * labels from AttributesManager. Leaving runs the outro, then a fade-in that restores the cliff
 * and closes the popup.
 */
using System;
using System.Linq;
using HutongGames.PlayMaker;
using EB;
using UnityEngine;

public class CoreUpgradeUI : MonoBehaviour
{
    /// <summary>
    /// Stays false until the intro transition completes, and is cleared again as soon as the back
    /// button starts the outro.
    /// </summary>
    private bool _enableInput = false;
    /// <summary>
    /// Kept so the cliff hidden in Start can be shown again after the outro.
    /// </summary>
    BackgroundUI _bgUI;
    private CacDisplay Cac;

    public CharacterPrefab skeletronPrefab;

    /// <summary>
    /// Colour of the reset button's background, captured in Start, and reused as the normal colour
    /// of upgrade buttons that can be afforded.
    /// </summary>
    private Color OrigButtonColor;

    /// <summary>
    /// The intro and the fade-out wait until the preview character has spawned, so the screen is
    /// never revealed with an empty preview.
    /// </summary>
    void OnOpenPopup()
    {
        Cac = GetComponentInChildren<CacDisplay>();
        Cac.Recipe = skeletronPrefab.ToRecipe();
        Cac.SpawnPlayer(delegate() {
            ScreenManager.Instance.FadeOut();
            EBUI_TransitionManager.Instance.RunIntroTransitions(this.gameObject, SafeAction.Wrap(this, this.OnTransitionInComplete));
        });
    }

    private void OnTransitionInComplete()
    {
        _enableInput = true;
    }

    void Start()
    {
        // register back button callback
        GameObject backButton = Util.GetObjectExactMatch(gameObject,"BackButton");
        ButtonScript buttonScript = Util.FindComponent<ButtonScript>(backButton);
        buttonScript.onButtonClick += OnBack;

        // register reset button callback
        GameObject resetButton = Util.GetObjectExactMatch(gameObject,"ResetButton");
        buttonScript = Util.FindComponent<ButtonScript>(resetButton);
        buttonScript.onButtonClick += OnReset;

        // Must run before RefreshScreen, because upgrade buttons are coloured with this value.
        OrigButtonColor = Util.GetObjectExactMatch(resetButton,"Background").GetComponent<UISlicedSprite>().color;

        // need to ensure background clouds are visible
        var bgui = ScreenManager.Instance.FindPopup("BackgroundUI");
        _bgUI = Util.FindComponent<BackgroundUI>(bgui);
        _bgUI.ShowCliff(false);
        // This first refresh happens before the intro completes, so the labels are ready when the
        // screen appears.
        RefreshScreen();
    }

    private void SetSkeletalCac()
    {
        var cacGameObj = Util.GetObjectExactMatch(this.gameObject, "CacDisplayInstance");
    }

    /// <summary>
    /// Each upgrade or reset calls this, so all three sections always match AttributesManager's
    /// current data.
    /// </summary>
    private void RefreshScreen()
    {
        UpdateDisplayedAttributes();
        UpdateCurrentSkillPoints();
        UpdateResetCost();
    }

    /// <summary>
    /// Walks the stat enum in declaration order and uses the counter i as the index into allStats,
    /// attributeLevels and RobotAttributeType, and as the suffix of the Attribute{i} and
    /// Attribute_{i} objects. Enum order must match those arrays and object names.
    /// </summary>
    private void UpdateDisplayedAttributes()
    {
        var attribPanel = Util.GetObjectExactMatch(this.gameObject,"AttributesPanel");
        var attribPanelUpgrades = Util.GetObjectExactMatch(this.gameObject, "Attributes_Upgrades");
        int i=0;
        foreach (AttributesManager.statsNames stat in Enum.GetValues(typeof(AttributesManager.statsNames))) {
            var currAttribValue = Mathf.Round(AttributesManager.instance.allStats[i]);
            var attribName = ((RobotAttribute.RobotAttributeType)i).ToString();
            var attribSpriteName = "attrib_"+attribName.ToLower();

            // add the bonus that player gets from the core accessory if equipped
            var coreBonus = Profile.Instance.GetRobotAttributeValue((RobotAttribute.RobotAttributeType)i);
            // Every stat except index 2 gets ten times the core bonus. For example, a bonus of 3
            // adds 30 to the shown value. Index 2 keeps the raw bonus and is shown from
            // _currentHealth instead of allStats.
            if (i != 2) 
            {
                coreBonus *= 10;
            }
            currAttribValue += coreBonus;


            var attributeGameObj = Util.GetObjectExactMatch(attribPanel, "Attribute"+i);
            attributeGameObj.SetActive(true);
            UIUtils.SetLabelContents(attributeGameObj, "LabelAttributeName", "ID_UI_ATTRIBUTE_"+attribName.ToUpper());
            var strValue = (i != 2) ? Localizer.Format("ID_UI_ATTRIBUTE_PLUS", currAttribValue.ToString("0")) : Localizer.Format("ID_UI_ATTRIBUTE_PLUS", (AttributesManager.instance._currentHealth + coreBonus).ToString("0"));
            UIUtils.SetLabelContents(attributeGameObj, "LabelChangedAttributeValue", strValue);
           
            Util.GetObjectExactMatch(attributeGameObj,"AttributesSprite").GetComponent<UISprite>().spriteName = attribSpriteName;


            //–––––– Attribute Upgrades ––––––//
            var attributeUpgrade = Util.GetObjectExactMatch(attribPanelUpgrades, "Attribute_"+i);
            var currLevel = Util.GetObjectExactMatch(attributeUpgrade, "CurrentLevel");
            var nextLevel = Util.GetObjectExactMatch(attributeUpgrade, "NextLevel");
            
            UIUtils.SetLabelContents(attributeUpgrade, "AttributeName", "ID_UI_ATTRIBUTE_"+attribName.ToUpper());
            Util.GetObjectExactMatch(attributeUpgrade, "AttributesSprite").GetComponent<UISprite>().spriteName = attribSpriteName;
            // set current level info
            UIUtils.SetLabelContents(currLevel, "LevelLabel", Localizer.Format("ID_UI_ITEM_LEVEL_FORMAT", ":" ));
            UIUtils.SetLabelContents(currLevel, "AttributeLevel", AttributesManager.instance.attributeLevels[i]);
            UIUtils.SetLabelContents(currLevel, "AttributeMod", Localizer.Format("ID_UI_ATTRIBUTE_PLUS", Mathf.Round(AttributesManager.instance.allStats[i])));

            // At or above the tuned maximum level, the next-level details and the button are not
            // refreshed, and only the MaxLevel object is shown.
            bool maxedOut = (AttributesManager.instance.attributeLevels[i] >= Tuning.Instance.SkillPointsData.MaxAttributeLevel);
            bool upgradeIsValid;
            // The cost is computed even when maxed out, because upgradeIsValid is also needed for
            // the arrow's transparency below.
            int upgradeCost = Mathf.RoundToInt(AttributesManager.instance.GetSkillUpgradeCost(stat, out upgradeIsValid));
            if (!maxedOut)
            {
                // set next level info
            UIUtils.SetLabelContents(nextLevel, "LevelLabel", Localizer.Format("ID_UI_ITEM_LEVEL_FORMAT", ":" ));
            UIUtils.SetLabelContents(nextLevel, "AttributeLevel", AttributesManager.instance.attributeLevels[i]+1);
            UIUtils.SetLabelContents(nextLevel, "AttributeMod", Localizer.Format("ID_UI_ATTRIBUTE_PLUS", AttributesManager.instance.NextLevelAttributeMod(stat)));
            
            // set button callback
            var buttonGameObject = Util.GetObjectExactMatch(attributeUpgrade, "UpgradeButton");
            // After the first refresh the button has been renamed to its stat name, so the
            // "UpgradeButton" lookup fails and the stat name is tried instead.
            if (buttonGameObject == null)
            {
                buttonGameObject = Util.GetObjectExactMatch(attributeUpgrade, stat.ToString());
            }
            UIUtils.SetLabelContents(buttonGameObject, "SPCost", upgradeCost.ToString());
            // The name is what OnUpgrade parses back into the stat, so it must match the enum
            // value's name exactly.
            buttonGameObject.name = stat.ToString();
            var buttonScript = buttonGameObject.GetComponent<ButtonScript>();
            // Removing before adding keeps exactly one OnUpgrade handler, even though this runs on
            // every refresh.
            buttonScript.onButtonClick -= OnUpgrade;
            buttonScript.onButtonClick += OnUpgrade;
            var upgradeBackground = Util.GetObjectExactMatch(buttonGameObject, "Background");
            upgradeBackground.GetComponent<UISlicedSprite>().color = upgradeIsValid ? OrigButtonColor : Color.white;
            // Disabling the collider stops clicks on upgrades that are not valid, and the white
            // colour marks them visually.
            upgradeBackground.collider.enabled = upgradeIsValid;
            }
            
            var arrow = Util.GetObjectExactMatch(attributeUpgrade, "Arrow").GetComponent<UISlicedSprite>();
            var arrowColor = arrow.color;
            // Half transparent when the stat is maxed or cannot be upgraded, fully opaque
            // otherwise.
            arrowColor.a = maxedOut || (!upgradeIsValid) ? 0.5f : 1.0f;
            arrow.color = arrowColor;

            Util.GetObjectExactMatch(attributeUpgrade, "MaxLevel").SetActive(maxedOut);
            Util.GetObjectExactMatch(attributeUpgrade, "ValidLevel").SetActive(!maxedOut);

            i++;
        }
    }

    private void UpdateCurrentSkillPoints()
    {
        UIUtils.SetLabelContents(gameObject, "SPCount", AttributesManager.instance.currentSkillPoints);
    }

    private void UpdateResetCost()
    {
        var resetButton = Util.GetObjectExactMatch(this.gameObject, "ResetButton");
        // The reset cost is looked up by how many resets have been done, so the cost shown rises
        // with each reset as far as the tuned table goes.
        UIUtils.SetLabelContents(resetButton, Tuning.Instance.SkillPointsData.ResetSkillPointsCost[AttributesManager.instance._timesReset]);
    }

    void OnUpgrade(GameObject caller)
    {
        // Recovers the stat from the button name set during refresh. For example, a button renamed
        // to a stat's name maps back to that enum value.
        AttributesManager.statsNames statType = (AttributesManager.statsNames)Enum.Parse(typeof( AttributesManager.statsNames ), caller.name);
        AttributesManager.instance.IncrementStat(statType);

        RefreshScreen();
    }

    void OnBack(GameObject caller)
    {
        if (_enableInput)
        {
            _enableInput = false;

            // Because _enableInput is cleared first, repeated presses during the outro are
            // ignored.
            EBUI_TransitionManager.Instance.RunOutroTransitions(this.gameObject, OnTransitionOutComplete);
        }
    }

    void OnReset(GameObject caller)
    {
        ScreenManager.Instance.Confirmation(true, "ID_UI_RESET_SKILLPOINTS", "ID_UI_RESET_SKILLPOINTS_CONFIRMATION", "ID_UI_COMMON_YES", "ID_UI_COMMON_NO", delegate(ConfirmationDialogUI.ButtonIds button) {
            // Only the Left button of the confirmation goes on to charge and reset. The other
            // choice just closes the dialog.
            if (button == ConfirmationDialogUI.ButtonIds.Left) {
                
                // The blocking dialog stays up while the debit is pending, and it is closed in the
                // callback whether the debit succeeds or fails.
                ScreenManager.Instance.BlockingUI("ID_UI_LOGIN_BLOCKING_TITLE", "ID_UI_LOGIN_BLOCKING_DESC");
                WalletListener.Instance.Debit(Tuning.Instance.SkillPointsData.ResetSkillPointsCost[AttributesManager.instance._timesReset],"Reset Skill Points", SafeAction.Wrap<bool>(this, delegate(bool result) {
                ScreenManager.Instance.ClosePopup("BlockingUI");
                    if (result)
                    {
                        AttributesManager.instance.ResetAllSkills();
                        RefreshScreen();
                    }
                    else
                    {
                        // No reset happened, so _timesReset still selects the same cost that was
                        // just attempted.
                        InsufficientCurrency(CurrencyType.Hard,Tuning.Instance.SkillPointsData.ResetSkillPointsCost[AttributesManager.instance._timesReset]);
                    }

                }));
                
            }
        }, false);

        
    }

    void InsufficientCurrency(CurrencyType currencyType, int cost)
    {
        // SetInfo is only called if the popup actually opened.
        GameObject popup = ScreenManager.Instance.OpenPopup("CurrencyInsufficientUI", true, true);
        if (popup != null)
        {
            CurrencyInsufficientUI cIUI = Util.FindComponent<CurrencyInsufficientUI>(popup);
            cIUI.SetInfo(currencyType, cost );
        }
    }

    /// <summary>
    /// Runs after the outro: fades in, then undoes the cliff hiding from Start and closes this
    /// popup.
    /// </summary>
    private void OnTransitionOutComplete()
    {
        ScreenManager.Instance.FadeIn(delegate() {
            _bgUI.ShowCliff(true);
            ScreenManager.Instance.ClosePopup();
        });
    }
}
