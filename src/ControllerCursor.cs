/*
 * Moves an on-screen cursor with a gamepad's left stick. Start registers the singleton, centres
 * the cursor and disables it; Enabled changes only while a gamepad is connected. Each Update moves
 * and clamps the cursor in screen pixels. It then raycasts the UI there to set NGUI's selected
 * object and fire clicks on A, and places the sprite through the UI camera.
 */
using UnityEngine;
	
public class ControllerCursor : MonoBehaviour {
    public Camera _uiCamera;

    private Vector2 _cursorPos;
    private Vector2 _delta;
    private Texture2D _cursorTex;
    private UISprite _sprite;

    private bool _bEnabled;
    public bool Enabled {
        get { return _bEnabled; }
        set {
            // With no gamepad the setter is ignored and the cursor keeps its current state.
            if(EBGamepad.Instance && EBGamepad.Instance.GamepadType != EBGamepad.EB_GAMEPAD_TYPE.GAMEPAD_TYPE_NONE) {
                if(_bEnabled != value) {
                    if(_sprite != null)
                        _sprite.enabled = value;
                    
                    _bEnabled = value;
                }
            }
        }
    }

    public static ControllerCursor Instance { get; private set; }

    void Start() {
        // singleton
        Instance = this;

        _cursorPos = new Vector2(Screen.width / 2f, Screen.height / 2f);
        _sprite = GetComponentInChildren<UISprite>();
        if(_uiCamera == null) {
            _uiCamera = NGUITools.FindCameraForLayer(this.gameObject.layer);
        }

        Enabled = false;
    }

    void Update() {
        if(!Enabled || !EBGamepad.Instance) {
            return;
        }

        _delta = EBGamepad.Instance.LeftStick();
        // Moves 10 pixels per unit of stick per frame, e.g. a stick at (0.5, -1) moves 5 px right
        // and 10 px down; the clamp then keeps the cursor within the screen.
        _cursorPos += _delta * 10;

        _cursorPos.x = Mathf.Clamp(_cursorPos.x, 0, Screen.width);
        _cursorPos.y = Mathf.Clamp(_cursorPos.y, 0, Screen.height);

        RaycastHit hit = new RaycastHit();
        if(UICamera.Raycast(_cursorPos, out hit) == true) {
            GameObject hitGameObject = hit.collider.gameObject;

            // has to be something that can actually be pressed, but we don't want to
            // select input fields.  So just make inputs hover.
            if(hitGameObject.GetComponent<UIInput>() == null) {
                UICamera.selectedObject = hitGameObject;

                // Other controls click when A is released, sending OnPress then OnClick; input
                // fields only become selected when A is pressed.
                if(EBGamepad.Instance.ButtonReleased(EBGamepad.EB_GAMEPAD_BUTTON.BUTTON_A)) {
                    UICamera.Notify(hitGameObject, "OnPress", true);
                    UICamera.Notify(hitGameObject, "OnClick", null);
                }
            } else if(EBGamepad.Instance.ButtonPressed(EBGamepad.EB_GAMEPAD_BUTTON.BUTTON_A)) {
                UICamera.selectedObject = hitGameObject;
            }
        } else {
            // When nothing is hit the selection is cleared, so the highlight follows the cursor
            // off any control.
            UICamera.selectedObject = null;
        }

        // perform the actual projection here
        if(_sprite != null && _sprite.atlas != null) {
            // get normalized cursor coords
            Vector3 viewportPos = Vector3.zero;
            if(_uiCamera != null) {
                // The pixel position becomes a 0–1 viewport coordinate before unprojecting, e.g.
                // 480 on a 960-wide screen gives 0.5.
                viewportPos.x = Mathf.Clamp01(_cursorPos.x / Screen.width);
                viewportPos.y = Mathf.Clamp01(_cursorPos.y / Screen.height);
                this.transform.position = _uiCamera.ViewportToWorldPoint(viewportPos);

                // offset to display at home screen depth
                Vector3 offset = new Vector3(0, 0, -70);
                this.transform.localPosition += offset;
            }

        }
    }
}
