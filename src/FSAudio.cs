/*
 * Plays an impact sound when a Farseer body collides, with volume scaled by how fast the body
 * hits. OnBodyReady finds the body and an emitter and subscribes to collisions, and each collision
 * then goes through PlayImpactAudio.
 */
using UnityEngine;

using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using Microsoft.Xna.Framework;

public class FSAudio : MonoBehaviour
{
	public AudioEvent _impactAudioEvent;
	public float _impactAudioMinVel = 1.0f;
	public float _impactAudioMaxVel = 10.0f;
	public AnimationCurve _scalarVolumeResponse = AnimationCurve.Linear(0.0f, 0.0f, 1.0f, 1.0f);

	private Body _body;
	private AudioEmitter _impactEmitter;
	private float _impactAudioVelRange;

	private void OnBodyReady()
	{
		FSBodyComponent fsBodyHolder = GetComponent<FSBodyComponent>();

		if (fsBodyHolder != null)
		{
			_body = fsBodyHolder.PhysicsBody;
		}
		else
		{
			RangeWeapon gun = GetComponent<RangeWeapon>();

			if (gun != null)
			{
				_body = gun.MyBody;
			}
		}

		if (_body == null)
		{
			EB.Debug.LogError(string.Format("{0} has no FS body I can grab...aborting audio!", name));
			return;
		}

		_body.OnCollision += OnCollisionEvent;

		AudioEmitter emitter = GetComponent<AudioEmitter>();

		// An existing emitter is reused only if it does not play at start; otherwise one is added,
		// but only when an impact event is set.
		if (emitter != null && !emitter.m_PlayAtStart)
		{
			_impactEmitter = emitter;
		}
		else if (_impactAudioEvent != null)
		{
			_impactEmitter = gameObject.AddComponent<AudioEmitter>();
			_impactEmitter.m_PlayAtStart = false;
			_impactEmitter.m_PlayMode = AudioEmitter.PlayMode.Retrigger;
			_impactEmitter.m_AudioEvent = _impactAudioEvent;
		}

		// Kept at no less than 1 so the later division never uses a zero or tiny range.
		_impactAudioVelRange = Mathf.Max(1.0f, _impactAudioMaxVel - _impactAudioMinVel);
	}

	private bool OnCollisionEvent(Fixture a, Fixture b, Contact c)
	{
		PlayImpactAudio(c);

		// Returning true lets Farseer keep the contact.
		return true;
	}

	private void PlayImpactAudio(Contact contact)
	{
		// Skips new impacts while the previous sound is still playing.
		if (_impactEmitter != null && !_impactEmitter.GetIsPlaying())
		{
			FarseerPhysics.Common.FixedArray2<Microsoft.Xna.Framework.FVector2> points;
			Microsoft.Xna.Framework.FVector2 normal;

			contact.GetWorldManifold(out normal, out points);

			// Projecting velocity on the contact normal to determine impact velocity
			Microsoft.Xna.Framework.FVector2 currVelocity = _body.LinearVelocity;
			// Projects the velocity onto the contact normal; negating and clamping at 0 keeps only
			// motion against the normal.
			float projection = Mathf.Max(0.0f, -((Microsoft.Xna.Framework.FVector2.Dot(currVelocity, normal)) / (Microsoft.Xna.Framework.FVector2.Dot(normal, normal))));
			Microsoft.Xna.Framework.FVector2 impactVelocity = projection * normal;
			float impactVelocityMagnitude = impactVelocity.Length();

			if (impactVelocityMagnitude > _impactAudioMinVel)
			{
				// Maps speed into 0..1; with min 1 and max 10, a hit at 5.5 gives (5.5 - 1) / 9 =
				// 0.5, and anything above 10 gives 1.
				impactVelocityMagnitude = Mathf.Min(1.0f, (impactVelocityMagnitude - _impactAudioMinVel) / _impactAudioVelRange);

				float evalScalar = _scalarVolumeResponse.Evaluate(impactVelocityMagnitude);

				_impactEmitter.SetVolumeScalar(evalScalar);
				_impactEmitter.Play();
			}
		}
	}
}
