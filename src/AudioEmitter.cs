using System.Collections.Generic;
using UnityEngine;

// Plays AudioEvents through AudioSources on its GameObject, each until its clip has run out.
public class AudioEmitter : MonoBehaviour
{
	// Retrigger restarts the one sound; the others let each sound play in full beside the next.
	public enum PlayMode
	{
		Full,
		Retrigger,
		PlayOnStart,
		kWithEffects,
	}

	public AudioEvent m_AudioEvent;
	public PlayMode m_PlayMode;
	public bool m_PlayAtStart = true;

	float _volumeScalar = 1f;
	List<AudioSource> _sources = new List<AudioSource>();
	Dictionary<AudioSource, float> _endTimes = new Dictionary<AudioSource, float>();

	void Start()
	{
		if (m_PlayAtStart)
		{
			Play();
		}
	}

	void Update()
	{
		foreach (AudioSource s in _sources)
		{
			if (s.isPlaying && !s.loop && Time.time >= _endTimes[s])
			{
				s.Stop();
			}
		}
	}

	public void Play()
	{
		Play(m_AudioEvent);
	}

	public void Play(AudioEvent audioEvent)
	{
		if (audioEvent == null)
		{
			return;
		}
		AudioSource source = null;
		if (m_PlayMode == PlayMode.Retrigger && _sources.Count > 0)
		{
			source = _sources[0];
			source.Stop();
		}
		else
		{
			source = _sources.Find(s => !s.isPlaying);
		}
		if (source == null)
		{
			source = gameObject.AddComponent<AudioSource>();
			_sources.Add(source);
		}
		if (audioEvent.Play(source, _volumeScalar))
		{
			_endTimes[source] = Time.time + source.clip.length;
		}
	}

	public bool GetIsPlaying()
	{
		return _sources.Exists(s => s.isPlaying);
	}

	public void SetVolumeScalar(float scalar)
	{
		_volumeScalar = scalar;
	}
}
