/*
 * Destroys its object once its particle system has no live particles.
 */
using UnityEngine;

public class PS_Killer : MonoBehaviour
{
	ParticleSystem _ps;

	void Start()
	{
		_ps = GetComponent<ParticleSystem>();
	}

	void Update()
	{
		if (!_ps.IsAlive())
		{
			Destroy(gameObject);
		}
	}
}
