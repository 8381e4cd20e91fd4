using UnityEngine;

// Destroys its object once it has fallen below the kill floor.
public class ObjectKiller : MonoBehaviour
{
	void Update()
	{
		if (transform.position.y < Tuning.Instance.Player_KillFloor)
		{
			Destroy(gameObject);
		}
	}
}
