using UnityEngine;

/// <summary>
/// Rebuilds the in-game HUD prefab each time a networked level finishes loading and keeps it
/// parented under the screen panel.
/// </summary>
public class HUD : MonoBehaviour
{
    GameObject _hud;

    public HUD()
    {
    }

    public GameObject HudObject
    {
        get
        {
            return _hud;
        }
    }
    
    void OnNetworkLoadedLevel()
    {
        // Only acts when a root object named "Level" exists, so other loaded levels keep the
        // current HUD.
        if (GameObject.Find("/Level"))
        {
            // Destroy the old one first (if NGUI was fast enough I wouldn't have to do this, since I would
            // already have the underlying objects)
            Destroy(_hud);

            // Only the "GameHUDTablet" prefab gets GameHUD.Initialize and the tablet control
            // scaling; the multi-jump prefab is used as authored.
            if (DebugSettings.SlideJumpLeft)
            {
                _hud = Instantiate(Resources.Load("GameHUDTablet")) as GameObject;
                GameHUD gameHud = _hud.GetComponent<GameHUD>();
                gameHud.Initialize();
				ScaleControlsForMobile();
            }
            else
            {
                _hud = Instantiate(Resources.Load("GameHUDTabletMultiJump")) as GameObject;
            }

            GameObject screenPanel = EB.Util.GetObject(ScreenManager.Instance.gameObject, "Panel");

            // Assigning transform.parent keeps the world position and rewrites the local values,
            // so they are saved here and restored below to keep the prefab's authored offset and
            // scale relative to the panel.
            Vector3 originalPos = _hud.transform.localPosition;
            Vector3 originalScale = _hud.transform.localScale;

            // Parent under the panel so that the HUD will show in the same area as screens
            _hud.transform.parent = screenPanel.transform;
            _hud.transform.localPosition = originalPos;
            _hud.transform.localScale = originalScale;
        }
    }
    
    public void OnLeaveGame()
    {
        if (_hud)
        {
            Destroy(_hud);
            // Cleared so HudObject returns null once the game is left.
            _hud = null;
        }
    }
	// Positions and elements for the HUD were designed for displaying on a phone with an aspect ratio of 1.78
	// tablet devices have different aspect ratios and thus the controls would appear too close 
	// to the middle of the screen. Positions of controls are adjusted and the controls are scaled up
	void ScaleControlsForMobile()
	{
		// Aim and Move get a uniform 1.6 scale; TopButtons uses 1.3 in x and y with z left at 1.
		Vector3 newScale = new Vector3(1.6f, 1.6f, 1.6f);

	    // Each control is optional; a missing object or anchor is skipped.
	    GameObject aim = EB.Util.GetObjectExactMatch(_hud, "Aim");
	    if (aim!=null) {
			aim.transform.localScale = newScale;
			UIAnchor anchor = EB.Util.FindComponent<UIAnchor>(aim);
			if (anchor!=null) {
				// Aim and Move use offsets that mirror each other in x (-0.14 and 0.14) at the
				// same height (0.22).
				anchor.relativeOffset = new Vector2(-0.14f, 0.22f);
			}
	    }
	    GameObject move = EB.Util.GetObjectExactMatch(_hud, "Move");
	    if (move != null)
		{
			move.transform.localScale = newScale;
			UIAnchor anchor = EB.Util.FindComponent<UIAnchor>(move);
			if (anchor!=null) {
				anchor.relativeOffset = new Vector2(0.14f, 0.22f);
			}
		}	
	    GameObject top = EB.Util.GetObjectExactMatch(_hud, "TopButtons");
	    if (top != null) {
			top.transform.localScale = new Vector3(1.3f, 1.3f, 1);
			UIAnchor anchor = EB.Util.FindComponent<UIAnchor>(top);
			if (anchor!=null) {
				anchor.relativeOffset = new Vector2(-0.01f, -0.08f);
			}
	    }
	}
	
	/// <summary>
	/// Draws a 960 x 640 rectangle centred on the origin in the editor view only.
	/// </summary>
	void OnDrawGizmos()
    {
        Vector3 bottomLeft = new Vector3(-480, -320, 0);
        Vector3 bottomRight = new Vector3(480, -320, 0);
        Vector3 topRight = new Vector3(480, 320, 0);
        Vector3 topLeft = new Vector3(-480, 320, 0);
       
        Gizmos.DrawLine(bottomLeft, bottomRight);
        Gizmos.DrawLine(bottomRight, topRight);
        Gizmos.DrawLine(topRight, topLeft);
        Gizmos.DrawLine(topLeft, bottomLeft);
    }
}
