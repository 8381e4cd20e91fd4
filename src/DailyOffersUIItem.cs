/*
 * Drives one day's slot on the daily-offer track. RefreshFromMetadata loads the slot's prefab and
 * picks one DailyOffer component from it. It sets the day label and the collected and current
 * states from the profile count, and shows the reward icon and text. OnCollect grants the chosen
 * offer and bumps the profile count, and OnClose releases the reward texture and unloads the
 * prefab.
 */
using UnityEngine;
using System.Collections;

public class DailyOffersUIItem : MonoBehaviour
{
	/// <summary>
	/// Assigned by the popup before RefreshFromMetadata is called; its day and assetPrefabPath
	/// drive the whole slot.
	/// </summary>
	public DailyOffer.MetaData	itemMetadata;
	/// <summary>
	/// The offer currently shown; comparing it with the newly chosen one lets a refresh skip
	/// rebuilding the same reward.
	/// </summary>
	DailyOffer 				m_offerData;
	/// <summary>
	/// Set only for textures loaded from the pool, so that ReleaseRewardTexture knows what to give
	/// back.
	/// </summary>
	string					m_rewardTexturePath;
	GameObject 				m_offerPrefab;

	UISlicedSprite			m_backgroundFill;
	/// <summary>
	/// Captured from the fill colour when Start runs, and used when the slot is not the current
	/// target.
	/// </summary>
	Color					m_bgUnselectedColor;
	Color					m_bgSelectedColor = new Color(0.368f, 1.0f, 0f, 1f);

	GameObject				m_collectedPanel;

	UITexture				m_rewardTexture;
	UILabel					m_rewardText;
	UILabel					m_dayLabel;

	void Awake()
	{
		m_backgroundFill = EB.Util.GetObjectExactMatch(gameObject, "Fill").GetComponent<UISlicedSprite>();
		m_collectedPanel = EB.Util.GetObjectExactMatch(gameObject, "Layer 2 - CollectedPanel");
		m_rewardTexture = EB.Util.GetObjectExactMatch(gameObject, "RewardTextureHolder").GetComponent<UITexture>();
		m_rewardText = EB.Util.GetObjectExactMatch(gameObject, "RewardText").GetComponent<UILabel>();
		m_dayLabel = EB.Util.GetObjectExactMatch(gameObject, "DayLabel").GetComponent<UILabel>();
	}

	void Start()
	{
		m_bgUnselectedColor = m_backgroundFill.color;
	}

	public void RefreshFromMetadata()
	{
		// A prefab already loaded by an earlier refresh is unloaded before the new one is loaded.
		if(null != m_offerPrefab)
		{
			EB.Assets.Unload(m_offerPrefab);
		}

		// set the label
		m_dayLabel.text = itemMetadata.day.ToString();

		// set our state
		bool bCollected = itemMetadata.day <= Profile.Instance.DailyOffersCollected;
		SetCurrentTarget((itemMetadata.day == (Profile.Instance.DailyOffersCollected + 1)));
		SetCollected(bCollected);
		m_offerPrefab = EB.Assets.Load(itemMetadata.assetPrefabPath) as GameObject;

		DailyOffer[] allOffers = m_offerPrefab.GetComponents<DailyOffer>();
		DailyOffer nextOffer = null;
		// With several offers, a CAC offer is taken (and the search stops) only if the player has
		// none of it or the day is already collected. Any non-CAC offer replaces the choice and
		// the search goes on. For example, [owned CAC, weapon, CAC not owned] picks the last CAC,
		// while [weapon, owned CAC] picks the weapon.
		if(allOffers.Length > 1)
		{
			// find the first unowned-item or the last item in the array which is for a person we own
			foreach(DailyOffer theOffer in allOffers)
			{
				if(theOffer.type.Equals(DailyOffer.Type.kCAC))
				{
					if(EB.Sparx.Hub.Instance.InventoryManager.GetCount(theOffer.offerPrefab.name) == 0
						|| bCollected == true)
					{
						nextOffer = theOffer;
						break;
					}
					continue;
				}
				nextOffer = theOffer;
			}
		}
		else
		{
			nextOffer = allOffers[0];
		}

		// if its the same don't bother doing any more work
		if(m_offerData == nextOffer)
			return;

		m_offerData = nextOffer;
	
		ReleaseRewardTexture();
		// An override texture is shown directly and is not recorded in m_rewardTexturePath, so
		// ReleaseRewardTexture does not release it.
		if( null != m_offerData.overrideUiTexture )
		{
			DisplayRewardTexture(m_offerData.overrideUiTexture);
		}
		else
		{
			switch(m_offerData.type)
			{
			case DailyOffer.Type.kWeapon:
				LoadRewardTexture(m_offerData.offerPrefab.GetComponent<Weapon>().uiTexturePath);
				break;
			case DailyOffer.Type.kCAC:
				LoadRewardTexture("cac_ui_parts/" + m_offerData.offerPrefab.GetComponent<CharacterData>().CAC_UI_SpriteName);
				break;
			default:
				break;
			}
		}

		// find/generate a label for it
		string strItemDescription = m_offerData.uiDescription;
		if(string.IsNullOrEmpty(strItemDescription))
		{
			switch(m_offerData.type)
			{
			case DailyOffer.Type.kSpinToken:
				EB.Debug.LogError("Need a valid uiDescription string for spin tokens!");
				break;
			case DailyOffer.Type.kCAC:
			{
				CharacterData theCharData = m_offerData.offerPrefab.GetComponent<CharacterData>();
				CharacterDB.MetaData meta = CharacterDB.GetMetaData(EB.Hash.StringHash(theCharData.name));
				strItemDescription = EB.Localizer.GetString(meta.friendlyName);
			}
				break;
			case DailyOffer.Type.kHardCurrency:
				strItemDescription = EB.Localizer.GetString("ID_UI_DAILYOFFERS_GEARS");
				break;
			case DailyOffer.Type.kSoftCurrency:
				strItemDescription = EB.Localizer.GetString("ID_UI_DAILYOFFERS_RIVETS");
				break;
			case DailyOffer.Type.kWeapon:
			{
				InventoryItem weaponItem = m_offerData.offerPrefab.GetComponent<InventoryItem>();
				InventoryDB.MetaData meta = InventoryDB.GetMetaData(EB.Hash.StringHash(weaponItem.name));
				strItemDescription = EB.Localizer.GetString(meta.friendlyName);
			}
				break;
			default:
				break;
			}
		}

		// The quantity appears in the label only when it is above 1.
		if(m_offerData.quantity > 1)
		{
			m_rewardText.text = EB.Localizer.Format("ID_UI_DAILYOFFERS_ITEM_QUANTITY_FORMAT", strItemDescription, m_offerData.quantity);
		}
		else
		{
			m_rewardText.text = strItemDescription;
		}
	}

	void LoadRewardTexture(string texturePath)
	{
		ReleaseRewardTexture();
		// The path is recorded before the load, so the texture can be released even if the load
		// has not finished.
		m_rewardTexturePath = texturePath;
		TexturePoolManager.Instance.LoadTexture(texturePath, DisplayRewardTexture);
	}
	
	void DisplayRewardTexture(Texture2D t)
	{
		m_rewardTexture.mainTexture = t;
		
		// The icon is scaled to the texture's pixel size, with its longer side capped at 123 and
		// the aspect ratio kept. A 246x100 texture becomes 123x50, and a 100x200 texture becomes
		// 61.5x123.
		Vector3 texSize = new Vector3(t.width, t.height, 1.0f);
		float maxSize = Mathf.Max(texSize.x, texSize.y);
		if( maxSize > 123.0f )
		{
			float aspectRatio = texSize.x / texSize.y;
			
			if( texSize.x > 123.0f )
			{
				texSize.x = 123.0f;
				texSize.y = texSize.x / aspectRatio;
			}
			else
			{
				texSize.y = 123.0f;
				texSize.x = texSize.y * aspectRatio;
			}
		}
		
		m_rewardTexture.transform.localScale = texSize;
	}

	void ReleaseRewardTexture()
	{
		if( !string.IsNullOrEmpty(m_rewardTexturePath) )
		{
			TexturePoolManager.Instance.ReleaseTexture(m_rewardTexturePath);
			m_rewardTexturePath = null;
		}
	}

	public void OnClose()
	{
		ReleaseRewardTexture();

		m_offerPrefab = null;
		EB.Assets.Unload(itemMetadata.assetPrefabPath);
	}

	public void SetCurrentTarget(bool bCurrent)
	{
		// The current target is enlarged by 5% and raised from y=60 (its placement in the popup)
		// to y=70.
		gameObject.transform.localScale = bCurrent ? new Vector3(1.05f, 1.05f, 1.0f) : new Vector3(1, 1, 1);
		Vector3 thePos = gameObject.transform.localPosition;
		thePos.y = bCurrent ? 70.0f : 60.0f;
		gameObject.transform.localPosition = thePos;

		m_backgroundFill.color = bCurrent ? m_bgSelectedColor : m_bgUnselectedColor;
		m_dayLabel.color = bCurrent ? m_bgSelectedColor : new Color(1.0f, 1.0f, 1.0f, 1.0f);
	}

	public void SetCollected(bool bCollected)
	{
		m_collectedPanel.SetActive(bCollected);
	}

	// give the reward to the player
	public void OnCollect()
	{
		// The reward is granted according to the type of offer chosen in RefreshFromMetadata.
		switch(m_offerData.type)
		{
		case DailyOffer.Type.kSoftCurrency:
			Profile.Instance.AddSoftCurrency(m_offerData.quantity);
			EB.Debug.Log("DailyOfferUIItem.OnCollect awarded " + m_offerData.quantity + " rivets");
			break;
		case DailyOffer.Type.kHardCurrency:
			EB.Sparx.Hub.Instance.WalletManager.Credit(m_offerData.quantity, "dailyOffer");
			EB.Debug.Log("DailyOfferUIItem.OnCollect awarded " + m_offerData.quantity + " gears");
			break;
		case DailyOffer.Type.kWeapon:
            EB.Debug.Log ("DailyOfferUIItem.OnCollect awarded " + m_offerData.quantity + " " + m_offerData.offerPrefab.gameObject.name);
			// Weapons and CAC parts are granted only when the prefab name hashes to a database
			// entry; otherwise just an error is logged.
			if( null == InventoryDB.GetMetaData(EB.Hash.StringHash(m_offerData.offerPrefab.name)) )
			{
				EB.Debug.LogError("invalid weapon specified for award: " + m_offerData.offerPrefab.name.ToString());
			}
			else
			{
				EB.Sparx.Hub.Instance.InventoryManager.AddItem(m_offerData.offerPrefab.name, m_offerData.quantity);
				Telemetry.Event("item/daily", m_offerData.quantity, new System.Collections.Hashtable { {"name", m_offerData.offerPrefab.name} });
			}
			break;
		case DailyOffer.Type.kCAC:
			EB.Debug.Log ("DailyOfferUIItem.OnCollect awarded " + m_offerData.quantity + " " + m_offerData.offerPrefab.gameObject.name);
			if( null == CharacterDB.GetMetaData(EB.Hash.StringHash(m_offerData.offerPrefab.name)) )
			{
				EB.Debug.LogError("invalid CAC part specified for award: " + m_offerData.offerPrefab.name.ToString());
			}
			else
			{
				// CAC items come in as quantity 1.  Had to prefab 1 copies of the CAC item, so it has an icon.
				EB.Sparx.Hub.Instance.InventoryManager.AddItem(m_offerData.offerPrefab.name, m_offerData.quantity);
				Telemetry.Event("cac/daily", m_offerData.quantity, new System.Collections.Hashtable { {"name", m_offerData.offerPrefab.name} });
			}
			break;
		case DailyOffer.Type.kSpinToken:
			EB.Debug.Log ("DailyOfferUIItem.OnCollect awarded " + m_offerData.quantity + " " + GetSpinTokenName(m_offerData.spinTokenType) + " spin token");
			// Only the token type is passed on; quantity appears only in the log.
			GachaManager.Instance.AddFreeSpin((int)m_offerData.spinTokenType);
			break;
		}

		// Runs for every type, including ones where the reward was not granted, and the slot is
		// then marked collected.
		Profile.Instance.IncrementDailyOffersCollection();
		SetCollected(true);
	}

	string GetSpinTokenName(DailyOffer.SpinTokenType tokenType)
	{
		switch(tokenType)
		{
		case DailyOffer.SpinTokenType.kBronze:
			return "bronze";
		case DailyOffer.SpinTokenType.kSilver:
			return "silver";
		case DailyOffer.SpinTokenType.kGold:
			return "gold";
		case DailyOffer.SpinTokenType.kPlatinum:
			return "platinum";
		}
		// Used only for logging; token types with no name here return "INVALID".
		return "INVALID";
	}
}
