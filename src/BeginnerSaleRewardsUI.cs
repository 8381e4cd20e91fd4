/*
 * Popup listing the items a beginner sale grants. SetParams stores the sale data and starts a
 * coroutine that fills one reward container per item with its count, localized name and texture.
 * Each texture is downloaded and the coroutine waits until the load callback clears a shared flag
 * before moving to the next item, so downloads run one at a time. When the popup finishes closing,
 * the textures of items whose names do not contain "Boost" are destroyed.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BeginnerSaleRewardsUI : PopupScript
{


	/// <summary>
	/// Parallel lists: the count at position i belongs to the item metadata at position i, so the
	/// count list must be at least as long as the item list.
	/// </summary>
	public class beginnerSaleData
	{
		public List<InventoryDB.MetaData> ItemsMetadata = new List<InventoryDB.MetaData>();
		public List<int> beginnerSaleAmmoCount = new List<int>();
	}

	public List<GameObject> rewardContainers = new List<GameObject>();
	/// <summary>
	/// Set before each download and cleared by OnTextureLoaded; SetValues polls it each frame.
	/// </summary>
	private bool isTextureLoading = false;
	
	private beginnerSaleData saleData;
	/// <summary>
	/// Because the test is strictly greater-than, 99999 still prints as digits while 100000 prints
	/// the infinity sign.
	/// </summary>
	private int ReallyBigNumberForCheckingInfinity = 99999; // any number that bigger than this one will be showned as infinity symbol
	
	void Awake()
	{
		EB.Util.GetObjectExactMatch(this.gameObject, "ButtonRight").GetComponent<ButtonScript>().onButtonClick += new ButtonScript.buttonEventHandler(this.Close);
	}

	void Start()
	{
		base.OnStart();
		//change Popup title text scale
		GameObject lblTitle = EB.Util.GetObjectExactMatch(this.gameObject, "LabelPopupTitle");
		lblTitle.transform.localScale = new Vector3(46.0f, 46.0f, 0.0f);
	}

	public void SetParams(beginnerSaleData weaponsData, StoreCurrencyUI.PurchaseOption chosenOffer)
	{
		this.saleData = weaponsData;
		StartCoroutine(SetValues((beginnerSaleData)weaponsData, chosenOffer));
	}

	private IEnumerator SetValues(beginnerSaleData weaponsData, StoreCurrencyUI.PurchaseOption chosenOffer)
	{
		int boostCount = 0;

		for (int i = 0; i < weaponsData.ItemsMetadata.Count; i++)
		{
			int index = i - boostCount;

			// Items beyond the number of containers are skipped and not shown.
			if (index < rewardContainers.Count)
			{
				UILabel countLabel = EB.Util.GetObjectExactMatch(rewardContainers[index], "Vault_Count").GetComponent<UILabel>();
		
				int AmmoCount = weaponsData.beginnerSaleAmmoCount[i];

				if(AmmoCount > ReallyBigNumberForCheckingInfinity){
					countLabel.text = "∞";
				}
				else{
					countLabel.text = AmmoCount.ToString();}  

					UILabel nameLabel = EB.Util.GetObjectExactMatch(rewardContainers[index], "ItemName").GetComponent<UILabel>();
				nameLabel.text = EB.Localizer.GetString(weaponsData.ItemsMetadata[i].friendlyName);

				UITexture texWeapon = EB.Util.GetObjectExactMatch(rewardContainers[index], "ItemTexture").GetComponent<UITexture>();
				LoadTexture(weaponsData.ItemsMetadata[i].uiTexturePath, texWeapon, "inventory");

				// Set after LoadTexture returns; the download coroutine first yields on the
				// request, so its callback cannot clear the flag before this line runs.
				isTextureLoading = true;

				while(isTextureLoading)
				{
					yield return new WaitForEndOfFrame();
				}
			}
		}
	}

	// Update is called once per frame
	void Update()
	{

	}

	private void LoadTexture(string imagePath, UITexture texHolder, string pathPrefix, string imageType = ".jpg")
	{
		// For example, the base URL for "inventory" plus "a/b" plus ".jpg" gives base + "a/b.jpg".
		string url = EB.Loader.GetBaseURL(pathPrefix) + imagePath + imageType;
		StartCoroutine(DoLoadTexure(url, texHolder));
	}

	private IEnumerator DoLoadTexure(string url, UITexture texHolder)
	{
		WWW www = new WWW (url);

		yield return www;

		OnTextureLoaded (www.texture, texHolder);
	}

	public	void	OnTextureLoaded(Texture2D t, UITexture texHolder)
	{
		if (texHolder != null && t != null)
		{
			texHolder.mainTexture = t;
			texHolder.enabled = true;
		}
		// Cleared even when the download gave no texture, so SetValues never waits forever on a
		// failed load.
		isTextureLoading = false;
	}

	protected override void OnTransitionOutComplete()
	{
		// Bounded by the shorter of the item list and the container list, matching how many
		// containers SetValues could fill.
		for (int i = 0; i < saleData.ItemsMetadata.Count && i < rewardContainers.Count; i++) {
			if (!saleData.ItemsMetadata[i].name.Contains ("Boost")) {
				UITexture texWeapon = EB.Util.GetObjectExactMatch (rewardContainers [i], "ItemTexture").GetComponent<UITexture> ();
				ReleaseTexture (texWeapon);
			}
		}
		base.OnTransitionOutComplete();
	}

	private void ReleaseTexture(UITexture texHolder)
	{
		if (texHolder != null)
		{
			if (texHolder.mainTexture != null)
			{
				// Destroys the texture assigned by OnTextureLoaded, then clears the reference so
				// the holder does not point at a destroyed object.
				Destroy(texHolder.mainTexture);
			}
			
			texHolder.mainTexture = null;
		}
	}
}
