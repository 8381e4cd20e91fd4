/*
 * Swaps this object for an instance of Prefab at its pose, keeping its name.
 */
using UnityEngine;

public class PrefabRef : MonoBehaviour {
	public Object Prefab;
	
	void Awake () {
		if(Prefab != null) {
			GameObject obj = (GameObject)Instantiate(Prefab, transform.position, transform.rotation);
			obj.name = name;
			Destroy(gameObject);
		}
	}	
}
