/*
 * Plays a timed intro slideshow as a state machine. Refresh applies each state's image load,
 * subtitle or scroll, and Update moves to the next state once that state's duration in States has
 * passed since Refresh last ran. Images are downloaded from the UI base URL one at a time, and
 * ReleaseTexture destroys the previous one. Awake picks a phone or non-phone layout scale and
 * mutes the jukebox, and OnDestroy restores muting from the sound option. Exit is reached at the
 * end or on a click; it fades in, closes the popup and may start the first-login check.
 */
using UnityEngine;
using System.Collections;

public class IntroSequenceUI : MonoBehaviour 
{
    /// <summary>
    /// Numeric order is playback order because Update steps with ++, and Count (19) marks the end.
    /// </summary>
    public enum IntroState
    {
        Image1_wait1,
        Image1_text1,
        Image1_scroll,
        Image1_wait2,
        Image1_text2,

        Image2_wait1,
        Image2_text,

        Image3_wait1,
        Image3_text,

        Image4_wait1,
        Image4_text1,
        Image4_text2,

        Image5_wait1,

        Image6_wait1,

        Image7_wait1,

        Image8_wait1,

        Image9_wait1,
        Image9_text1,
        Image9_text2,

        Count
    }
    
    [System.Serializable]
    public class State
    {
        public IntroState state;
        public float duration;
    }

    /// <summary>
    /// Indexed by the enum's numeric value, so entry n holds the duration of the nth state; the
    /// state field of an entry is not read here.
    /// </summary>
    public State[] States = new State[(int)IntroState.Count];
    public Vector3 initialImagePosition = new Vector3(-256, 0, 0);
    /// <summary>
    /// Base scroll distance, which Awake doubles or multiplies by 1.3 to match the layout.
    /// </summary>
    private int pixelsToScroll = 512;

    private IntroState currentState;
    private float timer;
    private UITexture image;
    private TextureFade fader;
    private UILabel text1;
    private UILabel text2;
    private string imagePath;
    public bool DoLoginOnFinish;
    private bool scaleBigger;

    private void Awake()
    {
        currentState = IntroState.Image1_wait1;
        fader        = GetComponentInChildren<TextureFade>();
        image        = EB.Util.GetObjectExactMatch(gameObject, "Image").GetComponent<UITexture>();
        text1        = EB.Util.GetObjectExactMatch(gameObject, "Label_Subtitle1").GetComponent<UILabel>();
        text2        = EB.Util.GetObjectExactMatch(gameObject, "Label_Subtitle2").GetComponent<UILabel>();
        
        text1.text = string.Empty;
        text2.text = string.Empty;


        scaleBigger = false;
        if (Misc.IsPhone())
        {
            scaleBigger = true;
        }

        // The phone layout doubles everything: a 1024x512 clip, a start position of (-512,0,0) and
        // a 1024-pixel scroll. Otherwise the factor is 1.3 with a 0.65 clip, giving a 665.6 by
        // 332.8 clip, a start of (-332.8,0,0) and a scroll of (int)665.6 = 665.
        if (scaleBigger)
        {
            text1.transform.localPosition        = new Vector3(0.0f, -270.0f, -110.0f);
            text2.transform.localPosition        = new Vector3(0.0f, -330.0f, -110.0f);

            GameObject textureHolder = EB.Util.GetObjectExactMatch(gameObject, "TextureHolder");

            UIPanel panel = textureHolder.GetComponent<UIPanel>();
            panel.clipRange = new Vector4(0, 0, 1024, 512);

            initialImagePosition = initialImagePosition * 2;
            pixelsToScroll = pixelsToScroll * 2;
        }
        else
        {
            text1.transform.localPosition        = new Vector3(0.0f, -180.0f, -110.0f);
            text2.transform.localPosition        = new Vector3(0.0f, -240.0f, -110.0f);

            GameObject textureHolder = EB.Util.GetObjectExactMatch(gameObject, "TextureHolder");

            UIPanel panel = textureHolder.GetComponent<UIPanel>();
            panel.clipRange = new Vector4(0, 0, 1024 * 0.65f, 512 * 0.65f);

            initialImagePosition = initialImagePosition * 1.3f;
            pixelsToScroll = (int)(pixelsToScroll * 1.3f);
        }


        // Broadcasts a mute request for the jukebox during the intro, which OnDestroy reverses.
        bool setMute = true;
        bool op = false;
        Messenger<bool, bool>.BroadcastToAllListeners("MuteAudioJukebox", ref setMute, ref op);
    }

    /// <summary>
    /// Fades the screen and applies the current state, which for the first state starts loading the
    /// first image and stamps the state timer.
    /// </summary>
    private void OnOpenPopup()
    {
        ScreenManager.Instance.FadeOut(null);
        Refresh();
    }

    private void Update()
    {
        // Advances at most one state per frame. Once past the last state, Exit is called every
        // frame, and _didExit lets only the first call act.
        if (currentState < IntroState.Count && Time.time - timer > States[(int)currentState].duration)
        {
            currentState++;
            Refresh();
        }
        else if (currentState >= IntroState.Count)
        {
            Exit();
        }
    }

    bool _didExit = false;

    private void OnDestroy()
    {
        // Mutes the jukebox only when the sound option is 0, then frees the current image.
        bool mute = EB.Options.sound == 0;
        bool p = false;
        Messenger<bool, bool>.BroadcastToAllListeners("MuteAudioJukebox", ref mute, ref p);

        ReleaseTexture();
    }

    private void LoadTexture(string imagePath)
    {
        string url = EB.Loader.GetBaseURL("ui") + imagePath + ".jpg";
        StartCoroutine(DoLoadTexure(url));
    }

    /// <summary>
    /// Waits for the download, then passes its texture to OnTextureLoaded. States may advance while
    /// it waits, so the image appears whenever the load ends.
    /// </summary>
    private IEnumerator DoLoadTexure(string url)
    {
        WWW www = new WWW(url);
        yield return www;
        OnTextureLoaded(www.texture);
    }
    
    private void Refresh()
    {
        // Stamps the state's start time, from which Update measures its duration.
        timer = Time.time;

        switch (currentState)
        {
            case IntroState.Image1_wait1:
                imagePath = "intro/opening_01";
                LoadTexture(imagePath);
                break;
            case IntroState.Image1_text1:
                text1.text = "ID_UI_INTRO_IMAGE1_TEXT1";
                break;
            case IntroState.Image1_scroll:
                // The scroll lasts as long as this state, so it is meant to end as the state ends.
                StartCoroutine("imageScroll", States[(int)currentState].duration);
                break;
            case IntroState.Image1_wait2:
                text1.text = string.Empty;
                // Snaps the image to the scroll's end position, because the last fixed-update step
                // can stop short of it.
                image.transform.localPosition = initialImagePosition - Vector3.right * pixelsToScroll;
                break;
            case IntroState.Image1_text2:
                text1.text = "ID_UI_INTRO_IMAGE1_TEXT2";
                break;

            case IntroState.Image2_wait1:
                ReleaseTexture();
                imagePath = "intro/opening_02";
                LoadTexture(imagePath);
                text1.text = string.Empty;
                break;
            case IntroState.Image2_text:
                text1.text = "ID_UI_INTRO_IMAGE2_TEXT";
                break;
            
            case IntroState.Image3_wait1:
                text1.text = string.Empty;
                ReleaseTexture();
                imagePath = "intro/opening_03";
                LoadTexture(imagePath);
                break;
            case IntroState.Image3_text:
                text1.text = "ID_UI_INTRO_IMAGE3_TEXT";
                break;

            case IntroState.Image4_wait1:
                ReleaseTexture();
                text1.text = string.Empty;
                imagePath = "intro/opening_04";
                LoadTexture(imagePath);
                break;
            case IntroState.Image4_text1:
                text1.text = "ID_UI_INTRO_IMAGE4_TEXT1";
                break;
            case IntroState.Image4_text2:
                text1.text = "ID_UI_INTRO_IMAGE4_TEXT2";
                break;

            case IntroState.Image5_wait1:
                text1.text = string.Empty;
                ReleaseTexture();
                imagePath = "intro/opening_05";
                LoadTexture(imagePath);
                break;

            case IntroState.Image6_wait1:
                ReleaseTexture();
                imagePath = "intro/opening_06";
                LoadTexture(imagePath);
                break;

            case IntroState.Image7_wait1:
                ReleaseTexture();
                imagePath = "intro/opening_07";
                LoadTexture(imagePath);
                break;

            case IntroState.Image8_wait1:
                ReleaseTexture();
                imagePath = "intro/opening_08";
                LoadTexture(imagePath);
                text1.text = "ID_UI_INTRO_IMAGE8_TEXT";
                break;

            case IntroState.Image9_wait1:
                ReleaseTexture();
                imagePath = "intro/opening_09";
                LoadTexture(imagePath);
                text1.text = string.Empty;
                break;
            case IntroState.Image9_text1:
                text1.text = "ID_UI_INTRO_IMAGE9_TEXT1_1";
                text2.text = "ID_UI_INTRO_IMAGE9_TEXT1_2";
                break;
            case IntroState.Image9_text2:
                text1.text = "ID_UI_INTRO_IMAGE9_TEXT2";
                text2.text = string.Empty;
                break;

            default:

                break;
        }
    }

    /// <summary>
    /// Moves the image left at a constant rate. A 1024-pixel scroll over 4 seconds gives 256 pixels
    /// per second, so after 1 second the image sits 256 pixels left of its start.
    /// </summary>
    private IEnumerator imageScroll(float duration)
    {
        float startTime = Time.time;
        float rate = pixelsToScroll / duration;
        while (Time.time - startTime < duration)
        {
            yield return new WaitForFixedUpdate();
            image.transform.localPosition = initialImagePosition - Vector3.right * rate * (Time.time - startTime);
        }
    }

    /// <summary>
    /// Destroys the texture object itself, not only the reference, and hides the widget until the
    /// next image arrives.
    /// </summary>
    private void ReleaseTexture()
    {
        if (image != null)
        {
            Destroy(image.mainTexture);
            image.mainTexture = null;
            image.enabled = false;
        }
    }

    /// <summary>
    /// A null texture is ignored and the widget stays hidden. The scale is the texture's pixel size
    /// times the layout factor, so a 512x256 texture becomes 1024x512 on phones. The fader receives
    /// the widget only for the first image.
    /// </summary>
    public void OnTextureLoaded(Texture2D t)
    {
        if (image != null && t != null)
        {
            image.mainTexture   = t;
            image.enabled       = true;

            if (imagePath == "intro/opening_01")
            {
                fader.SetTexture(image);
            }

            image.transform.localPosition = initialImagePosition;

            if (scaleBigger)
            {
                image.transform.localScale = new Vector3(t.width * 2, t.height * 2, 1);
            }
            else
            {
                image.transform.localScale = new Vector3(t.width * 1.3f, t.height * 1.3f, 1);
            }
        }
    }
    
    private void OnClick()
    {	
        Exit();
    }

    /// <summary>
    /// Because of _didExit, a click and the end of the sequence cannot both close the popup, and
    /// the popup closes only after the fade-in finishes.
    /// </summary>
    private void Exit()
    {
        if (_didExit)
            return;
        _didExit = true;
        
        ScreenManager.Instance.FadeIn(()=>
        {
            ScreenManager.Instance.ClosePopup();
            if(DoLoginOnFinish)
                Setup.Instance.CheckForFirstLogin();
        });
    }
}
