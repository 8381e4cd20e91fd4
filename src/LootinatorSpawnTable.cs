/*
 * Weighted random loot table. It first rolls a bonus to the pick count, then draws that many loot
 * entries by cumulative weight. Each drawn entry is removed from the table along with its weight,
 * so the stored totals must equal the sums of their lists.
 */
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

public class LootinatorSpawnTable : MonoBehaviour {

	[System.Serializable]
	public class NumPicksEntry
	{
		public int numBonusPicks;
		public float weight;
	}

	[System.Serializable]
	public class LootEntry
	{
		public enum LootEntryType
		{
			Weapon,
			CAC
		}

		public LootEntryType type;
		public string name;
		public int quantity;
		public float weight;
	}

	public int baseNumPicks;
	public List<NumPicksEntry> pickEntries;
	public float totalPickEntryWeight;

	public List<LootEntry> lootEntries;
	public float totalLootEntryWeight;

	public List<LootEntry> GetRandomPicks()
	{
		List<LootEntry> picks = new List<LootEntry>();

		int numPicks = baseNumPicks;

		// A roll beyond every cumulative weight leaves numPicks at the base. For example, with
		// weights 2 and 3 (total 5), a roll of 2.5 passes the first entry at 2 and stops at the
		// second at 5.
		float randomPickEntry = Random.Range(0, totalPickEntryWeight);
		float currWeight = 0f;
		foreach (NumPicksEntry entry in pickEntries)
		{
			currWeight += entry.weight;
			// Check to see if we found our special pick amount
			if (randomPickEntry <= currWeight)
			{
				numPicks += entry.numBonusPicks;
				break;
			}
		}

		for (int i = 0; i < numPicks; i++)
		{
			float randomLootEntry = Random.Range(0, totalLootEntryWeight);
			currWeight = 0f;
			LootEntry entryToRemove = null;
			foreach (LootEntry entry in lootEntries)
			{
				currWeight += entry.weight;
				// Check to see if we found our loot entry
				if (randomLootEntry <= currWeight)
				{
					picks.Add(entry);
					entryToRemove = entry;
					break;
				}
			}

			// The removal changes lootEntries and its total for the rest of this object's life.
			// The last remaining entry is kept, so later draws can repeat it.
			if (entryToRemove != null && lootEntries.Count > 1)
			{
				lootEntries.Remove(entryToRemove);
				totalLootEntryWeight -= entryToRemove.weight;
			}
		}

		return picks;
	}

	/// <summary>
	/// Returns the largest of baseNumPicks and base plus each bonus, ignoring the weights.
	/// </summary>
	public int GetNumForBestPossiblePick()
	{
		int highestNumPicks = baseNumPicks;

		foreach (NumPicksEntry entry in pickEntries)
		{
			int totalPicks = baseNumPicks + entry.numBonusPicks;
			if (highestNumPicks < totalPicks)
				highestNumPicks = totalPicks;
		}

		return highestNumPicks;
	}
}
