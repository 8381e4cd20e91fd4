/*
 * Holds star-count tiers, each naming a weapon, and answers which tier comes next or which tier
 * holds a given weapon. Init sorts the tiers by ascending star count, and GetNextTierFor relies on
 * that order. Granting a tier looks up the weapon's metadata, sends telemetry, adds the item to
 * the inventory and unlocks it.
 */
using UnityEngine;
using System.Collections;

public class ChampionshipRewardTiers : MonoBehaviour
{
    [System.Serializable]
    public class Tier
    {
        public int NumStars;
        public string WeaponName;
    }

    public Tier[] Tiers = new Tier[0];
	
    public void Init()
    {
        System.Array.Sort<Tier>(Tiers, (Tier t0, Tier t1) => { return t0.NumStars.CompareTo(t1.NumStars); });
        foreach (Tier tier in Tiers)
        {
            EB.Debug.Log(string.Format("Read championship reward tier: [{0}|{1}]", tier.NumStars, tier.WeaponName));
        }
    }

    /// <summary>
    /// Returns the first tier needing strictly more stars: with tiers 3, 6 and 9, holding 6 stars
    /// gives the 9 tier, and 9 or more gives null.
    /// </summary>
    public Tier GetNextTierFor(int numStars)
    {
        foreach (Tier curTier in Tiers)
        {
            if (curTier.NumStars > numStars)
            {
                return curTier;
            }
        }

        return null;
    }

    /// <summary>
    /// Uses an exact string match and returns the first tier found; when none matches it logs an
    /// error and returns null.
    /// </summary>
    public Tier GetTierWithWeapon(string weaponName)
    {
        foreach (Tier curTier in Tiers)
        {
            if (curTier.WeaponName.Equals(weaponName))
            {
                return curTier;
            }
        }

        EB.Debug.LogError("Could not find a tier with weapon " + weaponName);
        return null;
    }

    public void GrantRewardForTier(Tier tier)
    {
        if (string.IsNullOrEmpty(tier.WeaponName))
        {
            EB.Debug.LogWarning("null or empty reward name for tier[" + tier.NumStars + "], skipping");
            return;
        }

        // The item and quantity granted come from the metadata found by the hashed weapon name,
        // not from the tier.
        InventoryDB.MetaData metadata = InventoryDB.GetMetaData(EB.Hash.StringHash(tier.WeaponName));
        if (metadata == null)
        {
            EB.Debug.LogError("Failed to find weapon metadata for weapon " + tier.WeaponName);
            return;
        }

        Hashtable eventData = new Hashtable();
        eventData.Add("name", metadata.name);
        Telemetry.Event("item/campaignstars", metadata.quantity, eventData);
        Telemetry.Flush();
        EB.Sparx.Hub.Instance.InventoryManager.AddItem(metadata.name, metadata.quantity);

        UnlocksManager.Instance.Unlock(metadata.name);
    }
}
