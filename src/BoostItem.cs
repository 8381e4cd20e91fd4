/*
 * Defines a boost inventory item with its kind, optional subtype, strength, duration, cooldown and
 * an attached effect prefab. Static and instance helpers turn these values into HUD icon names and
 * localized display text.
 */
using System;
using System.Xml.Serialization;
using UnityEngine;

public class BoostItem : InventoryItem
{
	public enum Type
	{
		kDamage, // Does power up damage 
		kHeal, // Restores health
		kBonusXp, // Does power up bonus xp
		kShield, // Gives shield effect to defend against enemies
		kAim, // Spread your fire
		kJetpack, // Fly around
		kSpeed, // Become super fast
		kMultipleShots, // Shoot lots more bullets at once

		kNum,
		kMore
	};

	public enum SubType
	{
		kNone,
		kJetpackNormal,
		kJetpackHover,

		kNum
	};

	public Type _type = Type.kDamage;
	public SubType _subType = SubType.kNone;
	public float _value;
	public int _durationSecs;
	public int _cooldownSecs;

	public GameObject _effectPrefab;
	public string _effectBone;
	public Vector3 _effectOffset;
	
	public enum EffectType
	{
		kNone,
		kContinuous,
		kOnce
	};

	/// <summary>
	/// Each real boost kind maps to a base icon name. kNum, kMore and any other value return null
	/// before the size suffix is added. For example, kShield with isSmall gives
	/// icon_boost_shield_small.
	/// </summary>
	public static string GetHudIcon(Type type, bool isSmall=false)
	{
		string icon = null;
		switch (type)
		{
			case Type.kAim:
				icon = "icon_boost_aimassist";
				break;
			case Type.kDamage:
				icon = "icon_boost_attack";
				break;
			case Type.kHeal:
				icon = "icon_boost_health";
				break;
			case Type.kJetpack:
				icon = "icon_boost_jetboots";
				break;
			case Type.kMultipleShots:
				icon = "icon_boost_twoshot";
				break;
			case Type.kShield:
				icon = "icon_boost_shield";
				break;
			case Type.kSpeed:
				icon = "icon_boost_speed";
				break;
			case Type.kBonusXp:
				icon = "icon_boost_xp";
				break;
			default:
				return null;
		}
		if (isSmall)
		{
			icon += "_small";
		}
		return icon;
	}

	public override bool IsValid()
	{
		return (true);
	}

	public string GetDurationText()
	{
		return EB.Localizer.Format("ID_UI_BOOSTS_DURATION", (int)_durationSecs);
	}

	public string GetBoostText()
	{
		// Rounds the value to the nearest int, so 12.6 becomes 13. Heal then shows "+13", while
		// every other kind shows "+13%".
		int roundedValue = Mathf.RoundToInt(_value);

		string boostText = string.Empty;
		if (_type == BoostItem.Type.kHeal)
			// Heal is sometime negative but +- sign apparently mess-up 
			boostText = "+" + roundedValue.ToString();
		else
			boostText = "+" + roundedValue.ToString() + "%";

		return boostText;
	}

	public override InventoryItem.Category ItemCategory
	{
		get { return InventoryItem.Category.Boost; }
	}
	
	/// <summary>
	/// Sets the inherited category field to Boost so that it matches what the ItemCategory override
	/// reports.
	/// </summary>
	public void Awake()
	{
		category = InventoryItem.Category.Boost;
	}
}
