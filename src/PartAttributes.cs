/*
 * A per-part component holding base attributes, a tier and upgrade brackets. Each bracket prices
 * an upgrade and randomly picks how much progress it adds. A bracket covers a progress range and
 * either samples a random point along an AnimationCurve or draws a weighted entry from its
 * Upgrades table. Both paths also output where the draw fell as a ratio. Brackets and upgrade
 * entries carry short tags for EB serialization, while dataType and the curve are marked
 * NoSerialize.
 */
using System;
using System.Collections.Generic;
using EB;
using UnityEngine;

[System.Serializable]
public class PartAttributes : MonoBehaviour
{
	public List<RobotAttribute> BaseAttributes;
	public int Tier;

	public List<Bracket> ProgressBrackets;
	public UpgradeProgressData ProgressBracketsPrefab;

	public enum UpgradeDataType
	{
		Curve,
		Table
	}

	[System.Serializable]
	[EB.Serializable(Tag = "pabk")]
	public class Bracket
	{
		[EB.Serializable(Tag = "pr")]
		public int priceRivets;
		[EB.Serializable(Tag = "pg")]
		public int priceGears;
		[EB.Serializable(Tag = "bmin")]
		public int bracketMin;
		[EB.Serializable(Tag = "bmax")]
		public int bracketMax;
		[EB.Serializable(Tag = "xp")]
		public int xp;
		[NoSerialize]
		public UpgradeDataType dataType;
		[EB.Serializable(Tag = "ups")]
		public UpgradeData[] Upgrades;
		[NoSerialize]
		public AnimationCurve upgradeValueCurve;

		/// <summary>
		/// Cached sum of the Upgrades weights, where 0 means not yet computed. While the sum is 0
		/// it is recomputed on every call.
		/// </summary>
		private float totalWeight = 0.0f;

		/// <summary>
		/// Chooses the sampling method from dataType. upgradeRatio reports where the random draw
		/// fell within its range.
		/// </summary>
		public float GetUpgradeValue(out float upgradeRatio)
		{
			switch (dataType)
			{
				case UpgradeDataType.Curve:
					return GetUpgradeValueCurve(out upgradeRatio);
                case UpgradeDataType.Table:
					return GetUpgradeValueTable(out upgradeRatio);
                default:
					UnityEngine.Debug.LogError("Unsupported upgrade data type specification");
                    upgradeRatio = 0;
					return 0;
			}
		}

		/// <summary>
		/// Needs at least two keys. It picks x uniformly between the first and last key times, sets
		/// the ratio to x divided by that time span, and returns the curve value at x times 10.
		/// Example: keys at times 0 and 1, with the curve at 0.5 when x is 0.4, give a ratio of 0.4
		/// and a return of 5.
		/// </summary>
		private float GetUpgradeValueCurve(out float upgradeRatio)
		{
			if (upgradeValueCurve != null && upgradeValueCurve.length > 1)
			{
				var start = upgradeValueCurve.keys[0];
				var end = upgradeValueCurve.keys[upgradeValueCurve.length - 1];
				var x = UnityEngine.Random.Range(start.time, end.time);
				upgradeRatio = x / (end.time - start.time);
				var y = upgradeValueCurve.Evaluate(x);
				y = y*10;
				return y;
			}
			else
			{
				UnityEngine.Debug.LogError("Missing curve data!");
                upgradeRatio = 0;
				return 0;
			}
		}

		/// <summary>
		/// Weighted pick. It draws a number between 0 and the total weight, then adds entry weights
		/// in order until the running sum exceeds the draw. Example: weights 1 and 3 with values 2
		/// and 5, and a draw of 2.5: the sum is 1 after the first entry and 4 after the second, so
		/// it returns 5, with a ratio of 2.5/4 = 0.625.
		/// </summary>
		private float GetUpgradeValueTable(out float upgradeRatio)
		{
			float result = UnityEngine.Random.Range(0, GetTotalWeight());

			upgradeRatio = result / GetTotalWeight();

			float currentWeight = 0.0f;
			for (int i = 0; i < Upgrades.Length; i++)
			{
				var upgrade = Upgrades[i];
				currentWeight += upgrade.weight;
				if (currentWeight > result)
				{
					return upgrade.value;
				}
			}

            EB.Debug.LogError("THIS SHOULD NOT HAPPEN!!! LOGIC ERROR!");
			return 0;
		}

		/// <summary>
		/// A null Upgrades array gives a total of 0.
		/// </summary>
		private float GetTotalWeight()
		{
			if (totalWeight == 0)
			{
				float total = 0;
                if (Upgrades != null)
                {
                    foreach (var upgrade in Upgrades)
                    {
                        total += upgrade.weight;
                    }
                }
				totalWeight = total;
				return total;
			}
			return totalWeight;
		}
	}

	[System.Serializable]
	[EB.Serializable(Tag = "ugd")]
	public class UpgradeData
	{
		[EB.Serializable(Tag = "v")]
		public float value;
		[EB.Serializable(Tag = "w")]
		public float weight;
	}
}
