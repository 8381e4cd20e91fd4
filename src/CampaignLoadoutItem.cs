/*
 * Shows a loadout item's pooled texture together with a count label. The texturePath field doubles
 * as the ownership flag: LoadTexture releases any held path before requesting a new one, and
 * ReleaseTexture hands the path back once and empties it. OnTextureLoaded ignores any texture
 * whose name no longer matches, so a late result for a replaced path is not shown.
 */
using UnityEngine;
using EB;

public class CampaignLoadoutItem : MonoBehaviour
{
	private string texturePath = string.Empty;
	public bool hasTextureAssigned
	{
		get { return !string.IsNullOrEmpty(texturePath); }
	}
	
	
	private UITexture uiTexture;
	private GameObject countObj;
	
	private int _count = 1;
	public int Count
	{
		get{ return _count; }
		// Setting Count before Awake only stores the value; the label is updated only by sets made
		// after Awake has found countObj.
		set
		{ 
			_count = value;
			
			if (countObj != null)
			{
				EB.UIUtils.SetLabelContents(countObj, "Label", _count.ToString());
			}
		}
	}
	
	void Awake ()
	{
		if (gameObject.GetComponent<TextureFade>() == null)
		{
			gameObject.AddComponent<TextureFade>();
		}
		
		uiTexture = gameObject.GetComponentInChildren<UITexture>();
		uiTexture.alpha = 0;
		
		countObj = gameObject.GetObjectExactMatch("Count");
	}
	
	public void LoadTexture(string texturePath)
	{
		ReleaseTexture();
		this.texturePath = texturePath;
		TexturePoolManager.Instance.LoadTexture(texturePath, this, OnTextureLoaded);
	}
	
	private void OnTextureLoaded(Texture2D texture)
	{
		if (texture != null && texturePath == texture.name)
		{
			uiTexture.mainTexture = texture;
			uiTexture.enabled = true;
			GetComponent<TextureFade>().SetTexture(uiTexture);
		}
	}
	
	public virtual void Unload()
	{
		if (hasTextureAssigned)
		{
			uiTexture.alpha = 0;
			uiTexture.mainTexture = null;
			uiTexture.enabled = false;
			
			ReleaseTexture();
		}
	}
	
	public void HideCount()
	{
		countObj.SetActive(false);
	}
	
	void OnDestroy()
	{
		ReleaseTexture();
	}
	
	private void ReleaseTexture()
	{
		if (hasTextureAssigned)
		{
			TexturePoolManager.Instance.ReleaseTexture(texturePath);
			texturePath = string.Empty;
		}
	}
}
