/*
 * Reports its category upwards as OnPartSelected on every Press call and after each grid update.
 */
using UnityEngine;

public class CacSnapPanel : UIDraggablePanelSnap
{
    public CharacterDB.Category category;

    public override void Press(bool pressed)
    {
        gameObject.SendMessageUpwards("OnPartSelected", category);

        base.Press(pressed);
    }

    protected override void OnGridUpdated()
    {
        gameObject.SendMessageUpwards("OnPartSelected", category);
    }
}
