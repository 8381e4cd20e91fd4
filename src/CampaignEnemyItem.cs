/*
 * Shows an enemy portrait whose texture comes from the shared texture pool on demand. Awake hides
 * the texture and shows the "off" background. Load requests texturePath once and switches to the
 * "on" background. Unload blanks the texture and releases the path so a later Load can request it
 * again, and the hasTextureAssigned flag matches each request with one release.
 */
using UnityEngine;
using EB;

public class CampaignEnemyItem : MonoBehaviour
{
	public string texturePath = string.Empty;
	private UITexture uiTexture;
	private GameObject backgroundOn;
	private GameObject backgroundOff;
	public bool hasTextureAssigned {get; set;}
	
	public static void EmptyTextureCache(){
		TexturePoolManager.Instance.ClearPool(false);
	}
	
	void Awake ()
	{		
		if (gameObject.GetComponent<TextureFade>() == null)
		{
			gameObject.AddComponent<TextureFade>();
		}
		
		hasTextureAssigned = false;
		uiTexture = gameObject.GetComponentInChildren<UITexture>();
		uiTexture.alpha = 0;			
		backgroundOn = gameObject.GetObjectExactMatch ("background_on");
		backgroundOff = gameObject.GetObjectExactMatch ("background_off");
		backgroundOn.SetActive (false);
	}
	
	public void Load()
	{
		if (!hasTextureAssigned)
		{
			TexturePoolManager.Instance.LoadTexture(texturePath, this, OnTextureLoaded);
			hasTextureAssigned = true;
			
			backgroundOn.SetActive (true);
			backgroundOff.SetActive (false);
		}
	}
	
	/// <summary>
	/// Runs when the pool delivers the texture; a null result leaves the texture hidden at alpha 0.
	/// </summary>
	private void OnTextureLoaded(Texture2D texture)
	{
		if (texture != null)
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
			TexturePoolManager.Instance.ReleaseTexture(texturePath);
			hasTextureAssigned = false;
		}
	}
	
	void OnDestroy()
	{
		TexturePoolManager.Instance.ReleaseTexture(texturePath);
	}
}
