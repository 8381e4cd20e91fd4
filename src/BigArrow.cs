/*
 * Spawns a pulsing pointer arrow from the "UI/BigArrow" prefab, loaded asynchronously, and keeps
 * it animated every frame. A UI arrow is parented under this object. A World arrow is parented
 * under the ScreenManager's "Panel" and follows a target object by projecting it onto the panel's
 * camera. The setters feed fields that Start and RefreshArrowProperties read only after the load
 * resumes, so the type and the target have to be set by then. Update drives rotation, bobbing and
 * stretch from real time, so the arrow keeps moving when the game's time scale is zero.
 */
using System;
using EB;
using UnityEngine;
using Time = UnityEngine.Time;

public class BigArrow : MonoBehaviour 
{
    public enum ArrowType
    {
        Unknown,
        World,
        UI,
    }
    
	/// <summary>
	/// The spawned copy of the prefab. It is null until Start's load resumes, and Update and
	/// OnDrawGizmos do nothing while it is null.
	/// </summary>
	public GameObject arrow;
	
	float count;
	float angle;
	
	Camera uiCamera;
	GameObject uiParent;
	
	Vector3 offset = Vector3.zero;
    Vector3 animationOffset = Vector3.zero;
    /// <summary>
    /// Scale captured by RefreshArrowProperties after Start has applied the tuned scale. Update
    /// adds the squish to it every frame rather than compounding on the current scale.
    /// </summary>
    Vector3 originalScale = Vector3.zero;
	
	float speed = 10;
	float amplitude = 0.1f;
    float squish = 1;
	
	/// <summary>
	/// Only y is ever changed, by RefreshArrowProperties for UI arrows. Update adds it into the
	/// local position of any arrow that is not re-projected.
	/// </summary>
	Vector3 bounds = Vector3.zero;

    EB.Action callback;
    
    ArrowType arrowType;
	
	// Use this for initialization
	System.Collections.IEnumerator Start () 
	{
        GameObject prefab = null;
                
        // Start waits here until the load completes. The callback stores the asset before
        // Instantiate runs on the next line.
        yield return EB.Assets.LoadAsync("UI/BigArrow",typeof(UnityEngine.GameObject), asset => {
            prefab = (UnityEngine.GameObject)asset;
        });
		arrow = (GameObject) GameObject.Instantiate(prefab, Vector3.zero, Quaternion.identity);
		
		// Parenting decides the coordinate space. UI arrows live under this object. World arrows
		// live under the screen's "Panel", and the camera drawing that panel's layer is cached for
		// WorldToScreen.
		if (arrowType == ArrowType.UI)
		{
            arrow.transform.parent = this.gameObject.transform;
		}
		else
		{
		    GameObject uiPanel = EB.Util.GetObject(ScreenManager.Instance.gameObject, "Panel");
    		arrow.transform.parent = uiPanel.transform;        
            
    		uiCamera = NGUITools.FindCameraForLayer(uiPanel.layer);		
		}

        // Reset after reparenting so the arrow starts at its new parent's origin before
        // RefreshArrowProperties positions it.
        arrow.transform.localPosition = Vector3.zero;
        
        if (arrowType == ArrowType.UI)
            arrow.transform.localScale = Vector3.one * Tuning.Instance.bigarrow_uiScale;
        else
            arrow.transform.localScale = Vector3.one * Tuning.Instance.bigarrow_worldScale;        
		
		
		// Must run after the scale lines, because it records the current scale as originalScale
		// for the squish animation.
		RefreshArrowProperties();
        
        // The arrow outlives scene loads on its own. OnDestroy is what removes it together with
        // this component.
        GameObject.DontDestroyOnLoad(arrow);
	}
	
	/// <summary>
	/// Runs the callback given to SetCallback, if any. The context argument is ignored.
	/// </summary>
	void OnClicked (System.Object context)
	{
	    if (callback != null)
        {
	        callback();
	    }
	}
	
	public void SetCallback (EB.Action user)
	{
	    callback = user;
	}
		
	public void SetUIParent(GameObject go)
	{
	    uiParent = go;
	}
	
	
	/// <summary>
	/// Converts a world point to the main camera's viewport, then back into world space through
	/// uiCamera, so the result sits at the same screen spot in the UI. For example, a point at the
	/// centre of the main view maps to (0.5, 0.5) and lands at the centre of the UI camera's view.
	/// </summary>
	Vector3 WorldToScreen(Vector3 pos)
	{
		var viewport = Camera.main.WorldToViewportPoint(pos);
		
		Vector3 p = uiCamera.ViewportToWorldPoint(viewport);

		return p;
	}
	
	void WorldToScreen(Transform t, Vector3 pos)
	{
		t.position = WorldToScreen(pos);
		// Truncates the local x and y toward zero (12.7 becomes 12, -3.4 becomes -3) and fixes
		// local z at 5.
		Vector3 localPos = new Vector3((int)t.localPosition.x, (int)t.localPosition.y, 5f);
		t.localPosition = localPos;
	}
	
	
	/// <summary>
	/// Both arrow types take the ui amplitude, speed and squish values from Tuning. World arrows
	/// then snap to their target, and UI arrows get a -50 z shift.
	/// </summary>
	void RefreshArrowProperties()
	{
		if (arrow != null)
		{
		    amplitude       = Tuning.Instance.bigarrow_uiAmplitude;
		    speed           = Tuning.Instance.bigarrow_uiSpeed;
            squish          = Tuning.Instance.bigarrow_uiSquish;
            
            
            if (arrowType == ArrowType.World)
            {
                Vector3 pos = uiParent.transform.position;
                WorldToScreen(arrow.transform, pos + offset);    
            }
            else if (arrowType == ArrowType.UI)
            {
                bounds.y -= arrow.transform.localPosition.y;
                
                Vector3 shownZPos = new Vector3(0, 0, -50f);
                
                arrow.transform.localPosition += shownZPos;
                
            }
            originalScale = arrow.transform.localScale;
		}
        // Poses the arrow immediately, so its first visible frame already has the rotation, scale
        // and position Update would give it.
        Update();
	}
    
	void OnDestroy()
	{
		GameObject.Destroy(arrow);
	}

    public void SetArrowType (ArrowType at)
    {
        arrowType = at;
    }
    
	public void SetOffset(float x, float y, float z)
	{
		offset = new Vector3(x, y, z);
	}
	
	public void SetAngle(float rot)
	{
		angle = rot;
	}

	// Update is called once per frame
	public void Update () 
	{
        if (arrow != null)
        {
    		// realtimeSinceStartup ignores Time.timeScale. One bob cycle lasts 2π/speed seconds,
    		// about 1.26 s at the default speed of 5.
    		count = Time.realtimeSinceStartup * speed;
    
    		Vector3 value = Vector3.zero;
    		// Unit vector of the arrow's pointing axis after rotating by angle about z: 0° gives
    		// (0, 1) and 90° gives (-1, 0).
    		value.x = -Mathf.Sin((angle) * Mathf.Deg2Rad) * 1;
    		value.y = Mathf.Cos((angle) * Mathf.Deg2Rad) * 1;

    		
    		arrow.transform.localRotation = Quaternion.Euler(0, 0, angle);
    
    		// x swings between -amplitude and +amplitude (±30 at the defaults). s runs from 0 when
    		// sin is 1 up to 2×squish when sin is -1, so at most 0.1 is added to x scale with
    		// squish 0.05.
    		float x = Mathf.Sin(count) * amplitude;
            float s = (1-(Mathf.Sin(count))) * squish;
    
            Vector3 squishVal = Vector3.zero;
            squishVal.x = s;
            arrow.transform.localScale = originalScale + squishVal;

            animationOffset.x = value.x * x;
            animationOffset.y = value.y * x;
            
            // World arrows that have a target are re-projected every frame and then nudged along
            // their axis. Every other case sets the local position from offset, bounds and the
            // animation alone.
            if (uiParent != null && arrowType == ArrowType.World)
            {
                Vector3 pos = uiParent.transform.position;
                WorldToScreen(arrow.transform, pos + offset);     
                arrow.transform.localPosition = arrow.transform.localPosition + animationOffset;
            }else
            {
                arrow.transform.localPosition = offset + bounds + animationOffset;    
            }
        }
	}
	
	void OnDrawGizmos()
	{
		if (arrow != null)
		{
		    Gizmos.DrawSphere(arrow.transform.position, 0.1f);
		}		
	}
}
