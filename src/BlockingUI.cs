/*
 * Writes the given title and description into this object's LabelTitle and LabelDescription
 * labels.
 */
using System;
using UnityEngine;

public class BlockingUI : MonoBehaviour
{
    public void SetText(String title, String description)
    {
        EB.UIUtils.SetLabelContents(this.gameObject, "LabelTitle", title);
        EB.UIUtils.SetLabelContents(this.gameObject, "LabelDescription", description);
    }
}
