using UnityEngine;

/// <summary>
/// Values of zero or less mean no wait and no speed change.
/// </summary>
public class TrafficWaypoint : MonoBehaviour {
	public float waitSeconds; // How long to wait when we get to this waypoint
	public float speedOut; // how fast to go when leaving this waypoint
}
