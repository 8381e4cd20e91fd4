/*
 * Adds a decaying circular shake and an ongoing rattle on top of the camera position. Each
 * coroutine writes its own offset, and LateUpdate adds the sum after the position has been set in
 * Update. A shake shrinks by half each cycle until its cycle count runs out, while a rattle keeps
 * going until EndRattle.
 */
using UnityEngine;
using System.Collections;

public class CameraShake : MonoBehaviour
{
	public struct ShakeInfo
	{
		public float _magnitude;
		public int _cycles;

		public ShakeInfo(float magnitude, int cycles)
		{
			_magnitude = magnitude;
			_cycles = cycles;
		}
	}

	private Vector3 _shake, _rattle;
	private bool _rattling;
	/// <summary>
	/// Phase speed in radians per second, so one full circle lasts about 0.126 s.
	/// </summary>
	private const float speed = 50f;
	private const float decreasePercentage = 0.5f;

	private IEnumerator ShakeRoutine(float magnitude, int cycles)
	{
		float startTime = Time.time;
		float shakeDistance = magnitude;
		while (cycles > 0)
		{
			float timer = (Time.time - startTime) * speed;
			_shake.x = Mathf.Sin(timer) * shakeDistance;
			_shake.y = Mathf.Cos(timer) * shakeDistance * 1.0f;
			
			// Each full turn starts a new cycle at half the radius. A magnitude of 4 with 3 cycles
			// gives radii 4, 2 and 1.
			if (timer > Mathf.PI * 2f)
			{
				startTime = Time.time;
				shakeDistance *= decreasePercentage;
				cycles--;
			}

			yield return new WaitForFixedUpdate();
		}
		_shake = Vector3.zero;
	}
	
	private IEnumerator RattleRoutine(float magnitude)
	{
		_rattling = true;
		
		float startTime = Time.time;
		while (_rattling)
		{
			float timer = (Time.time - startTime) * speed;
			_rattle.x = Mathf.Sin(timer) * magnitude;
			_rattle.y = Mathf.Cos(timer) * magnitude * 1.0f;

			yield return new WaitForFixedUpdate();
		}
		_rattle = Vector3.zero;
	}

	private void LateUpdate()
	{
		transform.position += _shake + _rattle;
	}
	
	private void Shake(ShakeInfo s)
	{
		StartCoroutine(ShakeRoutine(s._magnitude, s._cycles));
	}
	
	private void BeginRattle(ShakeInfo s)
	{
		StartCoroutine(RattleRoutine(s._magnitude));
	}
	
	private void EndRattle()
	{
		_rattling = false;
		// The offset is zeroed at once rather than on the coroutine's next step.
		_rattle = Vector3.zero;
	}
}
