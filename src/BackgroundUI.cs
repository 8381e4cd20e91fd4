/*
 * Shows or hides named effect objects found under this object; ShowSmoke does nothing when no
 * smoke object is found.
 */
using UnityEngine;

public class BackgroundUI : MonoBehaviour
{
    public void ShowCliff(bool isEnabled)
    {
        GameObject cliff = EB.Util.GetObjectExactMatch(this.gameObject, "home_cliff");
        cliff.SetActive(isEnabled);
    }

    public void ShowSmoke(bool isEnabled)
    {
        GameObject cliff = EB.Util.GetObjectExactMatch(this.gameObject, "fx_smoke_bg_ui");
        
		if (cliff != null) cliff.SetActive(isEnabled);
    }
}
