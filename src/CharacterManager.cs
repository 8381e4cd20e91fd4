/*
 * A scene-persistent singleton that holds the local player's character, which is a wrapper around
 * a recipe, and creates a default one on Awake. It also tells every CacDisplay when the local
 * player changes. It converts recipes to and from a Hashtable under the "recipe" key, and applies
 * each part of a recipe to a GameObject through CharacterDB content.
 */
using System.Collections;
using UnityEngine;
using EB;
using SmoothMoves;

public class CharacterManager : MonoBehaviour
{
    public class Character
    {
        public CharacterDB.Recipe recipe;
        public Character(CharacterDB.Recipe rec)
        {
            recipe = rec;
        }
    }

    private static CharacterManager _this;

    private Character _player;

    /// <summary>
    /// Sets the static instance first so Instance works from here on, then gives the player a
    /// default recipe, then keeps this object alive across scene loads.
    /// </summary>
    private void Awake()
    {            
        _this = this;
        CreateLocalCharacter(null);
        DontDestroyOnLoad(this.gameObject);
    }

    private void Start()
    {
    }

    public static CharacterManager Instance
    {
        get { return _this; }
    }

    public Character LocalPlayer
    {
        get { return _player; }
        set { _player = value; }
    }

    /// <summary>
    /// A null recipe is replaced by a fresh default Recipe, so _player is set after this call
    /// either way.
    /// </summary>
    public void CreateLocalCharacter(CharacterDB.Recipe recipe)
    {
        if (recipe == null)
        { 
            recipe = new CharacterDB.Recipe();
        }

        _player = new Character(recipe);
    }

	/// <summary>
	/// Searches the scene for CacDisplay objects on every call and notifies each one, so the cost
	/// grows with the number of objects in the scene.
	/// </summary>
	public void UpdateLocalCharacter()
	{
        CacDisplay[] cacs = FindObjectsOfType(typeof(CacDisplay)) as CacDisplay[];
        foreach (CacDisplay cac in cacs)
        {
            cac.LocalPlayerUpdated();
        }
    }

    public void SerializeRecipe(Hashtable data)
    {
        SerializeRecipe(data, LocalPlayer.recipe);
    }

    /// <summary>
    /// Overwrites any existing "recipe" entry; DeserializeRecipe reads back the same key.
    /// </summary>
    public void SerializeRecipe(Hashtable data, CharacterDB.Recipe recipe)
    {
        data["recipe"] = recipe.ToHashtable();
    }

    public CharacterDB.Recipe DeserializeRecipe(Hashtable data)
    {
        return new CharacterDB.Recipe(data["recipe"]);
    }

    /// <summary>
    /// Looks up each part hash in CharacterDB. A part with no content is logged with its index and
    /// skipped, so the remaining parts are still applied.
    /// </summary>
    public void UpdateCharacter(GameObject playerObject, CharacterDB.Recipe recipe)
    {
        for (int i = 0; i < recipe.parts.Length; ++i)
        {
            CharacterDB.ContentInfo content = CharacterDB.GetContent(recipe.parts[i]);
            if (content != null)
            {
                content.Apply(playerObject);
            }
            else
            {
                EB.Debug.LogError("Missing content info for " + i + " hash: " + recipe.parts[i]);
            }
        }
    }
}
