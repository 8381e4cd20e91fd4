/*
 * Turns a press-and-drag on a box-collider button into player input. OnPress and OnDrag store the
 * touch position relative to the button centre, scaled to the collider's half-size. While the
 * button is held, Update re-evaluates that position every frame and sends InputMove or InputJump
 * to the PlayerControlByGUI found in OnPlayerReady. Release clears both flags and calls
 * InputEndMove.
 */
using UnityEngine;

public class ButtonMoveJump : MonoBehaviour
{
  private PlayerControlByGUI _playerControl;

  private Vector2 _pressAt;
  private Vector2 _nowAt;
  private Vector2 _delta;
  private float _width;
  private float _height;

  private bool _down;
  private bool _moving;
  private bool _jumping;

  //Moving解除条件(MoveingFlgがtrueの時のみ判定)
  private float _stopMovingMinAngle = 0.866f;
  private float _stopMovingMinDeflection = .5f;

  //Moving開始条件(Moveigg未設定時に判定)
  private float _startMovingMaxAngle = 0.707f;
  private float _startMovingMinDeflection = .25f;

  //Jumping解除条件(Jumpingフラグがtの時のみ判定)
  private float _stopJumpingMaxAngle = 0.5f;
  private float _stopJumpingMaxDeflection = 0.25f;

  //Jumping開始条件(Jumping未設定時に判定)
  private float _startJumpingMinAngle = 0.707f;
  private float _startJumpingMinDeflection = 0.5f;

  void Start()
  {
    var col = GetComponent<BoxCollider>();

    _width = col.size.x;
    _height = col.size.y;

    _stopMovingMinAngle = Mathf.Sin(Tuning.Instance.Control_StopMovingMinAngle*Mathf.Deg2Rad);
    _stopMovingMinDeflection = Tuning.Instance.Control_StopMovingMinDeflection;

    _startMovingMaxAngle = Mathf.Sin(Tuning.Instance.Control_StartMovingMaxAngle*Mathf.Deg2Rad);
    _startMovingMinDeflection = Tuning.Instance.Control_StartMovingMinDeflection;

    _stopJumpingMaxAngle = Mathf.Sin(Tuning.Instance.Control_StopJumpingMaxAngle*Mathf.Deg2Rad);
    _stopJumpingMaxDeflection = Tuning.Instance.Control_StopJumpingMaxDeflection;

    _startJumpingMinAngle = Mathf.Sin(Tuning.Instance.Control_StartJumpingMinAngle*Mathf.Deg2Rad);
    _startJumpingMinDeflection = Tuning.Instance.Control_StartJumpingMinDeflection;
  }

  void Update()
  {
    if (_down)
    {
      //ドラッグ中の方向を判定
      ProcessTouch(_nowAt);
    
      //動く
      if (_moving)
      {
        // Direction comes from which side of the button centre the finger is on, not from the
        // drag: x > 0 sends true.
        _playerControl.InputMove(_nowAt.x > 0 ? true : false);
      }
    
      //ジャンプ
      if (_jumping)
      {
        _playerControl.InputJump();
      }
    }
  }

  void OnPlayerReady()
  {
    GameObject playerObject = LevelData.Instance.GetPlayerObject();
    if(playerObject != null)
    {
      // If no player object is found, _playerControl stays null and OnPress and OnDrag ignore
      // every touch.
      _playerControl = playerObject.GetComponent<PlayerControlByGUI>();
    }
  }

  void OnPress(bool isDown)
  {
    if(_playerControl == null)
    {
      return;
    }

    if(isDown)
    {
      _pressAt = ToControl(UICamera.currentTouch.pos);
      _nowAt = _pressAt;

      ProcessTouch(_pressAt);
    }
    else
    {
      //スライド終了
      _delta = Vector2.zero;
      _playerControl.InputEndMove();
      _moving = _jumping = false;
    }
    
    _down = isDown;
  }

  void OnDrag(Vector2 delta)
  {
    if(_playerControl == null)
    {
      return;
    }

    _nowAt = ToControl(UICamera.currentTouch.pos);
    _delta = _nowAt - _pressAt;
  }

  private Vector2 ToControl(Vector2 v)
  {
    //スクリーン座標を基準にしてタッチ座標を調整
    var sc = (Vector3)v;
    // Offset from the button's on-screen centre; dividing by half the collider size maps its edge
    // to 1, so a touch at (width/2, 0) becomes (1, 0).
    var result = (Vector2)(sc - UICamera.currentCamera.WorldToScreenPoint(transform.position));
    
    result.y = result.y/(_height*0.5f);
    result.x *= 2/_width;

    return result;
  }

  //タッチ情報からプレイヤーの操作を判定
  void ProcessTouch(Vector2 p)
  {
    var angle = p.normalized;
    float mag = p.magnitude;
    
    // Stop checks run before start checks, so both flags can switch in one call; with defaults, a
    // touch at (0, 0.8) has normalized y 1 and magnitude 0.8, which stops movement and starts a
    // jump.
    if(_moving && angle.y > _stopMovingMinAngle && mag > _stopMovingMinDeflection)
    {
      _moving = false;
    }
    
    //左右判定
    if(!_moving && angle.y < _startMovingMaxAngle && mag > _startMovingMinDeflection)
    {
      _moving = true;
    }
    
    if(_jumping)
    {
      // Jumping stops on either a low angle or a small deflection, so moving back near the centre
      // ends it.
      if(angle.y < _stopJumpingMaxAngle || mag < _stopJumpingMaxDeflection)
      {
        _jumping = false;
      }
    }
    
    if(!_jumping && angle.y > _startJumpingMinAngle && mag > _startJumpingMinDeflection)
    {
      _jumping = true;
    }
  }
}
