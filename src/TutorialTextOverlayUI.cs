/*
 * Tutorial popup that shows a description with optional images and signals the tutorial sequence
 * when it closes. On awake it loads the default character prefab to take its face atlas.
 * SetParameters fills the text, then builds images: a pooled UI texture, a head cut from
 * headAtlas, a face cut from the loaded face atlas, or a given material, each material copied and
 * given an unlit transparent shader. Opening hides HUD elements, and a completed close restores
 * them, fires the closed event for the tutorial id and destroys the object.
 */
using UnityEngine;
using EB.Sequence;

public class TutorialTextOverlayUI : PopupScript
{
    public string _tutorialId;
    public SmoothMoves.TextureAtlas headAtlas;
    public SmoothMoves.TextureAtlas faceAtlas;
    private SmoothMoves.TextureAtlas loadedFaceAtlas;
    private Material material;


    override protected void OnAwake()
    {
        // The face image in SetParameters is cut from this loaded atlas.
        CharacterDB.MetaData defaultCharacter = CharacterDB.GetDefaultPart(0);
        GameObject character = EB.Assets.Load(defaultCharacter.assetPrefabPath) as GameObject;
        CharacterData characterData = character.GetComponent<CharacterData>();
        if (characterData != null)
        {
            loadedFaceAtlas = characterData.FaceAtlas;                    
        }

        base.OnAwake();

    }



    override protected void OnStart()
    {
        base.OnStart();
        GameHUD.Instance.HideElementsForTutorialPopup(true);
    }



    override protected void OnTransitionOutComplete()
    {
        base.OnTransitionOutComplete();
        if (GameHUD.Instance != null)
        {
            GameHUD.Instance.HideElementsForTutorialPopup(false);
        }
        EB.Sequence.Component.Activate(this.gameObject, _tutorialId, typeof(SequenceEvent_OnTutorialDialogClosed));
        GameObject.Destroy(this.gameObject);
    }

    /// <summary>
    /// Closes only on a matching id, so one request can target a single overlay among several.
    /// </summary>
    void CloseOverlay(string tutorialId)
    {
        if (tutorialId == _tutorialId)
        {
            OnClose();
        }
    }

    void CloseAllOverlays()
    {
        OnClose();
    }

    public void SetParameters(string tutorialId, string description, string title,
        string uiTexturePath,
        string headTexture,
        Vector3 headScale,
        string faceTexture,
        Vector3 faceScale,
        Vector3 faceOffset,
        Material material)
    {
        _tutorialId = tutorialId;
        EB.UIUtils.SetLabelContents(this.gameObject, "LabelDescription", description);

        if (!string.IsNullOrEmpty(uiTexturePath))
            TexturePoolManager.Instance.LoadTexture(uiTexturePath, OnTextureLoaded);


        if (!string.IsNullOrEmpty(headTexture))
        {
            // Copying the atlas material before changing its shader leaves the shared atlas
            // material unchanged.
            Material newMaterial = new Material(headAtlas.material);
            newMaterial.shader = Shader.Find("Unlit/Transparent Colored");
            UITexture uv = EB.Util.GetObjectExactMatch(gameObject, "Texture").GetComponent<UITexture>();
            uv.material = newMaterial;
            // Texture name to GUID to index to UV rect; the rect picks the head's region of the
            // atlas texture.
            string headGuid = headAtlas.GetTextureGUIDFromName(headTexture);
            int headIndex = headAtlas.GetTextureIndex(headGuid);
            Rect headRect = headAtlas.uvs[headIndex];
            uv.uvRect = headRect;

            // A zero scale keeps the widget's existing scale.
            if (headScale != Vector3.zero)
                uv.transform.localScale = headScale;



        }



        if (!string.IsNullOrEmpty(faceTexture))
        {

            Material newFaceMaterial = new Material(loadedFaceAtlas.material);
            newFaceMaterial.shader = Shader.Find("Unlit/Transparent Colored");
            UITexture uv2 = EB.Util.GetObjectExactMatch(gameObject, "Texture2").GetComponent<UITexture>();
            uv2.material = newFaceMaterial;

            

            string guid = loadedFaceAtlas.GetTextureGUIDFromName(faceTexture);
            int index = loadedFaceAtlas.GetTextureIndex(guid);
            Rect faceRect = loadedFaceAtlas.uvs[index];

            uv2.uvRect = faceRect;

            if(faceScale != Vector3.zero)
                uv2.transform.localScale = faceScale;

            // The offset is added to the current position, so each call moves the face again.
            uv2.transform.localPosition = uv2.transform.localPosition + faceOffset;

        }


         // Runs after the head block, so a given material replaces the head material on the same
         // Texture widget.
         if (material != null)
        {
            Material newMaterial = new Material(material);
            newMaterial.shader = Shader.Find("Unlit/Transparent Colored");
            UITexture uv = EB.Util.GetObjectExactMatch(gameObject, "Texture").GetComponent<UITexture>();
            uv.material = newMaterial;
        
            uv.MakePixelPerfect();
            // Enlarges the pixel-perfect size by half, e.g. 100 pixels becomes 150.
            uv.transform.localScale *= 1.5f;

        }


    }

    public void OnTextureLoaded(Texture2D t)
	{
		if (t != null)
		{
			UITexture uitex = EB.Util.GetObjectExactMatch(gameObject, "Texture").GetComponent<UITexture>();
			if (uitex != null)
			{
				uitex.mainTexture = t;
                uitex.MakePixelPerfect();
                // Shown at three quarters of its pixel size, e.g. 200 pixels becomes 150.
                uitex.transform.localScale = uitex.transform.localScale * .75f;
			}
		}
	}


}
