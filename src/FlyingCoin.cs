/*
 * Holds one coin flight's start point, animator trigger, duration and fly type; only the start
 * point has no default.
 */
using UnityEngine;

public class FlyingCoin
{
	public Vector3 From;
	public string AnimatorTrigger;
	public float JourneyTime;
	public FlyType FlyType;

	public FlyingCoin (Vector3 f, string trigger = "Coinhit", float journeyTime=0.6f, FlyType flyType = global::FlyType.WorldToHud) {
		From = f;
		AnimatorTrigger = trigger;
		JourneyTime = journeyTime;
		FlyType = flyType;
	}
}
