/*
 * Keeps a per-player widget (health bar, shield bar, key icon and name/power/aim labels)
 * positioned over a tracked player. Each frame it projects the player's world position through the
 * main camera into the UI camera's space. Awake only finds the bar and label containers;
 * RegisterPlayerObject must run before Update does any work, because it sets the player, Health,
 * key object and labels. Damage and heal numbers come from pools registered with HUDLabels and
 * rise under a coroutine. Visibility combines the caller's Show request, the game HUD's visibility
 * flag and the player's shield state.
 */
using UnityEngine;

using System.Collections;

using static Misc;

public class Healthbar : MonoBehaviour
{
    private Camera uiCamera;

    private CameraController cameraController;
   
    private GameObject player;
    private Health health;
    private UISlider progressMeter;
    private UISlider shieldMeter;

    private UILabel _nameLabel;
    private UILabel _powerLabel;
    private UILabel _aimLabel;

    private string _playerName;
    private Vector3 _keyScaleMax;

    private GameObject keyObj;
    private GameObject labelsObj;
    private GameObject barObj;
    private GameObject shieldObj;

    private bool _isShowing = false;
    
    /// <summary>
    /// Reports the last requested state, not whether anything is actually visible, since the game
    /// HUD flag can still hide the widgets.
    /// </summary>
    public bool IsShowing { get { return _isShowing; } }

    /// <summary>
    /// Fixed ring of inactive clones parented under one transform; Next hands them out round-robin,
    /// so with a count of 5 the sixth call reuses the first clone even if it is still shown.
    /// </summary>
    private class HealthLabels
    {
        public HealthLabels(GameObject template, int count, Transform parent)
        {
            _labels = new GameObject[count];

            for (int i=0; i < count; ++i)
            {
                _labels[i] = (GameObject) GameObject.Instantiate(template);
                _labels[i].SetActive(false);
                EB.Util.Parent(parent.gameObject, _labels[i]);
            }
        }

        public GameObject Next()
        {
            GameObject label = _labels[_next];
            label.SetActive(true);
            // Wraps the cursor: with 5 labels, _next 4 becomes 0.
            _next = (_next+1) % _labels.Length;
            return label;
        }

        public void Disable()
        {
            for (int i=0; i < _labels.Length; ++i)
            {
                // Entries that are null are skipped, so a partly destroyed ring can still be
                // disabled.
                if (_labels[i] != null)
                {
                    _labels[i].SetActive(false);
                }
            }
        }

        public void Destroy()
        {
            foreach (GameObject label in _labels)
            {
                GameObject.Destroy(label);
            }
        }

        public GameObject[] _labels;
        public int _next;
    }

    private HealthLabels _damageLabels;
    private HealthLabels _healLabels;

    private int _damageLabelID;
    private int _healLabelID;

    void Awake()
    {
        barObj = EB.Util.GetObjectExactMatch(gameObject, "Health");
        shieldObj = EB.Util.GetObjectExactMatch(gameObject, "Shield");
       
        // Each meter is the first UISlider found under its container.
        progressMeter = barObj.GetComponentInChildren<UISlider>();        
        shieldMeter = shieldObj.GetComponentInChildren<UISlider>(); 
        
        labelsObj = EB.Util.GetObjectExactMatch(gameObject, "LABELS");        
    }

    public void RegisterPlayerObject(GameObject go, string playerName, int teamId)
    {
        player = go;
        _playerName = playerName;
        health = player.GetComponent<Health>();
        // Health is told which widget to drive, linking the two both ways.
        health.RegisterHealthbar(gameObject);        

        Color teamColor = Tuning.Instance.TeamColors[teamId];
        
        keyObj = EB.Util.GetObject(gameObject, "Key");
        // The authored key scale is kept so Update can preserve its aspect ratio when resizing.
        _keyScaleMax = keyObj.transform.localScale;

        _nameLabel = EB.Util.GetObject(gameObject, "Name", true).GetComponent<UILabel>(); 
        _powerLabel = EB.Util.GetObject(gameObject, "Power", true).GetComponent<UILabel>();
        _aimLabel = EB.Util.GetObject(gameObject, "Aim", true).GetComponent<UILabel>();

        // Health fill takes the team colour; the shield fill is always blue.
        progressMeter.GetComponentInChildren<UIFilledSprite>().color = teamColor;
        shieldMeter.GetComponentInChildren<UIFilledSprite>().color = Color.blue;

        InitHealthLabels();

        // adjust for game hud state
        if (GameHUD.Instance != null)
        {
            // Applies the current HUD visibility at once, since the HUD may already be hidden when
            // the player registers.
            OnGameHUDVisible(GameHUD.Instance.Visible);
        }
    }

    private void InitHealthLabels()
    {
        GameObject panel = EB.Util.GetObject(ScreenManager.Instance.gameObject, "Panel");

        // Each bar registers its own pools of 5 labels; the returned IDs select them in OnDamage
        // and OnHeal.
        _damageLabelID = HUDLabels.Instance.Register(
            EB.Assets.Load("UI/DamageTaken") as GameObject, panel.transform, 5);

        _healLabelID = HUDLabels.Instance.Register(
            EB.Assets.Load("UI/HealReceived") as GameObject, panel.transform, 5);
    }

    public void OnDamage(DamageInfo dmgInfo)
    {
        if (!GameAttributes.IsAuxFlagSet(GameAttributes.AuxFlagsType.kDetonationVis))
        {
            // Skipped while the aux flag is set; the amount is truncated and signed, so 12.7
            // damage shows "-12".
            HUDLabels.Instance.Next(_damageLabelID, AnimateDamage,
                "-" + (int) dmgInfo.damage, this.transform, Vector3.zero);
        }
    }

    public void OnHeal(float heal)
    {
        if (!GameAttributes.IsAuxFlagSet(GameAttributes.AuxFlagsType.kDetonationVis))
        {
            // Heal text has no sign and reuses the same rising animation.
            HUDLabels.Instance.Next(_healLabelID, AnimateDamage,
                ("" + (int) heal), this.transform, Vector3.zero);
        }
    }

    IEnumerator AnimateDamage(GameObject go, Transform relativeTo,
                              Vector3 offset)
    {
        // Rises at 50 units per second for 2 seconds, about 100 units, then the label is
        // deactivated.
        float time = 2f;
        Vector3 speed = new Vector3(0, 50, 0);
        Vector3 delta = Vector3.zero;
        while (time > 0)
        {
            delta += speed*Time.deltaTime;
            // Recomputed from the bar's current position every frame, so the number follows the
            // bar as it moves.
            go.transform.localPosition = relativeTo.localPosition + Tuning.Instance.DamageTextOffset + delta;
            time -= Time.deltaTime;
            yield return 1;
        }
        
        go.SetActive(false);
    }
    
	/// <summary>
	/// Main-camera viewport coordinates (0 to 1) are mapped into UI camera world space; uiCamera
	/// must already be set, which Update ensures first.
	/// </summary>
	Vector3 WorldToScreen(Vector3 pos)
	{	
		// convert to viewport coords
		Vector3 point = Camera.main.WorldToViewportPoint(pos);
		// convert to world coords
		Vector3 screenPos = uiCamera.ViewportToWorldPoint(point);
		return screenPos; 
	}
    
    void WorldToScreen(Transform t, Vector3 pos)
    {
        t.position = WorldToScreen(pos);
        
        // convert to pixel precisi0n
        Vector3 local = new Vector3((int)t.localPosition.x, (int)t.localPosition.y, 50);
        // Casting truncates toward zero (-3.7 becomes -3) to snap to whole units, and z is fixed
        // at 50.
        t.localPosition = local;
    }
    
    void Update()
    {
        // Can't initialize it in Start, need to wait until camera is intialized
        if(uiCamera == null)
        {
            // Retried every frame until a camera for this layer is found.
            uiCamera = NGUITools.FindCameraForLayer(gameObject.layer);    
        }
     
     
        if(cameraController == null)
        {
            cameraController = Camera.main.GetComponent<CameraController>();
        }
 
        if(player)
        {
            Vector3 pos = player.transform.position;
            WorldToScreen(transform, pos);
 
            float maxHP = health.MaxHP;
            float hp = health._hitPoints;
            // Fill fraction, e.g. 30 of 120 HP gives 0.25.
            progressMeter.sliderValue = hp / maxHP;
         
            Player p = player.GetComponent<Player>();
            if(p)
            {
                if(p.HasKey)
                {
                    if(!keyObj.active)
                        keyObj.SetActive(true);     
                    
                    // The key sits 1.25 player heights above the pivot: HalfHeight 1 puts it 2.5
                    // units up.
                    float offset = p.HalfHeight * 2 * 1.25f;
                    WorldToScreen(keyObj.transform, pos + new Vector3(0, offset, 0));
                    
                    float offsetKeySpriteSize = p.HalfHeight * 2 * Tuning.Instance.HUD_KeySizeRelativeToPlayer;

                    Vector3 keyEndOfSprite = WorldToScreen(pos + new Vector3(0, offset + offsetKeySpriteSize, 0));
                        
                    // The key's on-screen height comes from projecting both its bottom and its
                    // top; x keeps the authored aspect, e.g. an authored scale of (2,4,1) becomes
                    // (0.5,1,1) times newYScale.
                    float newYScale = (keyEndOfSprite.y - keyObj.transform.position.y)*384f;
                    keyObj.transform.localScale = new Vector3(_keyScaleMax.x/_keyScaleMax.y, 1, 1) * newYScale;
                }
                else
                {
                    if(keyObj.active)
                        keyObj.SetActive(false);
                }
                
                
                
                Player.Move move = p.CurrentMove;
                
                if(move._aiming)
                {
                    // Angles facing left are mirrored into -90..90, so 120 becomes 60 and -120
                    // becomes -60, whichever way the player aims.
                    int angle = (int)(Mathf.Atan2(move._aimDir.y, move._aimDir.x) * Mathf.Rad2Deg);

                    if (angle > 90 && angle <= 180)
                    {
                        angle = 90 - (angle - 90);
                    }
                    else if (angle <= -90 && angle > -180)
                    {
                        angle = -(angle + 180);
                    }

                    // While aiming the name is hidden and power is shown as a truncated percent:
                    // 0.756 shows "75%".
                    _nameLabel.text = "";
                    _powerLabel.text = "" + (int)(p.RealFirePower*100f) + "%";
                    _aimLabel.text = "" + angle + "°";
                }
                else
                { 
                    _nameLabel.text = _playerName;
                    _powerLabel.text = "";
                    _aimLabel.text = "";
                }
            }
        }
    }

    void OnDestroy()
    {
        StopAllCoroutines();
    }

    void OnDisable()
    {
    }

    void EndGame()
    {   
        // Stops every coroutine on this component, including the running label animations.
        OnDestroy();
    }

    /// <summary>
    /// Starts true so the bars can show before the game HUD reports its state.
    /// </summary>
    private bool _gameHUDVisible = true;

    public void Show(bool show)
    {
        _isShowing = show;
        // The raw request is stored before masking so OnGameHUDVisible can reapply it later.
        show &= _gameHUDVisible;

        if (labelsObj != null)
        {
            NGUITools.SetActive(labelsObj, show);
        }
        if (barObj != null)
        {
            NGUITools.SetActive(barObj, show);
        }
        if (shieldObj != null)
        {
            Player p = player.GetComponent<Player>();
            // Because of the order of these steps, ShieldActive is read only when a Player
            // component exists.
            show &= p != null;
            if (show)
            {
                show &= p.ShieldActive;
            }
            NGUITools.SetActive(shieldObj, show);
        }
    }

    public void ShowShield(bool show)
    {
        EB.Debug.Log("ShowShield: show: " + show + ", _isShowing: " + _isShowing + ", _gameHUDVisible: " + _gameHUDVisible);
        // Requires both the last Show request and HUD visibility; whether the shield is active is
        // left to the caller.
        show &= _isShowing && _gameHUDVisible;
        if (shieldObj != null)
        {
            EB.Debug.Log("ShowShield, setting active to " + show);
            NGUITools.SetActive(shieldObj, show);
        }
    }

    public UISlider GetShieldProgressBar()
    {
        return shieldMeter;
    }

    public void OnGameHUDVisible(bool bVisible)
    {
        _gameHUDVisible = bVisible;
        // Reapplies the last requested state to every widget under the new HUD flag.
        Show(_isShowing);
    }
}
