/*
 * Confirmation popup shown after the energy cap is raised. It spawns the same animated character
 * as EnergyFullUI, keeps its idle animation looping in Update, and toggles user input on Start and
 * again on close.
 */
using UnityEngine;
using SmoothMoves;

public class EnergyLimitIncreaseUI : PopupScript
{
	public CharacterPrefab _mickE;
    public CacDisplay _display;
    private BoneAnimation _smAnim;

    void Start()
    {
        _display.Recipe = _mickE.ToRecipe();
        _display.SpawnPlayer(delegate ()
        {
            _smAnim = _display.gameObject.GetComponentInChildren<BoneAnimation>();
            return;
        }
        );

        SinglePlayerUI.UserInputToggle();
        base.OnStart();
    }

    protected override void OnClose()
    {
        SinglePlayerUI.UserInputToggle();
        base.OnClose();
    }

    void Update()
    {
        if (_smAnim != null && !_smAnim.IsPlaying("bot_idle_mick-E"))
        {
            _smAnim.Play("bot_idle_mick-E");
        }
    }
}
