/*
 * Queues one audio event in Unity's Start, built from the inspector-set name and action, and tied
 * to this component's GameObject unless m_ignoreGameObject is set.
 */
using UnityEngine;

public class AudioEventTriggerOnStart : MonoBehaviour {
	public bool m_ignoreGameObject = false;
	private GameObject m_parentGameObject;
	public string m_audioEventName = string.Empty;
	public AUDIOEVENTACTION m_audioEventAction = AUDIOEVENTACTION.Play;
	void Start () {
		// Loadeng the audio event at Start/beginning of the scene.
		if (m_ignoreGameObject) AudioController.Instance.QueueEvent(new AudioEvent(m_audioEventName, m_audioEventAction));
		else {
			// The transform's gameObject is the object this component is attached to, so the event
			// is tied to it.
			m_parentGameObject = this.transform.gameObject;
			AudioController.Instance.QueueEvent(new AudioEvent(m_audioEventName, m_audioEventAction, m_parentGameObject));
		}


	}

}
