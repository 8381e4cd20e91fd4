/*
 * Countdown popup for the beginner sale. On awake it caches the active and ended timer groups,
 * hides the ended one, and requests the chest texture from the shared texture pool. Each update
 * asks Profile for the remaining seconds and writes them as two-digit hours, minutes and seconds,
 * switching to the ended group once none remain. Pressing Buy Now marks the choice and closes;
 * when the close transition completes it hands off to HomeUI if chosen and releases the pooled
 * chest texture.
 */
using UnityEngine;

public class BeginnerSaleUI : PopupScript
{               
    private GameObject timerActiveObject;
    private GameObject timerSaleEndedObject;

    private bool goToCurrency = false;

    private UITexture chestTexture;
    /// <summary>
    /// The same path is the key for both loading and releasing the pooled texture.
    /// </summary>
    private string chestTexturePath = "currency_ui/beginner_chest_2.png";

    protected override void OnAwake()
    {
        base.OnAwake();

        GameObject timerObject = EB.Util.GetObjectExactMatch(this.gameObject, "Timer");
        timerActiveObject = EB.Util.GetObjectExactMatch(timerObject, "Active");
        timerSaleEndedObject = EB.Util.GetObjectExactMatch(timerObject, "SaleEnded");

        timerSaleEndedObject.SetActive(false);


        GameObject chestObject = EB.Util.GetObjectExactMatch(this.gameObject, "Chest");
        chestTexture = EB.Util.FindComponent<UITexture>(chestObject);
        TexturePoolManager.Instance.LoadTexture(chestTexturePath, EB.SafeAction.Wrap<Texture2D>(this, (Texture2D t) =>
            {
                chestTexture.mainTexture = t;
                chestTexture.MakePixelPerfect();
            }));
        
    }

    protected override void OnStart()
    {
        base.OnStart();

        GameObject g = EB.Util.GetObjectExactMatch(this.gameObject, "ButtonBuyNow");
        ButtonScript buttonScript = EB.Util.FindComponent<ButtonScript>(g);
        buttonScript.onButtonClick += new ButtonScript.buttonEventHandler(OnBuyNow);

        ScreenManager.Instance.FadeOut(null);
        
    }

    void OnBuyNow(GameObject caller)
    {        
        // The HomeUI handoff is deferred to OnTransitionOutComplete, after the closing transition.
        goToCurrency = true;

        ClosePopup();


    }


    protected override void OnTransitionOutComplete()
    {        
        if (goToCurrency)
        {
            HomeUI homeUI = parentScreen.GetComponent<HomeUI>();
            homeUI.OnBeginnerSaleOfferBuyPressed();

           
        }

        // Released whether or not Buy Now was pressed, balancing the load made in OnAwake.
        TexturePoolManager.Instance.ReleaseTexture(chestTexturePath);
        base.OnTransitionOutComplete();
    }   
    


    protected override void OnUpdate()
    {
        base.OnUpdate();                

        int timeRemaining = Profile.Instance.UpdateBeginnerSaleTimeRemaining();

        if (timeRemaining > 0)
        {            
            int seconds = timeRemaining;
            
            // For example, 3725 seconds gives 1 hour, leaving 125; then 2 minutes, leaving 5
            // seconds.
            int hours = Mathf.FloorToInt((seconds / 3600));
            seconds -= (hours) * 3600;
            
            int minutes = Mathf.FloorToInt(seconds / 60);
            seconds -= minutes * 60;
            
            // Splits each part into tens and units digits, e.g. 1 hour shows 0 and 1; 123 hours
            // would show 12 and 3.
            int h1 = hours / 10;
            int h0 = hours % 10;
            
            int m1 = minutes / 10;
            int m0 = minutes % 10;
            
            int s1 = seconds / 10;
            int s0 = seconds % 10;
            
            EB.UIUtils.SetLabelContents(timerActiveObject, "LabelHour0", h1.ToString());
            EB.UIUtils.SetLabelContents(timerActiveObject, "LabelHour1", h0.ToString());
            
            EB.UIUtils.SetLabelContents(timerActiveObject, "LabelMinute0", m1.ToString());
            EB.UIUtils.SetLabelContents(timerActiveObject, "LabelMinute1", m0.ToString());
            
            EB.UIUtils.SetLabelContents(timerActiveObject, "LabelSecond0", s1.ToString());
            EB.UIUtils.SetLabelContents(timerActiveObject, "LabelSecond1", s0.ToString());
        }
        else
        {
            // At zero or below the digit group is hidden and the ended message shown instead.
            timerActiveObject.SetActive(false);
            timerSaleEndedObject.SetActive(true);
        }
    }

}
