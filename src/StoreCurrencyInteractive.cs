/// <summary>
/// Shows one currency purchase offer on a store row. Setting purchaseOption calls Refresh, which
/// picks the hard or soft currency layout, fills the quantity, bonus, price and note labels from
/// the option and its offer info, and chooses the best-value or popular badge. It then asks the
/// texture pool for the offer's icon; OnTextureLoaded applies it, and OnDestroy releases the last
/// requested path.
/// </summary>
public class StoreCurrencyInteractive : UnityEngine.MonoBehaviour
{
	private StoreCurrencyUI.PurchaseOption _purchaseOption;

	private UITexture image;

	private string texturePath;

	public StoreCurrencyInteractive()
	{
	}

	public StoreCurrencyUI.PurchaseOption purchaseOption
	{
		get
		{
			return this._purchaseOption;
		}
		set
		{
			this._purchaseOption = value;
			this.Refresh();
		}
	}

	public void Refresh()
	{
		// Hard currency shows the item texture and the hard-currency text; any other currency
		// shows the soft sprites and soft text.
		bool flag = this.purchaseOption.currency == CurrencyType.Hard;
		EB.Util.GetObjectExactMatch(base.gameObject, "SpriteCurrencySoft").SetActive(!flag);
		EB.Util.GetObjectExactMatch(base.gameObject, "ItemTexture").SetActive(flag);
		EB.Util.GetObjectExactMatch(base.gameObject, "SpriteCurrencyHardForSoft").SetActive(!flag);
		EB.UIUtils.SetLabelContents(base.gameObject, "LabelItemQuantity", EB.Localizer.Format((!flag) ? "ID_UI_CURRENCY_STORE_SOFT_QUANTITY" : "ID_UI_CURRENCY_STORE_HARD_QUANTITY", new object[]
		{
			this.purchaseOption.quantity
		}));
		EB.UIUtils.SetLabelContents(base.gameObject, "LabelItemDescription", EB.Localizer.Format((!flag) ? "ID_UI_CURRENCY_STORE_SOFT_DESCRIPTION" : "ID_UI_CURRENCY_STORE_HARD_DESCRIPTION", new object[0]));
		string text = string.Empty;
		// Only the first catalog item in the offer is shown as a bonus line; with none, the bonus
		// label is cleared.
		System.Collections.ArrayList arrayList = EB.Dot.Array("catalogItems", this._purchaseOption.offer.info, new System.Collections.ArrayList());
		if (arrayList.Count > 0)
		{
			UnityEngine.Debug.LogWarning("have a catalog item! " + arrayList[0].ToString());
			System.Collections.Hashtable hashtable = arrayList[0] as System.Collections.Hashtable;
			int num = 0;
			// If parsing fails the id stays 0, and if no metadata matches, the name is empty and
			// no bonus text is built.
			int.TryParse(hashtable["itemId"].ToString(), out num);
			InventoryDB.MetaData metaDataFromServerId = InventoryDB.GetMetaDataFromServerId(num);
			string text2 = string.Empty;
			if (metaDataFromServerId != null)
			{
				text2 = metaDataFromServerId.friendlyName;
			}
			string text3 = hashtable["numOfItems"].ToString();
			int num2 = 0;
			int.TryParse(text3, out num2);
			if (num2 > 0 && !string.IsNullOrEmpty(text2))
			{
				string text4 = num2.ToString();
				// Counts above 99999 are shown as "infinite" instead of a number.
				if (num2 > 99999)
				{
					text4 = "infinite";
				}
				text = EB.Localizer.Format("ID_UI_CURRENCY_BONUS_ITEM", new object[]
				{
					text4,
					text2
				});
			}
		}
		EB.UIUtils.SetLabelContents(base.gameObject, "LabelItemBonusItems", text);
		string text5 = string.Empty;
		// Bonus hard currency from the offer info; 0 or a missing key leaves that label empty.
		int num3 = EB.Dot.Integer("igcBonus", this._purchaseOption.offer.info, 0);
		if (num3 > 0)
		{
			text5 = EB.Localizer.Format("ID_UI_CURRENCY_BONUS_HARD", new object[]
			{
				num3
			});
		}
		EB.UIUtils.SetLabelContents(base.gameObject, "LabelItemBonusCurrency", text5);
		// The price goes into the label that matches the currency, and the other one is cleared.
		EB.UIUtils.SetLabelContents(base.gameObject, "LabelItemCostCurrencyHard", (!flag) ? string.Empty : this.purchaseOption.price);
		EB.UIUtils.SetLabelContents(base.gameObject, "LabelItemCostCurrencySoft", (!flag) ? this.purchaseOption.price : string.Empty);
		// A general note takes the place of both badges.
		bool flag2 = this.purchaseOption.notes.Length > 0;
		EB.UIUtils.SetLabelContents(base.gameObject, "LabelItemGeneralNote", this.purchaseOption.notes);
		EB.Util.GetObjectExactMatch(base.gameObject, "BackgroundGeneralNote").SetActive(flag2);
		// Popular wins over best value: an offer flagged both shows only the popular badge.
		bool flag3 = !flag2 && this.purchaseOption.isBestOffer && !this.purchaseOption.isPopular;
		bool flag4 = !flag2 && this.purchaseOption.isPopular;
		EB.Util.GetObjectExactMatch(base.gameObject, "LabelItemBestValue1").SetActive(flag4 || flag3);
		EB.Util.GetObjectExactMatch(base.gameObject, "LabelItemBestValue2").SetActive(flag4 || flag3);
		EB.Util.GetObjectExactMatch(base.gameObject, "BackgroundBestValue").SetActive(flag3);
		EB.Util.GetObjectExactMatch(base.gameObject, "BackgroundPopular").SetActive(flag4);
		if (flag3)
		{
			EB.UIUtils.SetLabelContents(base.gameObject, "LabelItemBestValue", "ID_UI_CURRENCY_STORE_BEST_VALUE");
		}
		else if (flag4)
		{
			EB.UIUtils.SetLabelContents(base.gameObject, "LabelItemBestValue1", "ID_UI_CURRENCY_STORE_POPULAR1");
			EB.UIUtils.SetLabelContents(base.gameObject, "LabelItemBestValue2", "ID_UI_CURRENCY_STORE_POPULAR2");
		}
		EB.UIUtils.SetLabelContents(base.gameObject, "LabelName", this._purchaseOption.name);
		// The icon is picked by iconIndex, for example index 3 gives
		// "currency_ui/UI_currency_hard_3".
		this.texturePath = "currency_ui/UI_currency_hard_" + this._purchaseOption.iconIndex;
		this.image = EB.Util.GetObjectExactMatch(base.gameObject, "ItemTexture").GetComponent<UITexture>();
		TexturePoolManager.Instance.LoadTexture(this.texturePath, new EB.Action<UnityEngine.Texture2D>(this.OnTextureLoaded));
	}

	public void OnTextureLoaded(UnityEngine.Texture2D t)
	{
		// The image may be gone or the load may have failed by the time the callback runs; in
		// either case the texture is not applied.
		if (this.image != null && t != null)
		{
			this.image.mainTexture = t;
			this.image.color = UnityEngine.Color.white;
			this.image.MakePixelPerfect();
		}
	}

	private void OnDestroy()
	{
		// Hands back the pooled texture for the most recent path that Refresh asked for.
		TexturePoolManager.Instance.ReleaseTexture(this.texturePath);
	}
}
