/*
 * Samples the vehicle's position every 0.1 seconds and fires an animator direction trigger
 * whenever the direction of travel changes.
 */
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using UniRx.Triggers;
using Zenject;

public class VehicleRotator : MonoBehaviour {
	public Animator animator;
	public string upRight = "UpRight";
	public string upLeft = "UpLeft";
	public string downRight = "DownRight";
	public string downLeft = "DownLeft";

	public void Awake()
	{
		var positions = Observable.Interval(System.TimeSpan.FromSeconds(0.1))
			.Select(_ => transform.position);

		var decisions = positions
			.CombineLatest(positions.Previous(), (now, pre) => {
				if (now.x == pre.x && now.y == pre.y)
					return null;

				// A rising x means up and a rising y means right, and ties count as down or left.
				// For example, x rising with y falling gives DownRight. Samples with no x or y
				// change are skipped.
				var up = now.x > pre.x;
				var right = now.y > pre.y;
				return right ? (up ? upRight : upLeft)
							: (up ? downRight : downLeft);
			}).Where(e => e != null)
			.DistinctUntilChanged();

		decisions.Subscribe(t => animator.SetTrigger(t)).AddTo(this);
	}
}
