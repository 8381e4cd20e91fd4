/*
 * Full-screen black cover for transitions. FadeIn and FadeOut activate the object, restart a
 * single fade coroutine and store a callback. After the fade settles and two frame ends pass, the
 * callback runs; a fade-out also deactivates the object, and the transition blocker is switched
 * off.
 */
using UnityEngine;
using System.Collections;

public class Foreground : MonoBehaviour
{
    float alpha = 0.0f;
    bool state = false;

    float maxAlpha = 1.0f;
    float alphaDelta = 0.15f;

	fadeInCallback fic = null;
	fadeOutCallback foc = null;
	public delegate void fadeInCallback();
	public delegate void fadeOutCallback();

    IEnumerator ShowDiff(bool enable)
    {
        state = enable;

        if (enable == true)
        {
            while (alpha <= maxAlpha)
            {
				// Per-frame rather than time-based: adding 0.15 a frame reaches 1.05 on the
				// seventh frame, which ends the loop, and alpha is then clamped to 1.
				alpha += alphaDelta;
                yield return null;
            }

            alpha = maxAlpha;
			gameObject.renderer.material.SetColor("_Color", new Color(0f, 0f, 0f, alpha));

            // two frames must draw black bg before we callback
            yield return new WaitForEndOfFrame();
            yield return new WaitForEndOfFrame();

            StopAllCoroutines();

            if (fic != null)
            {
                fic();
            }
        }
        else
        {
            while (alpha >= 0)
            {
				// From full, the fade-out also takes about seven frames to pass below 0.
				alpha -= alphaDelta;
                yield return null;
            }

            alpha = 0;
			gameObject.renderer.material.SetColor("_Color", new Color(0f, 0f, 0f, alpha));

			// wait two frames so we get a whole frame of room until NGUI disables renders on UILabel
	        yield return new WaitForEndOfFrame();
	        yield return new WaitForEndOfFrame();

            StopAllCoroutines();
            NGUITools.SetActive(this.gameObject, false);

            if (foc != null)
            {
                foc();
            }
        }

		ScreenManager.Instance.EnableTransitionBlocker(false);
    }

	public void FadeIn(fadeInCallback fi)
	{
        // A new call replaces the callback and stops any fade in progress, so only the latest
        // request's callback runs.
        fic = fi;

        if (!this.gameObject.activeSelf)
        {
            NGUITools.SetActive(this.gameObject, true);
        }

        StopAllCoroutines();
	    StartCoroutine(ShowDiff(true));
    }

	public void FadeOut(fadeOutCallback fi)
	{
        foc = fi;

        if (!this.gameObject.activeSelf)
        {
            NGUITools.SetActive(this.gameObject, true);
        }

        StopAllCoroutines();
        StartCoroutine(ShowDiff(false));
	}

    void Update()
    {
        this.gameObject.renderer.material.SetColor("_Color", new Color(0f, 0f, 0f, this.alpha));
    }
}
