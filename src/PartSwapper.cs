/*
 * Works with a SmoothMoves BoneAnimation on the same object to change a character's look at
 * runtime by restoring or swapping bone textures and swapping materials. Resets go by category and
 * use fixed bone names. SetTexture swaps textures pairwise by index across two atlases.
 * SwapFaceTexture shows or hides the facial expression bone depending on how many textures the
 * replacement atlas has. Awake must run first, because every method uses the cached BoneAnimation.
 */
using UnityEngine;
using SmoothMoves;
using EB;

/// <summary> used for swapping parts around at runtime. </summary>
public class PartSwapper : MonoBehaviour 
{
	private BoneAnimation _smCharacter;

	private void Awake()
	{
		_smCharacter = this.GetComponent<BoneAnimation>();
	}

	/// <summary>
	/// Only head, torso and legs have reset lists; any other category is logged and ignored.
	/// </summary>
	public void ResetTexture(CharacterDB.Category category)
	{
		switch (category)
		{
		case CharacterDB.Category.kHead:
			ResetHeadTexture();
			break;
		case CharacterDB.Category.kTorso:
			ResetBodyTexture();
			break;
		case CharacterDB.Category.kLegs:
			ResetLegTexture();
			break;	
		default:
			EB.Debug.LogError("trying to reset texture on invalid part " + category.ToString());
			break;
		}	
	}

	/// <summary>
	/// Restoring the head also restores the facial expression bone, so a face swapped out by
	/// SwapFaceTexture comes back.
	/// </summary>
	private void ResetHeadTexture()
	{
		_smCharacter.RestoreBoneTexture("head");
		_smCharacter.RestoreBoneTexture("Facial expression");
	}

	private void ResetBodyTexture()
	{
		// hard-coded part names.
		_smCharacter.RestoreBoneTexture("body");
		_smCharacter.RestoreBoneTexture("shoulder_R");
		_smCharacter.RestoreBoneTexture("arm_R");
		_smCharacter.RestoreBoneTexture("arm_L");
	}

	private void ResetLegTexture()
	{
		_smCharacter.RestoreBoneTexture("upper_leg_R");
		_smCharacter.RestoreBoneTexture("lower_leg_R");
		_smCharacter.RestoreBoneTexture("upper_leg_L");
		_smCharacter.RestoreBoneTexture("lower_leg_L");		
	}

	/// <summary>
	/// Pairs the i-th texture of the default atlas with the i-th texture of the other atlas. The
	/// loop stops at the shorter atlas, so with 5 and 3 textures only the first 3 are swapped. A
	/// null atlas is logged and nothing is swapped.
	/// </summary>
	public void SetTexture(CharacterDB.Category cat, SmoothMoves.TextureAtlas defaultAtlas, SmoothMoves.TextureAtlas otherAtlas)
	{
		if (otherAtlas == null)
		{
			EB.Debug.LogError("SetTexture:Missing atlas!!!");
			return;
		}

		if (defaultAtlas == null)
		{
			EB.Debug.LogError("SetTexture:Missing default atlas!!!");
			return;
		}

		bool cycle = false;

		if (cat == CharacterDB.Category.kHead)
		{
			cycle = false;
		}

		for (int i = 0; i < defaultAtlas.textureGUIDs.Count && i < otherAtlas.textureGUIDs.Count; i++)
		{
		  	_smCharacter.SwapTexture(defaultAtlas, defaultAtlas.textureGUIDs[i],
                                       otherAtlas,   otherAtlas.textureGUIDs[i],
                                       cycle);
		}
	}

    /// <summary>
    /// otherAtlas is checked first, so its error message can include defaultAtlas. Neither branch
    /// changes anything if either atlas is null.
    /// </summary>
    public void SwapFaceTexture(SmoothMoves.TextureAtlas defaultAtlas, SmoothMoves.TextureAtlas otherAtlas)
    {
        if (otherAtlas == null)
        {
            EB.Debug.LogError(string.Format("SwapFaceTexture: Attempt to exchange {0} with otherAtlas failed because otherAtlas was null", defaultAtlas));
            return;
        }
        
        if (defaultAtlas == null)
        {
            EB.Debug.LogError("SwapFaceTexture: Missing default atlas!!!");
            return;
        }

        // If the face has > 1 expression then we want to show it, otherwise turn it off
        if (otherAtlas.textureGUIDs.Count > 1)
        {
            // Show the face because the primary item has an expression
            _smCharacter.RestoreBoneTexture("Facial expression");
        }
        else
        {
            // Hide it by swapping in the first texture of the other atlas
            for (int i = 0; i < defaultAtlas.textureGUIDs.Count; i++ )
            {
                _smCharacter.SwapTexture(defaultAtlas, defaultAtlas.textureGUIDs[i],
                                           otherAtlas, otherAtlas.textureGUIDs[0],
                                           true);
            }                       
        }
    }

	/// <summary>
	/// Does nothing if either material is null.
	/// </summary>
	public void SwapMaterial(Material oldMaterial, Material newMaterial)
	{
		if (oldMaterial != null && newMaterial != null)
		{
			_smCharacter.SwapMaterial(oldMaterial, newMaterial);
		}
	}
}
