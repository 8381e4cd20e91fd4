using EB.Sparx;
using System;
using System.Xml.Serialization;
using UnityEngine;

public class DailyOffer : MonoBehaviour {

	public enum Type
	{
		kSoftCurrency,
		kHardCurrency,
		kWeapon,
		kCAC,
		kSpinToken,
	}

	public enum SpinTokenType
	{
		kBronze,
		kSilver,
		kGold,
		kPlatinum,
	}

	/// <summary>
	/// The tags "d" and "p" are the keys read from the dailyoffersdb JSON. Renaming them stops
	/// those fields loading.
	/// </summary>
	[EB.Serializable()]
	public class MetaData
	{
		[EB.Serializable(Tag = "d")]
		public int day;
		[EB.Serializable(Tag = "p")]
		public string assetPrefabPath;
	}

	public int stage = 0;
	// If the contents of this offer are of kind (s)oft-currency, (h)ard-currency, or (i)nventory
	public Type type;
	// If 's' or 'h', this is the amount.  If 'i' this is the count.  If 'kSpinToken', then how many tokens
	public int quantity;
	// For showing which items are free in the UI
	public string uiDescription;
	// For spin tokens
	public SpinTokenType spinTokenType;
	// For CACs and weapons
	public GameObject offerPrefab;
	// For HC, SC, and spin tokens
	public Texture2D overrideUiTexture;

	// Editor functions
	public bool isValid()
	{
		// Every rule is checked instead of stopping at the first, so all problems are logged in
		// one pass. Quantity must be at least 1 for all types. A description is required only for
		// CACs and spin tokens, a texture for currencies and spin tokens, and a prefab for weapons
		// and CACs.
		bool result = true;

		if (string.IsNullOrEmpty(uiDescription))
		{
			if ((type == Type.kCAC) || (type == Type.kSpinToken))
			{
				EB.Debug.LogError(gameObject.name + " missing UI description text");
				result = false;
			}
		}

		if (quantity <= 0)
		{
			EB.Debug.LogError(gameObject.name + " invalid quantity, must be positive non-zero");
			result = false;
		}

		if ((type == Type.kSoftCurrency) || (type == Type.kHardCurrency) || (type == Type.kSpinToken))
		{
			if (null == overrideUiTexture)
			{
				EB.Debug.LogError(gameObject.name + " missing UI texture for currency reward");
				result = false;
			}
		}

		if ((type == Type.kWeapon) || (type == Type.kCAC))
		{
			if (null == offerPrefab)
			{
				EB.Debug.LogError(gameObject.name + " missing offer prefab");
				result = false;
			}
		}

		return result;
	}
}
