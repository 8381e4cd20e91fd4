/*
 * A singleton that maps part hashes to PartAttributes asset paths, filled by AddPartMapping, and
 * answers attribute, tier, cost, XP and upgrade questions from those assets. Attribute values
 * interpolate each matching RobotAttribute by upgrade progress. Upgrade queries use the bracket
 * whose min..max range holds the progress, taken from the part's own list or from a tuned
 * UpgradeProgressData prefab. Upgrade reads stored progress from Profile, adds a random bracket
 * amount capped at maxUpgradeProgress, and saves. Awake must run before any mapping or lookup,
 * because it creates the dictionary.
 */
using EB;
using UnityEngine;
using System.Collections.Generic;

public class PartManager : MonoBehaviour
{
	/// <summary>
	/// Top of the upgrade progress scale. RobotAttribute divides by it and Upgrade caps at it.
	/// </summary>
	public const float maxUpgradeProgress = 100;

	private static PartManager _this;
	/// <summary>
	/// Maps a part hash to a path under "attributes/". Adding the same hash again replaces its
	/// path.
	/// </summary>
	private Dictionary<int, string> _mapping;

	public static PartManager Instance
	{
		get { return _this; }
	}
	
	void Awake()
	{
		_this = this;
		_mapping = new Dictionary<int, string>();
	}

	public void AddPartMapping(int partHash, string path)
	{
		_mapping[partHash] = path;
	}

	/// <summary>
	/// Loads the asset on every call and passes its GameObject to Assets.Unload before returning
	/// the component. An unmapped hash gives null.
	/// </summary>
	private PartAttributes GetAttributes(int partHash)
	{
		string partAttributesPath = null;
		if (_mapping.TryGetValue(partHash, out partAttributesPath))
		{
			PartAttributes attributes = Assets.Load<PartAttributes>("attributes/" + partAttributesPath);
			if (attributes != null)
			{
				Assets.Unload(attributes.gameObject);
			}
			return attributes;
		}

		return null;
	}

	public List<RobotAttribute> GetPartAttributes(int hash)
	{
		var attr = GetAttributes(hash);
		if (attr)
		{
			return attr.BaseAttributes;
		}

		return null;
	}

	public int GetTier(int hash)
	{
		var attr = GetAttributes(hash);
		if (attr)
		{
			return attr.Tier;
		}

		return 0;
	}

	/// <summary>
	/// Sums every base attribute of the requested type at the given progress, so a part with two
	/// Damage entries adds both. An unknown part or no match gives 0.
	/// </summary>
	public float GetPartAttributeValue(int partHash, RobotAttribute.RobotAttributeType attributeType, float upgradeProgress)
	{
		float value = 0;
		var attrs = GetPartAttributes(partHash);

		if (attrs != null)
		{
			foreach (var attr in attrs)
			{
				if (attr != null && attr.type == attributeType)
				{
					float yourValue = attr.minValue;
					yourValue = attr.GetCurrentValue(upgradeProgress);
					value += yourValue;
				}
			}
		}

		return value;
	}

	public float GetUpgradedPartAttributeValue(int partHash, RobotAttribute.RobotAttributeType attributeType)
	{
		float upgradeProgress = Profile.Instance.GetPartUpgradeProgress(partHash);
		return GetPartAttributeValue(partHash, attributeType, upgradeProgress);
	}

	/// <summary>
	/// Pairs parts[i] with UpgradeProgress[i], so UpgradeProgress must be at least as long as
	/// parts.
	/// </summary>
	public float GetTotalAttributeValue(CharacterDB.Recipe recipe, RobotAttribute.RobotAttributeType attributeType)
	{
		float value = 0;

		for (int i = 0; i < recipe.parts.Length; i++)
		{
			int hash = recipe.parts[i];
			float upgradeProgress = recipe.UpgradeProgress[i];
			value += Instance.GetPartAttributeValue(hash, attributeType, upgradeProgress);
		}

		return value;
	}

	/// <summary>
	/// Adds the sampled amount to the stored progress, caps the result at maxUpgradeProgress,
	/// saves, and returns the uncapped amount. Example: progress 95 and a draw of 8 store 100 and
	/// return 8. Without a bracket nothing is stored and both results are 0.
	/// </summary>
	public float Upgrade(int partHash, out float upgradeRatio)
	{
		var currentUpgradeProgress = Profile.Instance.GetPartUpgradeProgress(partHash);
		var bracket = GetBracket(partHash, currentUpgradeProgress);
		if (bracket != null)
		{
			var upgrade = bracket.GetUpgradeValue(out upgradeRatio);

			Profile.Instance.SetPartUpgradeProgress(partHash, Mathf.Min(currentUpgradeProgress + upgrade, maxUpgradeProgress));
			Profile.Instance.Save();
			return upgrade;
		}

		upgradeRatio = 0;

		return 0;
	}

	/// <summary>
	/// This method and the next two each resolve the bracket again for the given progress and
	/// return 0 when no bracket matches.
	/// </summary>
	public int GetPartUpgradeCostSoft(int partHash, float upgradeProgress)
	{
		var result = GetBracket(partHash, upgradeProgress);
		
		if (result != null)
		{
			return result.priceRivets;
		}

		return 0;
	}

	public int GetPartUpgradeCostHard(int partHash, float upgradeProgress)
	{
		var result = GetBracket(partHash, upgradeProgress);
		
		if (result != null)
		{
			return result.priceGears;
		}

		return 0;
	}

	public int GetPartUpgradeXPReward(int partHash, float upgradeProgress)
	{
		var result = GetBracket(partHash, upgradeProgress);
		
		if (result != null)
		{
			return result.xp;
		}

		return 0;
	}

	/// <summary>
	/// Estimates the progress after one upgrade by adding the curve's last key value times 10 (the
	/// same scale as sampling) or the value of the last table entry. Example: progress 20 and a
	/// last key value of 0.8 give 28.
	/// </summary>
	public float GetPartUpgradeMaxResult(int partHash)
	{
		float currentUpdateProgress = Profile.Instance.GetPartUpgradeProgress(partHash);
		var bracket = GetBracket(partHash, currentUpdateProgress);
		float addition = 0;

		if (bracket != null)
		{
			if (bracket.dataType == PartAttributes.UpgradeDataType.Curve)
			{
				var curve = bracket.upgradeValueCurve;
				if (curve != null && curve.keys.Length > 0)
				{
					addition = curve.keys[curve.length-1].value * 10;
				}
			}
			else if (bracket.dataType == PartAttributes.UpgradeDataType.Table)
			{
				var table = bracket.Upgrades;
				if (table != null && table.Length > 0)
				{
					addition = table[table.Length-1].value;
				}
			}
			else
			{
				EB.Debug.LogError("Unsupported upgrade data type!");
			}
		}

		return currentUpdateProgress + addition;
	}

	/// <summary>
	/// Prefers the part's own non-empty ProgressBrackets over the prefab. It returns the first
	/// bracket whose inclusive range holds the progress, so on a shared edge such as 0–20 and
	/// 20–40, a progress of 20 picks the earlier bracket.
	/// </summary>
	private PartAttributes.Bracket GetBracket(int partHash, float upgradeProgress)
	{
		var attr = GetAttributes(partHash);
		
		if (attr)
		{
			PartAttributes.Bracket[] brackets = null;

			if (attr.ProgressBrackets != null && attr.ProgressBrackets.Count > 0)
			{
				brackets = attr.ProgressBrackets.ToArray();
			}
			else if (attr.ProgressBracketsPrefab != null)
			{
				// Tuning is applied on every lookup before the prefab's brackets are read, using
				// the key "upgradeprogressdata." plus the prefab's name.
				ApplyTuningForUpgradeData(attr.ProgressBracketsPrefab);
				brackets = attr.ProgressBracketsPrefab.ProgressBrackets;
			}

			if (brackets != null && brackets.Length > 0)
			{
				for (int i=0; i < brackets.Length; ++i)
				{
					var bracket = brackets[i];
					if (upgradeProgress >= bracket.bracketMin && upgradeProgress <= bracket.bracketMax)
					{
						return bracket;
					}
				}
			}
		}

		return null;
	}

	private void ApplyTuningForUpgradeData(UpgradeProgressData prefabData)
	{
		EB.Sparx.Hub.Instance.TuningManager.Apply(prefabData, "upgradeprogressdata." + prefabData.gameObject.name);
	}
}
