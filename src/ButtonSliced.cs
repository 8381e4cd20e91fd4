using UnityEngine;

public class ButtonSliced : MonoBehaviour 
{
    GameObject onState;
    GameObject offState;

    bool isOver;
    bool isPressed;

    int updateRequiredInFrames;

	void Start()
	{
	    onState = EB.Util.GetObjectExactMatch(gameObject, "On");
	    offState = EB.Util.GetObjectExactMatch(gameObject, "Off");
	    // Two frames, not one: the first Update only counts down, so the swap lands on the second
	    // and both states stay active for one drawn frame.
	    updateRequiredInFrames = 2;
	}
	
	protected virtual void OnPress( bool isPressed )
	{
	    this.isPressed = isPressed;
	    updateRequiredInFrames = 2;
	    
	     // Need this to make sure that there is a render pass where OnOver is true
	     onState.SetActive(true);
	    offState.SetActive(true);
	}
	
	protected virtual void OnHover( bool isOver )
	{
	    this.isOver = isOver;
	    updateRequiredInFrames = 2;
	    
	     // Need this to make sure that there is a render pass where OnOver is true
	     onState.SetActive(true);
	    offState.SetActive(true);
	}
	
	void Update()
	{
	    // If it is our time to update, update
	    if( updateRequiredInFrames > 0)
	    {
	        updateRequiredInFrames --;

	        if(updateRequiredInFrames == 0)
	        {
	            // This local shadows the field, hence this.onState below.
	            bool onState = this.isOver || this.isPressed;
	            this.onState.SetActive( onState );
	            this.offState.SetActive( !onState );
	        }
	    }
	}
}
