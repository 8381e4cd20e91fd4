/*
 * Draggable panel that snaps by pages of grid cells. On release, a horizontal drag beyond the
 * deadzone swipes a page, and a shorter drag springs back to the last target. Each swipe moves the
 * spring target by cellWidth × gridItemsHorizontal, then asks the grid to reposition after a short
 * wait.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UIDraggablePanelSnap : UIDraggablePanel
{
	public float           relativeDeadzone = 0.05f;
	public UIGridSnap      gridObject;
	public int             gridItemsHorizontal = 1;
	public int 			   gridItemsVertical = 1;

	private GameObject     panelObject;
	private Vector3        SpringPanelTarget;
	private SpringPanel    sp;

	protected override void Awake()
	{
		if(gridObject == null)
		{
			EB.Debug.LogError("gridObject for " + this.gameObject.name + " is null!");
		}

		panelObject = this.GetComponent<UIPanel>().gameObject;
		// Starting a SpringPanel at the current position makes sure sp exists before any press or
		// swipe reads it.
		SpringPanel.Begin(panelObject, this.transform.localPosition, 1000);
		sp = panelObject.GetComponent<SpringPanel>();

		base.Awake();

		SpringPanelTarget = this.transform.localPosition;
	}

	public override void Press(bool pressed)
	{
		if(!pressed)
		{
			// Continuing from the spring's current target lets quick successive swipes add up.
			// Only the release is handled here; presses go to the base class.
			SpringPanelTarget = sp.target;

			// Example: with 0.05 on a 1024-pixel-wide screen, a drag must exceed 51.2 pixels to
			// count as a swipe.
			float deadzone = relativeDeadzone * Screen.width;

			if(UICamera.currentTouch.totalDelta.x > deadzone) //swipe right
			{
				SwipeRight();
			}
			else if(UICamera.currentTouch.totalDelta.x < -1.0f * deadzone) //swipe left
			{
				SwipeLeft();
			}
			else
			{
				SpringPanel.Begin(panelObject, SpringPanelTarget, 13f);
			}
		}
		else
		{
			base.Press(pressed);
		}
	}

	public void SwipeLeft()	
	{
		SpringPanelTarget.x -= gridObject.cellWidth*gridItemsHorizontal;
		
		SpringPanel.Begin (panelObject, SpringPanelTarget, 13f);

		
		StartCoroutine("DoUpdateGrid", false);
	}
	
	public void SwipeRight()
	{
		SpringPanelTarget.x += gridObject.cellWidth*gridItemsHorizontal;

		SpringPanel.Begin(panelObject, SpringPanelTarget, 13f);

		
		StartCoroutine ("DoUpdateGrid", true);
	}

	/// <summary>
	/// Empty hook that subclasses can override, called after each grid update.
	/// </summary>
	protected virtual void OnGridUpdated()
	{

	}

	/// <summary>
	/// Waits 0.1 s while the spring is active, then repositions the grid in the swipe direction.
	/// </summary>
	private IEnumerator DoUpdateGrid(bool right)
	{
		if(sp.enabled)
		{
			yield return new WaitForSeconds(0.1f);
		}

		gridObject.RepositionUpdate(right);

		OnGridUpdated();
	}
}
