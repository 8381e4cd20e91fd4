using UnityEngine;
using EB;

// Lerp alpha animation for widget
public class LerpAlphaAnimation : MonoBehaviour
{
  /// <summary>
  /// Delay in seconds before Moving. progress first counts the wait, then restarts at 0 for the
  /// move.
  /// </summary>
  public float timeToBeginAnimation = 0.0f;
  public float animationDuration;

  public float startPoint = 0f;
  public float endPoint;

  private float progress = 0.0f;
  private State state = State.Stopped;

  public enum State
  {
    Stopped,
    WaitingToMove,
    Moving,
  }

  /// <summary>
  /// Event handler to notify anyone that the animation is complete.
  /// </summary>
  public event EB.Action animationComplete;

  /// <summary>
  /// Event handler to notify anyone that we are beginning the animation
  /// </summary>
  public event EB.Action animationStart;

  // Widget that we apply effect too
  private UIWidget widget;

  public LerpAlphaAnimation()
  {
  }

  /// <summary>
  /// Begin the animation
  /// </summary>
  public void BeginAnimation()
  {
    progress = 0.0f;
    state = State.WaitingToMove;
  }

  /// <summary>
  /// Stop the animation.
  /// </summary>
  public void StopAnimation()
  {
    state = State.Stopped;
  }

  /// <summary>
  /// Query if the animation is currently animating.
  /// </summary>
  /// <returns>
  /// <c>true</c> if this instance is animating; otherwise, <c>false</c>.
  /// </returns>
  public bool IsAnimating()
  {
    return (state != State.Stopped);
  }

  /// <summary>
  /// Gets the animation progress.
  /// </summary>
  /// <returns>
  /// The animation progress.
  /// </returns>
  public float GetAnimationProgress()
  {
    // Returns 0 while waiting. Since progress resets on completion, it also returns 0 after
    // finishing.
    if (state == State.WaitingToMove) return 0.0f;

    return (progress / animationDuration);
  }

  // Puts the value at fraction t of the way; the other lerp animations override this.
  protected virtual void Apply(float t)
  {
    widget.alpha = Mathf.Lerp(startPoint, endPoint, t);
  }

  void Awake()
  {
    widget = Util.FindComponent<UIWidget>(gameObject);
  }
  
  
  /// <summary>
  /// Update this instance.
  /// </summary>
  public void Update()
  {
    switch (state)
    {
      case State.Stopped:
	return;
      case State.WaitingToMove:
	progress += UnityEngine.Time.deltaTime;
	if (progress >= timeToBeginAnimation)  // waiting is done
	{
    if (animationStart != null)
      animationStart();
    
	  state = State.Moving;
	  // Time left over from the waiting frame is dropped. The first Apply comes on the next frame,
	  // after animationStart.
	  progress = 0.0f;
	}
	break;
      case State.Moving:
	progress += UnityEngine.Time.deltaTime;
        
        float curAlpha = 0f;
	if (progress >= animationDuration)  // done.
	{
	  // Set to Stopped before the callback, so a handler may call BeginAnimation to run again. The
	  // last frame applies exactly 1 instead of overshooting.
	  state = State.Stopped;
	  progress = 0.0f;
          
          curAlpha = endPoint;
	  Apply(1f);
          
	  if (animationComplete != null)
	    animationComplete();
	}
	else 
	{
	  Apply(progress / animationDuration);
	}
	break;
    }
  }
}
