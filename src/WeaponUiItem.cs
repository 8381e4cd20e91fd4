/*
 * Displays one weapon tile: name, buy and unlock buttons, lock overlay, owned count and a pooled
 * icon texture. Awake caches the child widgets by exact name and records whether the game runs in
 * SP mode. SetMetaData has to come before Refresh, since Refresh reads the metadata and the loaded
 * item prefab. Refresh redraws every widget and then requests the icon. The texturePath field
 * tracks the one pooled texture this tile holds, which is released before each new load and on
 * destroy.
 */
using UnityEngine;
using EB;
using Sparx = EB.Sparx;

public class WeaponUiItem : MonoBehaviour
{
	InventoryDB.MetaData metaData;
	UILabel title;
	UILabel inventoryCount;
	UILabel lockLevel;
	UISprite lockFader;
	GameObject buyButton;
	GameObject unlockButton;
	GameObject lockGroup;
	GameObject inventoryCountGroup;
	
	public UITexture image;
	
	TextureFade fader;
	GameObject inventoryItemPrefab;
	string texturePath;
	/// <summary>
	/// True in SP mode, where free weapons show their real count instead of an infinity sign.
	/// </summary>
	bool isSP;


	#region public voids...

	private void Awake()
	{
		title = Util.GetObjectExactMatch(gameObject, "ItemName").GetComponent<UILabel>();
		buyButton = Util.GetObjectExactMatch(gameObject, "ButtonBuy");
		unlockButton = Util.GetObjectExactMatch(gameObject, "ButtonUnlock");
		image = Util.GetObjectExactMatch(gameObject, "ItemTexture").GetComponent<UITexture>();
		inventoryCountGroup = Util.GetObjectExactMatch(gameObject, "ItemCount");
		inventoryCount = Util.GetObjectExactMatch(gameObject, "ItemCountLabel").GetComponent<UILabel>();
		lockGroup = Util.GetObjectExactMatch(gameObject, "Lock");
		lockLevel = Util.GetObjectExactMatch(lockGroup, "LockLabel").GetComponent<UILabel>();
		lockFader = Util.GetObjectExactMatch(lockGroup, "fader").GetComponent<UISprite>();
		fader = GetComponent<TextureFade>();

		GameAttributes.ModeType mode = GameAttributes.GetMode(GameAttributes.GetValue(GameAttributes.AttributeType.Mode));
		isSP = (mode == GameAttributes.ModeType.SP);
			
		// Remove the panel that may be attached to the item; it is not needed.
		UIPanel panel = GetComponent<UIPanel>();
		if(panel != null)
		{
			Destroy(panel);
		}
	}

	/// <summary>
	/// Sets the meta data and physically attempts to load the prefab.
	/// </summary>
	/// <param name="m">M.</param>
	public void SetMetaData(InventoryDB.MetaData m)
	{
		metaData = m;
		// Refresh depends on this prefab: the icon and counts are updated only when it carries an
		// InventoryItem.
		inventoryItemPrefab = EB.Assets.Load(metaData.assetPrefabPath) as GameObject;
		Refresh();
	}
	
	/// <summary>
	/// Returns the meta information for who we are, and what we do.
	/// </summary>
	/// <returns>The meta data.</returns>
	public InventoryDB.MetaData GetMetaData()
	{
		return metaData;
	}

	/// <summary>
	/// Updates user display of data.
	/// </summary>
	public void Refresh()
	{
		SetTitle(metaData.friendlyName);
		ReleaseWeaponTexture();

		// Free weapons never show Buy; other weapons show Buy only while unlocked, and Unlock
		// shows only while locked.
		if (metaData.IsFree)
		{
			NGUITools.SetActive(buyButton, false);
		}
		else
		{
			NGUITools.SetActive(buyButton, !metaData.IsLocked);
		}
		NGUITools.SetActive(unlockButton, metaData.IsLocked);

		InventoryItem invItem = Util.FindComponent<InventoryItem>(inventoryItemPrefab);
		if (invItem != null)
		{
			if (metaData != null)
			{
				lockLevel.text = metaData.levelRequired.ToString();
				
				int inventoryCountValue = Sparx.Hub.Instance.InventoryManager.GetCount(metaData.name);
				
				// Free weapons outside SP mode read as infinite; otherwise the owned count is
				// shown, e.g. 3 owned gives x3.
				if (metaData.IsFree && !isSP)
				{
					inventoryCount.text = "∞".ToString();
				}
				else
				{
					inventoryCount.text = "x" + inventoryCountValue.ToString();
				}
				
				bool isLocked = metaData.IsLocked;
				
				NGUITools.SetActive(lockGroup, isLocked);
				NGUITools.SetActive(Util.GetObject(lockGroup, "Level"), isLocked && !metaData.isChampionshipTierReward);
				if (isLocked)
				{
					// Championship tier rewards point to the campaign and hide the level
					// requirement.
					unlockButton.GetComponentInChildren<UILabel>().text = (metaData.isChampionshipTierReward ? "ID_UI_HOME_CAMPAIGN" : "ID_UI_STORE_UNLOCK");
				}
				
				
				
				// The icon is dimmed to 0.3 when none are owned or a ResultsUI popup is open, and
				// in that case the count is hidden for locked items.
				if (inventoryCountValue == 0 || ScreenManager.Instance.GetPopup("ResultsUI") != null)
				{
					NGUITools.SetActive(inventoryCountGroup, !isLocked);
					image.alpha = 0.3f;
				}
				else
				{
					NGUITools.SetActive(inventoryCountGroup, true);
					image.alpha = 1;
				}
				
				if (isLocked)
				{
					lockFader.alpha = 0.65f;
				}
			}
			
			LoadWeaponTexture(invItem.uiTexturePath);
		}
	}
	#endregion public voids...

	#region private voids...
	private void ReleaseWeaponTexture()
	{
		// Releases only a texture this tile requested, and clears the path so a second release
		// does nothing.
		if (!string.IsNullOrEmpty(texturePath))
		{
			TexturePoolManager.Instance.ReleaseTexture(texturePath);
			texturePath = null;
		}
	}

	private void LoadWeaponTexture(string weaponTexturePath)
	{
		ReleaseWeaponTexture();

		texturePath = weaponTexturePath;
		TexturePoolManager.Instance.LoadTexture(
			texturePath, 
			OnTextureLoaded);
	}
	
	public void OnTextureLoaded(Texture2D t)
	{
		// A texture is accepted only if its name equals the current path, so a load that completes
		// after the path changed or was released is ignored.
		if (image != null && t != null && texturePath == t.name)
		{
			image.mainTexture = t as Texture2D;
			fader.SetTexture(image);
		}
	}
	
	/// <summary>
	/// Sets the item title.
	/// </summary>
	/// <param name="s">The title text.</param>
	public void SetTitle(string s)
	{
		title.text = s;
	}

	/// <summary>
	/// Cleans up the texture when the object is destroyed (when the page is unloading)
	/// </summary>
	private void OnDestroy()
	{
		ReleaseWeaponTexture();
	}
	#endregion private voids...
}
