/*
 * Playable that builds a Play event for its name and target object in Awake, and queues it on the
 * AudioController singleton.
 */
using UnityEngine;

public class ToolkitClip : MonoBehaviour, Playable
{
	public string name;
	public GameObject TargetObject;

	private AudioEvent m_Event;

	void Awake()
	{
		m_Event = new AudioEvent (name, AUDIOEVENTACTION.Play, TargetObject);
	}

	public void Play()
	{
		// The check skips queueing if Play runs before Awake has built the event.
		if (m_Event != null)
			AudioController.Instance.QueueEvent (m_Event);
	}
}
