/*
 * Describes an AI character for championship stages: its body parts as strings, its combat and
 * presentation values, and its AI type. Parts convert to and from CharacterDB recipes, where each
 * slot holds either a numeric part id or an asset name hashed into one. CreatePlayerAttributes
 * packs the resolved recipe and settings into the hashtable used when adding an AI player.
 */
using UnityEngine;
using System.Collections;

[ExecuteInEditMode]
public class CharacterPrefab : MonoBehaviour
{

    public enum aiType
    {
        Simple,
        Boss,
    }

	public string Name = string.Empty;
    public string[] Parts = new string[0];
	public int health;
    public float damageMultiplier = 1;
    public bool cameraShake;

    public float sizeMult = 1.0f;
    public float animSpeed = 1.0f;
    public bool useBossAnims;

    public aiType AIType;

    public void CopyTo(CharacterDB.Recipe recipe)
    {
        // Only slots present in both arrays are touched, and a slot whose resolved id is 0 keeps
        // the recipe's existing part.
        for (int i = 0; i < Parts.Length && i < recipe.parts.Length; ++i)
        {
            int partId = 0;
            if (!int.TryParse(Parts[i], out partId))
            {
                partId = EB.Hash.StringHash(Parts[i]);
            }

            if (partId != 0)
            {
                recipe.parts[i] = partId;
            }
        }
    }

    public void FromRecipe(CharacterDB.Recipe recipe)
    {
        // Writes the asset name when CharacterDB knows the part and otherwise the numeric id as
        // text; ToRecipe reads both forms back.
        Parts = new string[recipe.parts.Length];
        for (int i = 0; i < Parts.Length; ++i)
        {
            Parts[i] = recipe.parts[i].ToString();
            CharacterDB.ContentInfo curContent = CharacterDB.GetContent(recipe.parts[i]);
            if (curContent != null)
            {
                Parts[i] = curContent.AssetName;
            }
        }
    }

    public CharacterDB.Recipe ToRecipe()
    {
        CharacterDB.Recipe recipe = new CharacterDB.Recipe();
        // An empty slot gets a random part from the category at that index, so slot order must
        // match CharacterDB.Category, and repeated calls can pick different parts.
        for (int i = 0; i < Parts.Length && i < recipe.parts.Length; ++i)
        {
            int partId = 0;
            if (int.TryParse(Parts[i], out partId))
            {
                recipe.parts[i] = partId;
            }
            else if (!string.IsNullOrEmpty(Parts[i]))
            {
                recipe.parts[i] = EB.Hash.StringHash(Parts[i]);
            }
            else
            {
                recipe.parts[i] = CharacterDB.GetRandomPart((CharacterDB.Category)i);
            }
        }

        return recipe;
    }

    public Hashtable CreatePlayerAttributes(string spawnPointName)
    {
        Hashtable attributes = new Hashtable();

        // The recipe is rebuilt on each call, so empty part slots are randomised again every time
        // attributes are created.
        attributes["recipe"] = ToRecipe().ToHashtable();
        attributes["name"] = Name;
        attributes["ai"] = true;
        attributes["aiType"] = AIType;
        attributes["bossAnims"] = useBossAnims;
        attributes["health"] = health;
        attributes["damageMultiplier"] = this.damageMultiplier;
        attributes["ai_sp"] = spawnPointName;
        attributes["sizem"] = sizeMult;
        attributes["animsp"] = animSpeed;
        attributes["camsh"] = cameraShake;

        return attributes;
    }
}
