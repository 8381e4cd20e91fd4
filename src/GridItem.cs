/*
 * Grid cell that loads a pooled texture into the UITexture under uiTextureContainer and fades it
 * in. Awake adds TextureFade and UIDragPanelContents when they are missing and hides the texture.
 * Load requests the texture at most once per assignment, and Unload clears it and releases it to
 * the pool; hasTextureAssigned tracks which of the two happened last.
 */
using UnityEngine;

public class GridItem : MonoBehaviour
{
	public	GameObject		uiTextureContainer;
	public string			texturePath = string.Empty;

	protected UITexture 	uiTexture;

	public bool 			hasTextureAssigned {get;protected set;}

	public static void EmptyTextureCache()
	{
		TexturePoolManager.Instance.ClearPool(false);
	}

	public virtual void Load()
	{
		if (uiTextureContainer == null)
			return;

		if (!hasTextureAssigned && !string.IsNullOrEmpty(this.texturePath))
		{
			TexturePoolManager.Instance.LoadTexture(this.texturePath, this, OnTextureLoaded);
			// The flag is set right after the request, before the callback arrives, so repeated
			// Load calls do not request the texture again.
			hasTextureAssigned = true;
		}
	}
	
	#region Unity methods
	
	void Awake()
	{
		if (this.gameObject.GetComponent<TextureFade>() == null) {
			this.gameObject.AddComponent<TextureFade>();
		}
		hasTextureAssigned = false;	
		if (this.gameObject.GetComponent<UIDragPanelContents>() == null) {
			this.gameObject.AddComponent<UIDragPanelContents>();
		}
		OnAwake();
	}

	protected virtual void OnAwake()
	{
		if (uiTextureContainer == null)
			return;
		uiTexture = EB.Util.FindComponent<UITexture>(uiTextureContainer);
		if (uiTexture == null) {
			EB.Debug.LogError("Missing UITexture component!", this);
			return;
		}
		uiTexture.alpha = 0f;
	}
	#endregion
	
	#region Callbacks
	
	protected virtual void OnTextureLoaded(Texture2D texture)
	{
		if (texture != null && uiTexture != null)
		{
			// The texture is disabled and set transparent while it is swapped, so TextureFade can
			// fade it in from alpha 0.
			uiTexture.enabled = false;
			uiTexture.alpha = 0f;
			uiTexture.mainTexture = texture;
			GetComponent<TextureFade>().SetTexture(uiTexture);
			uiTexture.enabled = true;
		}
	}
	
	#endregion
	
	public virtual void Unload()
	{
		if (uiTextureContainer == null)
			return;

		if (hasTextureAssigned)
		{
			uiTexture.alpha = 0f;
			uiTexture.mainTexture = null;
			uiTexture.enabled = false;

			// The release is keyed by path, so texturePath must not change between Load and
			// Unload.
			TexturePoolManager.Instance.ReleaseTexture(this.texturePath);
			hasTextureAssigned = false;
		}
	}
}
