/*
 * Panel that shows one value for each StatManager.Stat. Start subscribes the Close and Back
 * buttons when they exist and fills in the stats once. Close tells the parent MyRobotUI through
 * OnSubscreenClose, while Back skips that call. Both then run the outro transitions, which end in
 * OnExit closing the popup.
 */
using UnityEngine;
using EB;


public class MyRobotStatsUI : MonoBehaviour
{
  MyRobotUI parentScreen;
  private void Start()
  {
    GameObject closeButton = Util.GetObjectExactMatch (this.gameObject, "CloseButton");
    if (closeButton != null) 
    {
      ButtonScript btnScript = Util.FindComponent<ButtonScript>(closeButton);
      btnScript.onButtonClick += OnClosePanel;
    }

    GameObject backButton = Util.GetObjectExactMatch (this.gameObject, "BackButton");
    if (backButton != null) 
    {
      ButtonScript btnScript = Util.FindComponent<ButtonScript>(backButton);
      btnScript.onButtonClick += OnBack;
    }

    UpdateStats();
  }

  public void OnOpenPopup () {
    EBUI_TransitionManager.Instance.RunIntroTransitions(gameObject, null);
  }

  public void SetParentScreen(MyRobotUI parentScreen)
  {
    this.parentScreen = parentScreen;
  }

  private void OnClosePanel(GameObject caller)
  {
    if (parentScreen != null){
      parentScreen.OnSubscreenClose();
      // Cleared so the parent is notified only once.
      parentScreen = null;
    }
    EBUI_TransitionManager.Instance.RunOutroTransitions (gameObject, new EB.Action(OnExit));
  }

  private void OnBack(GameObject caller)
  {
    // Dropping the parent means it is not notified when the panel leaves through Back.
    parentScreen = null;
    EBUI_TransitionManager.Instance.RunOutroTransitions (gameObject, new EB.Action(OnExit));
  }

  void OnExit()
  {
    // Dismiss popup
    ScreenManager.Instance.ClosePopup();
  }

  private void UpdateStats()
  {
    foreach (StatManager.Stat value in System.Enum.GetValues(typeof(StatManager.Stat)))
    {
      // The enum's integer value chooses both the stat and the child object; value 2, for example,
      // reads stat 2 into "Attribute2". Stats with no matching child are skipped.
      int statIndex = System.Convert.ToInt32(value);
      float stat = StatManager.Instance.GetStat(statIndex);
      string statName = value.ToString();
      string attributeId = "Attribute" + statIndex;
      GameObject go = Util.GetObjectExactMatch(gameObject, attributeId);
      if (go != null)
      {
        // The "{0:0}" format rounds to a whole number, so 12.6 displays as "13".
        EB.UIUtils.SetLabelContents(go, "StatValue", string.Format("{0:0}", stat));
      }
    }
  }
}
