using UnityEngine;

// The shield boost on a player: soaks up the damage of hits until its hit points are spent,
// shown by the shield bar of the player's health bar.
public class Shield : MonoBehaviour
{
	float _maxHP;
	float _hp;
	bool _active;
	Healthbar _healthbar;
	UISlider _bar;

	public void Initialize(float hp)
	{
		_maxHP = _hp = hp;
	}

	public void RegisterHealthbar(Healthbar healthbar, UISlider bar)
	{
		_healthbar = healthbar;
		_bar = bar;
	}

	public void Activate()
	{
		_active = true;
		Refresh();
	}

	public void Deactivate()
	{
		_active = false;
		Refresh();
		Destroy(this);
	}

	// Takes what it can of the hit's damage; true once the shield is spent.
	public bool ApplyHit(ref Misc.HitInfo hit)
	{
		if (!_active)
		{
			return false;
		}
		float soaked = Mathf.Min(_hp, hit._damage);
		_hp -= soaked;
		hit._damage -= soaked;
		Refresh();
		return _hp <= 0f;
	}

	void Refresh()
	{
		if (_bar != null)
		{
			_bar.sliderValue = _maxHP > 0f ? _hp / _maxHP : 0f;
		}
		if (_healthbar != null)
		{
			_healthbar.ShowShield(_active);
		}
	}
}
