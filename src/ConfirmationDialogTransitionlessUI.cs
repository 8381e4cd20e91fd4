using UnityEngine;

/// <summary>
/// Confirmation dialogs that don't play any transitions when opening or
/// closing the screen, or if the connected STATE transitions.
/// </summary>
//======================================================================
public class ConfirmationDialogTransitionlessUI : ConfirmationDialogUI
{
}
