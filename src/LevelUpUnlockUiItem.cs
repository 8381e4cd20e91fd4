/*
 * Shows one unlock entry. On awake it finds its child texture and removes any UIPanel on itself.
 * When given a texture path it requests that texture from the pool; on load the texture is made
 * pixel-perfect and passed to the TextureFade on the same object.
 */
using UnityEngine;

public class LevelUpUnlockUiItem : MonoBehaviour
{

    private string uiTexturePath;

    UITexture image;
	
    void Awake()
    {
        image = GetComponentInChildren<UITexture>();
        UIPanel p = GetComponent<UIPanel>();
        if( p != null ) { GameObject.Destroy(p); }
    }

    public void SetTexturePath(string texturePath)
    {
        uiTexturePath = texturePath;
        // Each new path triggers a fresh load request.
        Refresh();
    }
    
    public void Refresh()
    {
        TexturePoolManager.Instance.LoadTexture(uiTexturePath, OnTextureLoaded);
    }
    
    public void OnTextureLoaded(Texture2D t)
    {   
        if (image != null && t != null)
        {         
            image.mainTexture = t;
           image.MakePixelPerfect(); 
            TextureFade tf = GetComponent<TextureFade>();
            tf.SetTexture(image);
        }
    }
	
	public void SetItemName(string s)
	{
        EB.UIUtils.SetLabelContents(gameObject, "LabelUnlocked", s);
	}
}
