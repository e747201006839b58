using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using Zenject;

/* A very simple experimental traffic system
 * This Script is attached to a car. The Script is using the transform of each car to make them move along the waypoints
 * and by making the script circular we do not need to respawn the car and can reuse
 * it over and over again.
 */
public class TrafficMoveSocialCar : MonoBehaviour {
    public float speed = 3;
    public bool inReverse = true;
    public bool isCircular;
    public Image ProfilePicture;
    public FacebookManager fbm;
    public int CarIndex;
    public Animator ProfilePictureAnimator;

    private TrafficWaypoint currentWaypoint;
    private int currentIndex;
    private bool isWaiting;
    private float speedStorage;

	public TrafficWaypoint[] wayPoints;
    // Setup the script and move the car towards the first waypoint
    void Start () {
        // With no waypoints currentWaypoint stays null and Update never moves the car.
        if (wayPoints.Length > 0)
        {
            currentWaypoint = wayPoints[0];
            ShowProfilePicture();
        }
    }
	
    // Function called every loop. The car does not move towards the waypoint if we are
    // using the delay function to wait
    void Update () {
		if (currentWaypoint != null && !isWaiting)
			MoveTowardsWaypoint ();
	}
	
    // Allows us to pause or unpause the car easily using Invoke to wait
    void Pause() {
		// Toggles rather than sets, so each call must be paired with the delayed one from Invoke.
		isWaiting = !isWaiting;
	}
	
    // Function that actually makes the car move towards the current waypoint whatever it may be at the time
    void MoveTowardsWaypoint() {
		Vector3 startMarker = transform.position;
		Vector3 endMarker = currentWaypoint.transform.position;
		// Within 0.1 units the waypoint counts as reached.
		if (Vector3.Distance (startMarker, endMarker) > 0.1f) {
			Vector3 heading = endMarker - startMarker;
			heading.Normalize ();
			transform.Translate (heading.x * speed * Time.deltaTime, heading.y * speed * Time.deltaTime, heading.z * speed * Time.deltaTime, Space.World);
			return;
		}

		if (currentWaypoint.waitSeconds > 0) {
			Pause ();
			Invoke ("Pause", currentWaypoint.waitSeconds);
		}
		// speedOut applies only to the leg leaving this waypoint; the speed from before the first
		// of such waypoints in a row returns at the next waypoint without one.
		if (currentWaypoint.speedOut > 0) {
			if (speedStorage == 0)
				speedStorage = speed;
			speed = currentWaypoint.speedOut;
		} else if (speedStorage != 0) {
			speed = speedStorage;
			speedStorage = 0;
		}

		NextWaypoint ();
	}

    // Function called when the current waypoint is reached
    void NextWaypoint() {
		// Circular routes wrap around and change the picture once per lap, on wrapping to the
		// first or last index.
		if (isCircular)
        {
			if (!inReverse) {
				currentIndex = currentIndex + 1 < wayPoints.Length ? currentIndex + 1 : 0;
				if (currentIndex == 0)
					ShowProfilePicture ();
			} else {
				currentIndex = currentIndex != 0 ? currentIndex - 1 : wayPoints.Length - 1;
				if (currentIndex == wayPoints.Length - 1)
					ShowProfilePicture ();
			}

        } else {
            // Other routes turn back at either end, changing the picture at each turn.
            if ((!inReverse && currentIndex + 1 >= wayPoints.Length) || (inReverse && currentIndex == 0)) {
				inReverse = !inReverse;
		        ShowProfilePicture ();
			}
			currentIndex = inReverse ? currentIndex - 1 : currentIndex + 1;
		}
		currentWaypoint = wayPoints[currentIndex];
	}

    private void ShowProfilePicture()
    {
		fbm.ChangeProfilePic(ProfilePicture, CarIndex);
		// The animation trigger is set on the next frame, after the picture change; AddTo drops it
		// if the car is destroyed first.
		Observable.NextFrame().Subscribe(_ => ProfilePictureAnimator.SetTrigger("ShowProfilePicture")).AddTo(this);
    }
}
