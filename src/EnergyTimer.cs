/*
 * Shows the player's energy as current over maximum and, while energy is below maximum, a
 * countdown to the next grant. A coroutine started in OnEnable refreshes this once a second. Each
 * tick first grants any energy that has come due, so the label and countdown show the restored
 * amount. Clicking opens one popup when energy is full and another otherwise.
 */
using UnityEngine;
using System;
using System.Collections;
using EB;

public class EnergyTimer : MonoBehaviour
{
  UILabel _energyLabel;
  UILabel _timeLabel;
  UILabel _energyFullLabel;
  GameObject _timeObject;

  void Awake()
  {
    Transform energyButton = transform.FindChild("EnergyButton");
    Transform energyTimer = transform.FindChild("TimeWidget");

    _timeObject = energyTimer.gameObject;
    _energyLabel = energyButton.transform.FindChild("Label").GetComponent<UILabel>();
    _timeLabel = energyTimer.transform.FindChild("Label").GetComponent<UILabel>();

    _energyLabel.text = Profile.Instance.Energy.ToString();
    _energyFullLabel = this.transform.FindChild("EnergyFull").GetComponent<UILabel>();
  }

  void OnEnable()
  {
    StartCoroutine(UpdateTimer());
  }

  IEnumerator UpdateTimer()
  {
    while (true)
    {
      DetermineGrant();
      _energyLabel.text = Localizer.Format("ID_UI_STATUS_BAR_XP", new object[] { Profile.Instance.Energy.ToString(), Profile.Instance.EnergyMax.ToString() });

      if (Profile.Instance.Energy < Profile.Instance.EnergyMax)
      {
	int delta = Profile.Instance.NextEnergyAt - EB.Time.Now;
		TimeSpan t = TimeSpan.FromSeconds(delta);
		// TimeSpan prints hh:mm:ss for spans under a day, so dropping three characters leaves
		// mm:ss. For example, 00:04:07 shows as 04:07.
		this._timeLabel.text = t.ToString().Substring(3);
		this._energyFullLabel.enabled = false;
        _timeObject.SetActive(true);
      }
      else
      {
		this._energyFullLabel.enabled = true;
        _timeObject.SetActive(false);
      }

      yield return new WaitForSeconds(1f);
    }
  }

  private void DetermineGrant()
  {
    int delta = EB.Time.Now - Profile.Instance.NextEnergyAt;

    if (delta >= 0)
    {
      // Example: with a grant interval of 300 and 650 s overdue, this grants 1 + 2 = 3 and
      // schedules the next grant at now + 250, keeping the original 300 s cadence.
      int adjust = Tuning.Instance.GrantEnergyInSecs - (delta % Tuning.Instance.GrantEnergyInSecs);
      Profile.Instance.RestoreEnergy(1 + (delta / Tuning.Instance.GrantEnergyInSecs), EB.Time.Now + adjust);
    }
  }

  void OnClick()
  {
    if (Profile.Instance.Energy == Profile.Instance.EnergyMax)
    {
      ScreenManager.Instance.OpenPopup("EnergyFullUI");
    }
    else
    {
      ScreenManager.Instance.OpenPopup("GetMoreEnergyUI");
    }
  }
}
