/*
 * Zooms the main camera out at startup. It starts zoomOutOrthoDistance below a target size
 * computed from a fixed lot diagonal, the building height and the screen aspect, and eases toward
 * the target along zoomOutCurve.
 */
using System;
using UniRx;
using UnityEngine;

public class Camera_SetOrthoSize : MonoBehaviour 
{
	[SerializeField]
	public AnimationCurve zoomOutCurve;
	public float zoomOutTime = 5f;
	public float zoomOutOrthoDistance = 1.3f;

	void Start () 
	{
		Vector3 lotSize = new Vector3(-7.6f, 0, 7.6f);
		float buildingHeight = 0.4522f;

		float startTime = Time.time;
		// Example: the lot magnitude is about 10.75, so on a 16:9 screen the target is 1.4522 *
		// 10.75 / 1.78, about 8.78.
		float endOrthoSize = (0.5f + buildingHeight)* lotSize.magnitude / ((float)Screen.width / (float)Screen.height);
		float startOrthoSize = endOrthoSize - zoomOutOrthoDistance;
		Camera.main.orthographicSize = startOrthoSize;

		Observable.EveryUpdate()
			.Select(a => (Time.time - startTime) / zoomOutTime)
			.Select(t => Mathf.Lerp(startOrthoSize, endOrthoSize, zoomOutCurve.Evaluate(t)))
			.TakeWhile(camSize => camSize < endOrthoSize)
			.Subscribe(camSize => Camera.main.orthographicSize = camSize)
			.AddTo(this);
	}
}
