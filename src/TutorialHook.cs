/*
 * Lets a tutorial switch a UI button off and on by id. Awake records each child widget's alpha.
 * DisableButton turns off the collider and, if hideItem is set, zeroes those alphas. EnableButton
 * turns the collider back on and restores the recorded alphas. Both act only when the Parameters
 * id equals _tutorialId.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialHook : MonoBehaviour
{
    public string _tutorialId;
    private Dictionary<UIWidget, float> _savedWidgetAlphas = new Dictionary<UIWidget, float>();

    void Awake()
    {
        // Save off original widget alphas so we can restore when the button is re-enabled
        UIWidget[] widgets = GetComponentsInChildren<UIWidget>();
        foreach (UIWidget widget in widgets)
        {
            // Only widgets that exist at Awake are tracked. Widgets added later are never hidden
            // or restored.
            _savedWidgetAlphas.Add(widget, widget.alpha);
        }
    }

    private void EnableButton(Parameters param)
    {
        if (param.tutorialId == _tutorialId)
        {
            if (gameObject.collider != null)
            {
                gameObject.collider.enabled = true;
            }

            foreach (UIWidget widget in _savedWidgetAlphas.Keys)
            {
                widget.alpha = _savedWidgetAlphas[widget];
            }
        }
    }

    private void DisableButton(Parameters param)
    {
        if (param.tutorialId == _tutorialId)
        {
            if (gameObject.collider != null)
            {
                gameObject.collider.enabled = false;
            }

            if (param.hideItem)
            {
                foreach (UIWidget widget in _savedWidgetAlphas.Keys)
                {
                    widget.alpha = 0;
                }
            }
        }
    }

    public class Parameters
    {
        public string tutorialId;
        public bool hideItem;
    }
}
