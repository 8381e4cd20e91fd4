/*
 * A serializable stat range for a part. Its value is linearly interpolated from minValue to
 * maxValue by upgrade progress on PartManager's scale.
 */
using System;
using UnityEngine;

[Serializable]
public class RobotAttribute
{
	public enum RobotAttributeType
	{
		Damage,
		Armor,
		Health,
		Jump,
		Speed
	}

	public RobotAttributeType type;
	public int minValue;
	public int maxValue;

	/// <summary>
	/// Out-of-range progress is only warned about, not clamped. With a range of 10..20, progress 50
	/// gives 15 and progress 150 gives 25.
	/// </summary>
	public float GetCurrentValue(float upgradeProgress)
	{
		if (upgradeProgress < 0 || upgradeProgress > PartManager.maxUpgradeProgress)
		{
			EB.Debug.LogWarning("Questionable upgrade progress of " + upgradeProgress + "!!!");
		}
		float ratio = upgradeProgress / PartManager.maxUpgradeProgress;
		return (maxValue - minValue) * ratio + minValue;
	}
}
