/*
 * Fades a black overlay. Enable starts a coroutine that moves alpha toward 0.82 or 0, Update
 * writes alpha to the material each frame, and a finished fade-out deactivates the object.
 */
using UnityEngine;
using System.Collections;

public class Fader : MonoBehaviour
{
    float alpha = 0.0f;
    bool state = false;

    float maxAlpha = 0.82f;
    float alphaSpeed = 1.5f;	

    IEnumerator ShowDiff(bool enable)
    {
        state = enable;

        if (enable == true)
        {
            while (alpha <= maxAlpha)
            {
                // Time-based: at 1.5 per second, a full fade from 0 takes about 0.55 seconds.
                alpha += alphaSpeed * Time.deltaTime;
                yield return null;
            }

            alpha = maxAlpha;
            StopAllCoroutines();
        }
        else
        {
            while (alpha > 0)
            {
                alpha -= alphaSpeed * Time.deltaTime;
                yield return null;
            }

            alpha = 0;
            StopAllCoroutines();
            NGUITools.SetActive(this.gameObject, false);
        }
    }

    void Update()
    {
        this.gameObject.renderer.material.SetColor("_Color", new Color(0f, 0f, 0f, this.alpha));
    }
    
    public void Enable(bool enable)
    {
        // On an inactive object nothing happens, since a coroutine cannot start there.
        if(this.gameObject.activeSelf)
        {
            StopAllCoroutines();
            StartCoroutine(ShowDiff(enable));
        }
    }
}
