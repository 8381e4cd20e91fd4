using UnityEngine;

// Destroys its object once it has fallen below the kill floor, telling it first (OnObjectKillerDeath).
public class ObjectKiller : MonoBehaviour
{
	void Update()
	{
		if (transform.position.y < Tuning.Instance.Player_KillFloor)
		{
			SendMessage("OnObjectKillerDeath", SendMessageOptions.DontRequireReceiver);
			Destroy(gameObject);
		}
	}
}
