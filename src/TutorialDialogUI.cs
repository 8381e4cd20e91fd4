/*
 * Tutorial popup that shows a title, description, button text and optional head and face images.
 * On close it fires a sequence event tagged with the tutorial id. OnAwake caches the face atlas
 * from the default character part's prefab. OnStart hides HUD elements and OnTransitionOutComplete
 * shows them again. SetParameters fills the labels and prepares the "Texture" and "Texture2"
 * widgets by copying atlas materials and choosing UV rects by texture name. A separate UI image
 * may be loaded asynchronously into "Texture".
 */
using EB;
using UnityEngine;

public class TutorialDialogUI : PopupScript
{
    public string _tutorialId;

    public SmoothMoves.TextureAtlas headAtlas;
    public SmoothMoves.TextureAtlas faceAtlas;
    private SmoothMoves.TextureAtlas loadedFaceAtlas;

    private Material material;

    protected override void OnAwake()
    {
        // Loads part 0's prefab synchronously. If it has no CharacterData, loadedFaceAtlas stays
        // null, and SetParameters relies on it whenever a faceTexture is given.
        CharacterDB.MetaData metaData = CharacterDB.GetDefaultPart(0);

        GameObject prefab = EB.Assets.Load(metaData.assetPrefabPath) as GameObject;
        CharacterData characterData = prefab.GetComponent<CharacterData>();

        if (characterData != null)
        {
            loadedFaceAtlas = characterData.FaceAtlas;
        }

        base.OnAwake();
    }

    protected override void OnStart()
    {
        base.OnStart();
        GameHUD.Instance.HideElementsForTutorialPopup(true);
    }

    protected override void OnTransitionOutComplete()
    {
        base.OnTransitionOutComplete();
        // Fires after the base transition completes and before the HUD is restored. The event
        // carries the id stored by SetParameters.
        EB.Sequence.Component.Activate(gameObject, _tutorialId, typeof(SequenceEvent_OnTutorialDialogClosed));
        
        GameHUD.Instance.HideElementsForTutorialPopup(false);

    }

    public void SetParameters(string tutorialId, string description, string title, string buttonText, string uiTexturePath, 
        string headTexture, Vector3 headScale, string faceTexture, Vector3 faceScale, Vector3 faceOffset, Material material)
    {
        _tutorialId = tutorialId;
        UIUtils.SetLabelContents(gameObject, "LabelPopupTitle", title);
        UIUtils.SetLabelContents(gameObject, "LabelDescription", description);

        GameObject button = Util.GetObjectExactMatch(gameObject, "CloseButton");
        UIUtils.SetLabelContents(button, "Label", buttonText);

        if (!string.IsNullOrEmpty(uiTexturePath))
        {
            TexturePoolManager.Instance.LoadTexture(uiTexturePath, OnTextureLoaded);
        }

        if (!string.IsNullOrEmpty(headTexture))
        {
            // Copies the atlas material so the shader swap does not change the atlas's shared
            // material.
            Material mat = new Material(headAtlas.material);
            mat.shader = Shader.Find("Unlit/Transparent Colored");

            UITexture sprite = Util.GetObjectExactMatch(gameObject, "Texture").GetComponent<UITexture>();
            sprite.material = mat;
            
            // The lookup goes texture name → GUID → index → UV rect, and that rect selects the
            // image's region of the atlas.
            string guid = headAtlas.GetTextureGUIDFromName(headTexture);
            int index = headAtlas.GetTextureIndex(guid);
            Rect rect = headAtlas.uvs[index];
            sprite.uvRect = rect;
            // Vector3.zero means keep the widget's existing scale.
            if (headScale != Vector3.zero)
            {
                sprite.transform.localScale = headScale;
            }
        }

        if (!string.IsNullOrEmpty(faceTexture))
        {
            Material mat = new Material(loadedFaceAtlas.material);
            mat.shader = Shader.Find("Unlit/Transparent Colored");

            UITexture sprite = Util.GetObjectExactMatch(gameObject, "Texture2").GetComponent<UITexture>();
            sprite.material = mat;

            string guid = loadedFaceAtlas.GetTextureGUIDFromName(faceTexture);

            int index = loadedFaceAtlas.GetTextureIndex(guid);

            Rect rect = loadedFaceAtlas.uvs[index];

            sprite.uvRect = rect;
            if (faceScale != Vector3.zero)
            {
                sprite.transform.localScale = faceScale;
            }
            // Added to the current position, so calling SetParameters again shifts the face
            // further.
            sprite.transform.localPosition += faceOffset;
        }

        // This parameter shadows the field of the same name. Because this block runs after the
        // head block, its material replaces the head material on "Texture", and the widget is then
        // sized pixel-perfect and enlarged 1.5×.
        if (material != null)
        {
            Material mat = new Material(material);
            mat.shader = Shader.Find("Unlit/Transparent Colored");

            UITexture sprite = Util.GetObjectExactMatch(gameObject, "Texture").GetComponent<UITexture>();
            sprite.material = mat;
            sprite.MakePixelPerfect();
            sprite.transform.localScale *= 1.5f;
        }
    }

    /// <summary>
    /// Skipped for a null texture or a missing UITexture. Otherwise the image is sized
    /// pixel-perfect, then shrunk to 0.75×.
    /// </summary>
    public void OnTextureLoaded(Texture2D t)
    {
        if (t != null)
        {
            UITexture sprite = Util.GetObjectExactMatch(gameObject, "Texture").GetComponent<UITexture>();
            if (sprite != null)
            {
                sprite.mainTexture = t;
                sprite.MakePixelPerfect();
                sprite.transform.localScale = sprite.transform.localScale * 0.75f;
            }
        }
    }
}
