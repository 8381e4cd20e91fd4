/*
 * Error popup: ShowError fills the Description label and stores a callback, which runs once the
 * outro transition finishes.
 */
using UnityEngine;

// =============================================================================
// class
// =============================================================================
public class ErrorUI : PopupScript
{
    // -------------------------------------------------------------------------
    // fields
    // -------------------------------------------------------------------------	
	public EB.Action _callback = null;
    // -------------------------------------------------------------------------
    // methods
    // -------------------------------------------------------------------------		
	public void ShowError(string error, EB.Action callback)
	{
		EB.UIUtils.SetLabelContents(gameObject, "Description", error);
		_callback = callback;
	}
	
	protected override void OnTransitionOutComplete ()
	{
		// Base teardown runs first, so the callback fires after the popup's own close handling.
		base.OnTransitionOutComplete();
		if(_callback != null)
		{
			_callback();
		}
	}
    // -------------------------------------------------------------------------
    // events
    // -------------------------------------------------------------------------
	protected override void OnUpdate() {
		// The loading screen is hidden again on every update while this popup runs.
		ScreenManager.Instance.ForceHideLoadingScreen();
	}
}
