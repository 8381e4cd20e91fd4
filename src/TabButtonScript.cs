/*
 * Shows a tab in its selected or unselected look by fading paired child sprites and labels in and
 * out. Awake caches the children and applies the inspector text, Start aligns the labels around an
 * optional icon, and SetSelected switches the look and notifies listeners.
 */
using UnityEngine;

public class TabButtonScript : MonoBehaviour
{
	public delegate void buttonEventHandler( GameObject go );
	
	public event buttonEventHandler onTabSelected;
	
	public string text;
	
	private UILabel labelSelected;
	private UILabel labelUnselected;
	private UISlicedSprite backgroundSelected;
	private UISlicedSprite backgroundUnselected;
	private UISlicedSprite backgroundSelectedGlow;
	
	private GameObject selected;
	private GameObject unselected;
	
	/// <summary>
	/// Scale of the selected label at Awake, passed as the base size whenever text is resized.
	/// </summary>
	private Vector3 defaultTextSize;
	
	void Awake()
	{
		selected = EB.Util.GetObjectExactMatch(gameObject, "Selected");
		unselected = EB.Util.GetObjectExactMatch(gameObject, "Unselected");
		
		GameObject backgroundObj = EB.Util.GetObjectExactMatch(selected, "Background");
		
		backgroundSelected = EB.Util.FindComponent<UISlicedSprite>(backgroundObj);
		
		GameObject backgroundObjGlow = EB.Util.GetObjectExactMatch(selected, "Glow");
		
		// The glow is optional, and SetSelected skips it when it is absent.
		if(backgroundObjGlow != null)
			backgroundSelectedGlow = EB.Util.FindComponent<UISlicedSprite>(backgroundObjGlow);
		
		backgroundUnselected = EB.Util.FindComponent<UISlicedSprite>(unselected);
		
		labelSelected = EB.Util.FindComponent<UILabel>(selected);
		labelUnselected = EB.Util.FindComponent<UILabel>(unselected);
		
		// Read before SetText, so the first resize starts from the label's initial scale.
		defaultTextSize = labelSelected.transform.localScale;
		
		SetText(text);
	}
	
	void Start()
	{
		GameObject icon = EB.Util.GetObjectExactMatch(this.gameObject, "Icon");
		
		if(icon != null)
		{
			EB.UIUtils.CenterSpriteAndLabel(this.gameObject, "Icon", "LabelSelected");
			// Only the selected label is centred with the icon, so the unselected one copies its
			// position to stay in the same place when the look switches.
			labelUnselected.transform.localPosition = labelSelected.transform.localPosition;
		}
	}
	
	/// <summary>
	/// Switches looks by setting alpha to 1 or 0 and leaves every object active. Listeners are
	/// notified only on selection, not on deselection.
	/// </summary>
	public void SetSelected(bool isSelected)
	{
		Color temp = backgroundSelected.color;
		temp.a = isSelected ? 1 : 0;
		backgroundSelected.color = temp;
		
		if(backgroundSelectedGlow != null)
		{
			temp = backgroundSelectedGlow.color;
			temp.a = isSelected ? 1 : 0;
			backgroundSelectedGlow.color = temp;
		}
		
		temp = backgroundUnselected.color;
		temp.a = isSelected ? 0 : 1;
		backgroundUnselected.color = temp;
		
		temp = labelSelected.color;
		temp.a = isSelected ? 1 : 0;
		labelSelected.color = temp;
		
		temp = labelUnselected.color;
		temp.a = isSelected ? 0 : 1;
		labelUnselected.color = temp;
		
		if(isSelected && onTabSelected != null)
			onTabSelected(gameObject);
	}
	
	/// <summary>
	/// Both labels get the same text and size, so switching the look never changes what is shown.
	/// </summary>
	public void SetText(string text)
	{
		EB.UIUtils.AssignTextAndResize(labelSelected, text, defaultTextSize);
		EB.UIUtils.AssignTextAndResize(labelUnselected, text, defaultTextSize);
	}
}
