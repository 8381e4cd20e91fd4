/*
 * Gives static access for playing audio events through one AudioEmitter that it adds to its own
 * object in Awake.
 */
using UnityEngine;

public class AudioBridge : MonoBehaviour 
{
	private AudioEmitter _emitterTron;

	public static AudioBridge Instance { get; private set; }

	private void Awake()
	{
		Instance = this;

		_emitterTron = gameObject.AddComponent<AudioEmitter>();
	}

	public void Play(AudioEvent audioEvent)
	{
		_emitterTron.Play(audioEvent);
	}
}
