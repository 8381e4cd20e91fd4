/*
 * Loading overlay that switches the rings object and the box collider together, starting with both
 * off. The persistent StatusBar screen is hidden on start and shown again when the component is
 * disabled.
 */
using UnityEngine;

public class LoadingRingsUI : MonoBehaviour
{
	GameObject		rings;
	BoxCollider 	bc;
	bool			ready = false;
	
	public void Awake()
	{
		rings = EB.Util.GetObjectExactMatch(gameObject, "ui_loading_rings");
		bc = GetComponent<BoxCollider>();
		ready = true;
		
		EnableRings(false);
	}
	
	public void EnableRings(bool state)
	{
		// ready stays false until Awake has found the rings and the collider.
		if(ready)
		{
			bc.enabled = state;
			NGUITools.SetActive(rings, state);
		}
	}
	
	void Start()
	{
		GameObject obj = ScreenManager.Instance.GetPersistentScreen("StatusBar");
		if(obj != null)
		{
			NGUITools.SetActive(obj, false);
		}
	}
	
	void OnDisable()
	{
		GameObject obj = ScreenManager.Instance.GetPersistentScreen("StatusBar");
		if(obj != null)
		{
			NGUITools.SetActive(obj, true);
		}
	}
}
