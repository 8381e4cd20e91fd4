using UnityEngine;
using System.Collections;

/// <summary>
/// Shows one item's buy screen with its name and owned count. Both purchase buttons ask
/// InventoryListener to buy one unit in the "boost" category at the metadata's hard or soft cost,
/// behind a blocking popup. The popup closes on completion whatever the result.
/// </summary>
public class StorePurchaseBoostUI : MonoBehaviour {

	private InventoryDB.MetaData itemMetaData;

	/// <summary>
	/// Must be called before either purchase button is used, since the handlers read the metadata
	/// stored here.
	/// </summary>
	public void SetParameters(InventoryDB.MetaData metadata)
	{
		itemMetaData = metadata;
		
		GameObject itemTexture = EB.Util.GetObjectExactMatch(gameObject, "ItemTexture");
		if (itemTexture != null)
		{
		}
		
		EB.UIUtils.SetLabelContents(gameObject, "ItemName", metadata.name);
		// The owned count comes from the inventory manager, looked up by the metadata name.
		EB.UIUtils.SetLabelContents(gameObject, "Count", EB.Sparx.Hub.Instance.InventoryManager.GetCount(metadata.name).ToString());
		EB.UIUtils.SetLabelContents(gameObject, "SoftCurrencyCount", "9999");
		EB.UIUtils.SetLabelContents(gameObject, "HardCurrencyCount", "19");
		EB.UIUtils.SetLabelContents(gameObject, "ButtonSoftCurrency", "9999");
		EB.UIUtils.SetLabelContents(gameObject, "ButtonHardCurrency", "19");
		
		GameObject buttonItem = EB.Util.GetObjectExactMatch(gameObject, "ButtonHardCurrency");
		// Both buttons are re-centered after their labels change, so icon and text stay aligned.
		EB.UIUtils.CenterSpriteAndLabel(buttonItem, "SpriteCurrencyIcon", "Label");

		buttonItem = EB.Util.GetObjectExactMatch(gameObject, "ButtonSoftCurrency");
		EB.UIUtils.CenterSpriteAndLabel(buttonItem, "SpriteCurrencyIcon", "Label");
	}	

	private void OnBack()
	{
		ScreenManager.Instance.EnableBgFade(false);
		
		ScreenManager.Instance.ClosePopup();		
	}

	private void OnPurchaseWithHard( GameObject caller )
	{
		EB.Debug.Log( "Purchase " + itemMetaData.name + " for " + itemMetaData.hardCost + " hard currency ..." );
		
		GameObject popup = ScreenManager.Instance.OpenPopup( "BlockingUI", true, true, false, true );
		BlockingUI ui = popup.GetComponent<BlockingUI>();
		ui.SetText( "PLEASE WAIT", "Transaction in progress ..." );
	
		Hashtable itemHash = new Hashtable();
		// The purchase request maps the item name to a quantity of 1.
		itemHash.Add( itemMetaData.name, (int)1 );
		InventoryListener.PurchaseHard( itemHash, "boost", itemMetaData.hardCost, new EB.Action<InventoryListener.PurchaseResult>( OnTransactionComplete ) );
	}

	private void OnPurchaseWithSoft( GameObject caller )
	{
		EB.Debug.Log( "Purchase " + itemMetaData.name + " for " + itemMetaData.softCost + " soft currency ..." );
		
		GameObject popup = ScreenManager.Instance.OpenPopup( "BlockingUI", true, true, false, true );
		BlockingUI ui = popup.GetComponent<BlockingUI>();
		ui.SetText( "PLEASE WAIT", "Transaction in progress ..." );
		
		Hashtable itemHash = new Hashtable();
		itemHash.Add( itemMetaData.name, (int)1 );
		InventoryListener.PurchaseSoft(itemHash, "boost", itemMetaData.softCost, new EB.Action<InventoryListener.PurchaseResult>( OnTransactionComplete ) );
	}
	
	/// <summary>
	/// The result is not checked: success and failure both turn off the fade and close the top
	/// popup.
	/// </summary>
	private void OnTransactionComplete( InventoryListener.PurchaseResult result ) {
		ScreenManager.Instance.EnableBgFade(false);

		ScreenManager.Instance.ClosePopup();		
	}
}
