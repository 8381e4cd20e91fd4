/*
 * Shows a fill amount by narrowing a UIPanel's clip rectangle, and animates changes in three timed
 * phases. SetValueAnimated starts a lerp from the current value to the target. Update then chains
 * into a decaying sine wobble around the target, then a fade of the sprite toward fadeToColor, and
 * calls the supplied callback when the fade ends. All phases share the lerp start, end and
 * duration fields, which each phase resets when it begins. UpdateClipRange must capture the full
 * clip range before any value is set.
 */
using UnityEngine;

using EB;

public class ClippedProgressBar : MonoBehaviour
{
  public Color fadeToColor;
  private Color normalColor;

  UIPanel clipper;

  /// <summary>
  /// Full-fill clip range. It stays zero until UpdateClipRange copies it, and every fill width is a
  /// fraction of its z (width).
  /// </summary>
  Vector4 _fullClipRange = Vector4.zero;

  enum AnimationState
  {
    Inactive = 0,
    Lerping,
    Waving,
    SwappingColor
  }

  private float targetValue;
  private float currentValue;
  private float previousValue;

  private AnimationState animationState = AnimationState.Inactive;

  private EB.Action animationCallback;

  private float lerpStartTime;
  private float lerpEndTime;
  private float lerpDuration;

  UISlicedSprite sprite;

  Vector4 fullClipRange
  {
    get
    {
      return _fullClipRange;
    }
  }

  public void UpdateClipRange()
  {
    _fullClipRange = clipper.clipRange;
  }

  public void SetValueImmediate(float v)
  {
    // A NaN value is ignored and leaves the bar as it was.
    if (float.IsNaN(v))
      return;

    currentValue = v;

    // Zero or negative values turn clipping off instead of clipping to zero width.
    if (v <= 0)
    {
	  clipper.enabled = false;
    }
    else
    {
	  clipper.enabled = true;
      // Example: a full width of 200 and v of 0.25 give width 50 and centre 25, so the clip spans
      // x 0 to 50.
      float width = fullClipRange.z * v;
      float offset = width * .5f;

      Vector4 clip = fullClipRange;
      clip.x = offset;
      clip.z = width;

      clipper.clipRange = clip;
    }
  }

  public float GetValuePerPixel()
  {
    // Example: a full width of 200 gives 0.005 of the value per pixel.
    float percentPerPixel = 1f / fullClipRange.z;
    return percentPerPixel;
  }

  public void SetValueAnimated(float v, EB.Action animCompleteCb)
  {
    // Undoes the colour left by an earlier colour-swap phase.
    sprite.color = normalColor;

    // Starting from currentValue lets a call made mid-animation continue from where the bar is
    // now.
    previousValue = currentValue;
    animationState = AnimationState.Lerping;
    targetValue = v;

    lerpStartTime = UnityEngine.Time.time;
    lerpDuration = Tuning.Instance.UpgradeUI_TimeToDoLerp;
    lerpEndTime = lerpStartTime + lerpDuration;

    animationCallback = animCompleteCb;
  }

  void Awake()
  {
    clipper = Util.FindComponent<UIPanel>(gameObject);
    sprite = Util.FindComponent<UISlicedSprite>(gameObject);

    normalColor = sprite.color;
  }

  void BeginWaveAnimation()
  {
    animationState = AnimationState.Waving;
    lerpDuration = Tuning.Instance.UpgradeUI_TimeToDoSineWave;
    lerpStartTime = UnityEngine.Time.time;
    lerpEndTime = lerpStartTime + lerpDuration;
  }

  void BeginSwappingColorAnimation()
  {
    animationState = AnimationState.SwappingColor;
    lerpDuration = Tuning.Instance.UpgradeUI_ColorSwapDuration;
    lerpStartTime = UnityEngine.Time.time;
    lerpEndTime = lerpStartTime + lerpDuration;
  }

  void Update()
  {
    UpdateAnimations();
  }

  void UpdateAnimations()
  {
    if (animationState == AnimationState.Inactive)
      return;

    // These reduce to elapsed time over duration and its complement. With duration 0.5 and 0.2 s
    // elapsed, percentage is 0.4 and inversePercentage is 0.6.
    float percentage = (lerpDuration - (lerpEndTime - UnityEngine.Time.time)) / lerpDuration;
    float inversePercentage = (lerpEndTime - UnityEngine.Time.time) / lerpDuration;
    bool bailed = false;

    if (percentage >= 1)
    {
      percentage = 1;
      bailed = true;
    }


    if (animationState == AnimationState.Lerping)
    {
      if (bailed)
      {
        // The wave starts here, but this frame still applies the lerp at percentage 1, which lands
        // exactly on the target.
        BeginWaveAnimation();
      }

      float value = Mathf.Lerp(previousValue, targetValue, percentage);
      SetValueImmediate(value);
    }
    else if (animationState == AnimationState.Waving)
    {
      if (bailed)
      {
        BeginSwappingColorAnimation();
      }

      float bump = targetValue - previousValue;
      float numWaves = Tuning.Instance.UpgradeUI_NumSineWaveOscillations;
      float wave = Mathf.Sin(percentage * 2 * Mathf.PI * numWaves);

      // The wobble's amplitude is the size of the jump and shrinks as inversePercentage runs down
      // to zero.
      SetValueImmediate(targetValue + inversePercentage * bump * wave);
    }
    else if (animationState == AnimationState.SwappingColor)
    {
      // The sprite keeps fadeToColor after the animation ends, until SetValueAnimated resets it.
      sprite.color = Color.Lerp(normalColor, fadeToColor, percentage);

      if (bailed)
      {
        animationState = AnimationState.Inactive;
        OnComplete();
      }
    }
  }

  void OnComplete()
  {
    if (animationCallback != null)
      animationCallback();
  }
}
