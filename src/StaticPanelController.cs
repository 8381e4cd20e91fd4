using UnityEngine;

// Lets a panel with static widgets redraw once: static off for a frame, then back as it was.
public class StaticPanelController : MonoBehaviour
{
	public void ToggleStaticWidgets()
	{
		UIPanel panel = EB.Util.FindComponent<UIPanel>(gameObject);
		if (!panel.widgetsAreStatic)
		{
			return;
		}
		panel.widgetsAreStatic = false;
		EB.Coroutines.NextFrame(EB.SafeAction.Wrap(this, () => { panel.widgetsAreStatic = true; }));
	}
}
