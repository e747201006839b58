/*
 * Moves this object to the world position of the first touch. With no touch, it keeps the last
 * stored position, which starts at the origin.
 */
using UnityEngine;

public class SickleMove : MonoBehaviour {
    private Vector3 m_pos;

    void Start()
    {
        m_pos = new Vector3();
    }

	// Update is called once per frame
	void Update () {

        if (Input.touchCount > 0 && (Input.GetTouch(0).phase == TouchPhase.Began || Input.GetTouch(0).phase == TouchPhase.Moved))
            m_pos = Camera.main.ScreenToWorldPoint(Input.GetTouch(0).position);

        transform.position = m_pos;
	}
}
