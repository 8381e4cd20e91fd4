/*
 * Slides the HUD's Move, Aim and bottom anchors between their authored offsets and alternate
 * offsets when a subscreen opens or closes, and opens or closes the weapon and boost store UIs.
 * ToggleSubScreen picks targets and enables the component; OnEnable sets state Starting, and
 * Update then runs StartAnimation, UpdateAnimation over 0.2 seconds and FinishAnimation, one step
 * per frame, before Finished disables the component and OnDisable returns state to Idle. Toggles
 * are ignored unless state is Idle. Switching directly between weapon and boost swaps content
 * without moving anchors. Start must run before any toggle, since it captures the anchors and
 * their offsets.
 */
using UnityEngine;

public class HUDSubscreenManager : MonoBehaviour
{
    /// <summary>
    /// None means no subscreen is open; Chat moves Move and Aim but leaves the bottom anchor at its
    /// original offset.
    /// </summary>
    public enum Subscreen
    {
        WeaponInventory,
        BoostInventory,
        Chat,
        None
    }
    
    /// <summary>
    /// Idle is the only state in which ToggleSubScreen accepts input.
    /// </summary>
    private enum State
    {
        Starting,
        Animating,
        Finishing,
        Finished,
        Idle,
        Dragging
    }
    
    /// <summary>
    /// Slide length in seconds; Start also adds this same value to the vertical offsets it derives.
    /// </summary>
    private const float animationDuration = 0.200f;

    /// <summary>
    /// True from StartAnimation until FinishAnimation.
    /// </summary>
    public bool _animating = false;
    private UIAnchor moveAnchor;
    private UIAnchor aimAnchor;
    private UIAnchor bottomAnchor;
    private UIPanel uiPanel;   
    private GameObject closeSubscreenInput;
    private Subscreen currentSubscreen = Subscreen.None;
    private State state = State.Idle;
    /// <summary>
    /// For each anchor: Original is the authored offset, Offscreen or Higher the alternate, Start
    /// is captured when a slide begins and Target is set by ToggleSubScreen.
    /// </summary>
    private Vector2 moveControlOriginalPosition = Vector2.zero;
    private Vector2 moveControlOffscreenPosition = Vector2.zero;
    private Vector2 moveControlStartPosition = Vector2.zero;
    private Vector2 moveControlTargetPosition = Vector2.zero;
    private Vector2 aimControlOriginalPosition = Vector2.zero;
    private Vector2 aimControlOffscreenPosition = Vector2.zero;
    private Vector2 aimControlStartPosition = Vector2.zero;
    private Vector2 aimControlTargetPosition = Vector2.zero;
    private Vector2 bottomControlOriginalPosition = Vector2.zero;
    private Vector2 bottomControlHigherPosition = Vector2.zero;
    private Vector2 bottomControlStartPosition = Vector2.zero;
    private Vector2 bottomControlTargetPosition = Vector2.zero;
    private float animStartTime = 0.0f;
    private float animEndTime = 0.0f;
    
    /// <summary>
    /// Not serialized, so these four must be assigned from code before Start, which calls into all
    /// of them.
    /// </summary>
    [System.NonSerialized]
    public StoreWeaponInGameUI storeWeaponInGameUi;
    [System.NonSerialized]
    public StoreBoostInGameUI storeBoostInGameUi;
    [System.NonSerialized]
    public GameObject weaponUiContainer;
    [System.NonSerialized]
    public GameObject boostUiContainer;



    public void ToggleSubScreen(Subscreen subscreen)
    {
        if (state != State.Idle)
        {
            // we are currently animating when player hit all these inputs like mad -> don't accept input
            return;
        }
        
        // True only for a weapon to boost or boost to weapon switch; then the anchors stay where
        // they are and the component is not enabled.
        bool animateContent = 
            (currentSubscreen == Subscreen.WeaponInventory && subscreen == Subscreen.BoostInventory) ||
            (currentSubscreen == Subscreen.BoostInventory && subscreen == Subscreen.WeaponInventory);
        if (animateContent)
        {
            // no animation at all for toggling between weapon and boost, just switch content
            GameObject oldObject = GetScreenContainer(currentSubscreen);
            MonoBehaviour oldBehaviour = GetScreenBehaviour(currentSubscreen);
            // The old store is closed before its container is hidden, and the new one is opened
            // after its container is activated.
            oldBehaviour.SendMessage("Close");
            oldObject.SetActive(false);
            
            currentSubscreen = subscreen;
            GameObject newObject = GetScreenContainer(currentSubscreen);
            MonoBehaviour newBehaviour = GetScreenBehaviour(currentSubscreen);
            newObject.SetActive(true);
            newBehaviour.SendMessage("Open");
        }
        else
        {
            EB.Debug.Log("> HUDSubscreenManager > ToggleSubScreen() > subscreen: " + subscreen);
                
            // Requesting the open subscreen closes it, e.g. Chat while Chat is open becomes None.
            if (subscreen == currentSubscreen)
            {
                subscreen = Subscreen.None;
                EB.Debug.Log("> HUDSubscreenManager > ToggleSubScreen() > toggled back to none.");
            }
            
            currentSubscreen = subscreen;
            
            if (currentSubscreen == Subscreen.None)
            {
                moveControlTargetPosition = moveControlOriginalPosition;                
                aimControlTargetPosition = aimControlOriginalPosition;
                bottomControlTargetPosition = bottomControlOriginalPosition;
                // The close input is active only while a subscreen is open; pressing it calls
                // OnCloseSubscreen.
                closeSubscreenInput.SetActive(false);
            }
            else
            {
                moveControlTargetPosition = moveControlOffscreenPosition;
                aimControlTargetPosition = aimControlOffscreenPosition;
                
                // Inventories raise the bottom anchor; chat keeps it at its original offset.
                if (currentSubscreen != Subscreen.Chat)
                {
                    bottomControlTargetPosition = bottomControlHigherPosition;
                }
                else
                {
                    bottomControlTargetPosition = bottomControlOriginalPosition;
                }
                
                closeSubscreenInput.SetActive(true);
            }
            
            // Enabling fires OnEnable, which sets Starting so the next Update begins the slide.
            enabled = true;
        }
    }
    
    void Start()
    {
        // We are disabled by default. Anyone in the hierarchy can toggle this property, do not rely on that.
        enabled = false;

        // The OnDisable triggered just above finds uiPanel still null, so state keeps its initial
        // Idle.
        EB.Debug.Log("> HUDSubscreenManager > Start()");
        
        GameObject moveContainer = EB.Util.GetObjectExactMatch(gameObject, "Move");
        moveAnchor = EB.Util.FindComponent<UIAnchor>(moveContainer);
        moveControlOriginalPosition = moveAnchor.relativeOffset;
        moveControlOffscreenPosition = moveControlOriginalPosition;
        // Mirrors x and raises y; for example an original of (0.14, 0.22) becomes (-0.14, 0.42).
        moveControlOffscreenPosition.x = moveControlOffscreenPosition.x * -1;
        moveControlOffscreenPosition.y += animationDuration;
        // positions still relative to screen resolution at this stage, move is aligned on bottom right, move must move towards middle top a little to align with new position of move control relative to resolution
        
        GameObject aim = EB.Util.GetObjectExactMatch(gameObject, "Aim");
        aimAnchor = EB.Util.FindComponent<UIAnchor>(aim);
        aimControlOriginalPosition = aimAnchor.relativeOffset;
        aimControlOffscreenPosition = aimControlOriginalPosition;
        aimControlOffscreenPosition.x = aimControlOffscreenPosition.x * -1;
        // Same derivation as Move: (-0.14, 0.22) becomes (0.14, 0.42).
        aimControlOffscreenPosition.y += animationDuration;
        
        GameObject bottom = EB.Util.GetObjectExactMatch(gameObject, "BottomScreenAnchor");
        bottomAnchor = EB.Util.FindComponent<UIAnchor>(bottom);
        bottomControlOriginalPosition = bottomAnchor.relativeOffset;
        bottomControlHigherPosition = bottomControlOriginalPosition;
        // Sets y to 0.2 outright rather than adding to it; x is kept.
        bottomControlHigherPosition.y = animationDuration;
        
        // OnEnable and OnDisable change the panel and state only once this is found, which is
        // after Start.
        uiPanel = EB.Util.FindComponent<UIPanel>(gameObject);
        
        closeSubscreenInput = EB.Util.GetObjectExactMatch(gameObject, "CloseSubscreenInput");
        UIEventListener.Get(closeSubscreenInput).onPress += OnCloseSubscreen;
        
        // Both stores begin closed and hidden.
        storeWeaponInGameUi.Close();
        weaponUiContainer.SetActive(false);
        storeBoostInGameUi.Close();
        boostUiContainer.SetActive(false);
    }
    
    void OnEnable()
    {
        EB.Debug.Log("> HUDSubscreenManager > OnEnable()");

        if (uiPanel != null)
        {
            // Lets the panel's widgets move during the slide; OnDisable marks them static again.
            uiPanel.widgetsAreStatic = false;
            state = State.Starting;
        }
    }
    
    void OnDisable()
    {
        EB.Debug.Log("> HUDSubscreenManager > OnDisable()");

        if (uiPanel != null)
        {
            uiPanel.widgetsAreStatic = true;
            state = State.Idle;
        }
    }
    
    void Update()
    {
        switch (state)
        {
        case State.Starting:
            StartAnimation();
            break;
            
        case State.Animating:
            UpdateAnimation();
            break;
            
        case State.Finishing:
            FinishAnimation();
            break;

        case State.Finished:
            enabled = false;
            break;
            
        case State.Idle:
        default:
            break;
        }
    }
    
    void StartAnimation()
    {
        _animating = true;
        // Starts from the anchors' current offsets, which after a finished slide equal the last
        // targets.
        aimControlStartPosition = aimAnchor.relativeOffset;
        moveControlStartPosition = moveAnchor.relativeOffset;
        bottomControlStartPosition = bottomAnchor.relativeOffset;
        
        // Anchors stay enabled so each changed offset is applied every frame; FinishAnimation
        // turns them off again.
        moveAnchor.disableWhenReady = false;
        moveAnchor.enabled = true;
        aimAnchor.disableWhenReady = false;
        aimAnchor.enabled = true;
        bottomAnchor.disableWhenReady = false;
        bottomAnchor.enabled = true;
        
        animStartTime = Time.timeSinceLevelLoad;
        // With timeSinceLevelLoad at 10.0, the slide runs until 10.2.
        animEndTime = animStartTime + animationDuration;
        state = State.Animating;
        
        // Stores open as the slide begins; Chat and None open no store here.
        if (currentSubscreen == Subscreen.WeaponInventory)
        {
            weaponUiContainer.SetActive(true);
            storeWeaponInGameUi.Open();
            boostUiContainer.SetActive(false);
        }
        else if (currentSubscreen == Subscreen.BoostInventory)
        {
            boostUiContainer.SetActive(true);
            storeBoostInGameUi.Open();
            weaponUiContainer.SetActive(false);
        }
    }
    
    void UpdateAnimation()
    {
        // InverseLerp maps elapsed time to 0..1, e.g. 10.1 within 10.0..10.2 gives 0.5.
        float completionRatio = Mathf.InverseLerp(animStartTime, animEndTime, Time.timeSinceLevelLoad);
        UpdateOffsets(completionRatio);
        
        if (completionRatio >= 1.0f)
        {
            // Final offsets are applied on the next frame by FinishAnimation.
            state = State.Finishing;
        }
    }
    
    void FinishAnimation()
    {
        _animating = false;
        // Snaps exactly to the targets regardless of the last ratio.
        aimAnchor.relativeOffset = aimControlTargetPosition;
        moveAnchor.relativeOffset = moveControlTargetPosition;
        bottomAnchor.relativeOffset = bottomControlTargetPosition;
        
        moveAnchor.disableWhenReady = true;
        moveAnchor.enabled = false;
        aimAnchor.disableWhenReady = true;
        aimAnchor.enabled = false;
        bottomAnchor.disableWhenReady = true;
        bottomAnchor.enabled = false;
        
        // Next Update disables the component, and OnDisable resets state to Idle.
        state = State.Finished;
        
        // Stores are closed only after the slide back has completed.
        if (currentSubscreen == Subscreen.None)
        {
            storeWeaponInGameUi.Close();
            weaponUiContainer.SetActive(false);
            storeBoostInGameUi.Close();
            boostUiContainer.SetActive(false);
        }
        else if (currentSubscreen == Subscreen.WeaponInventory)
        {
            storeWeaponInGameUi.MakeFaster();
        }
        else if (currentSubscreen == Subscreen.BoostInventory)
        {
            storeBoostInGameUi.MakeFaster();
        }
    }
    
    void UpdateOffsets(float completionRatio)
    {
        // Keeps the interpolation from overshooting the targets.
        completionRatio = Mathf.Clamp(completionRatio, 0.0f, 1.0f);
        aimAnchor.relativeOffset = Vector2.Lerp(aimControlStartPosition, aimControlTargetPosition, completionRatio);
        moveAnchor.relativeOffset = Vector2.Lerp(moveControlStartPosition, moveControlTargetPosition, completionRatio);
        bottomAnchor.relativeOffset = Vector2.Lerp(bottomControlStartPosition, bottomControlTargetPosition, completionRatio);
    }
    
    private void OnCloseSubscreen(GameObject button, bool pressed)
    {
        EB.Debug.Log("> HUDSubscreenManager > OnCloseSubscreen > pressed: " + pressed);
        
        // Only the press is acted on; the release is ignored.
        if (pressed)
        {
            ToggleSubScreen(Subscreen.None);
        }
    }
    
    /// <summary>
    /// Maps weapon and boost to their store behaviours; other values log an error and return null.
    /// </summary>
    private MonoBehaviour GetScreenBehaviour(Subscreen s)
    {
        if (s == Subscreen.BoostInventory)
        {
            return storeBoostInGameUi;
        }
        else if (s == Subscreen.WeaponInventory)
        {
            return storeWeaponInGameUi;
        }
        else
        {
            EB.Debug.LogError("HUDSubscreenManager > GetScreenBehaviour > missing case for type: " + s);
            return null;
        }
    }
    
    /// <summary>
    /// Container lookup matching GetScreenBehaviour; other values log an error and return null.
    /// </summary>
    private GameObject GetScreenContainer(Subscreen s)
    {
        if (s == Subscreen.BoostInventory)
        {
            return boostUiContainer;
        }
        else if (s == Subscreen.WeaponInventory)
        {
            return weaponUiContainer;
        }
        else
        {
            EB.Debug.LogError("HUDSubscreenManager > GetScreenContainer > missing case for type: " + s);
            return null;
        }
    }
}
