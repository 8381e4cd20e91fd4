using UnityEngine;

// A sound asset: its clips (one picked at random each time), volume and whether it loops.
public class AudioEvent : Object
{
	public AudioClip[] m_Clips;
	public float m_Volume = 1f;
	public bool m_Loop;

	// Sets source up with a clip of this event and starts it; false when the event has no clip.
	public bool Play(AudioSource source, float volumeScalar)
	{
		if (m_Clips == null || m_Clips.Length == 0)
		{
			return false;
		}
		source.clip = m_Clips[Random.Range(0, m_Clips.Length)];
		source.volume = m_Volume * volumeScalar;
		source.loop = m_Loop;
		source.Play();
		return true;
	}
}
