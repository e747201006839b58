/*
 * Turns units of startup work into progress streams and chains them into one stream scaled to 0–1
 * by weight.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using UniRx;
using TheNextFlow.UnityPlugins;

internal class WeightedJob
{
	public float Weight = 1f;
	public IObservable<float> job;

	static float stepSize = 10; // milliseconds

	public WeightedJob(Action a)
	{
		job = ActionToObservable(a);
	}
	public WeightedJob(IObservable<float> j)
	{
		job = j;
	}
	public WeightedJob(float w, IObservable<float> j)
	{
		Weight = w;
		job = j;
	}
	public IObservable<float> weightedJob()
	{
		// Every job emits 0, then its own values times Weight, then 1, each 10 ms later.
		return Observable.Empty<float>()
			// this is equivalent of previous loadState being finished
			.Concat(Observable.Return(0f)
				.Delay(TimeSpan.FromMilliseconds(stepSize)))
			// this is how load advances during the plugged in state load
			.Concat(job
				.Select(p => p * Weight)
				.Delay(TimeSpan.FromMilliseconds(stepSize)))
			// and this is equivalent of loadstate finishing
			.Concat(Observable.Return(1f)
				.Delay(TimeSpan.FromMilliseconds(stepSize)));
	}

	public static IObservable<float> AsObservable(IEnumerable<WeightedJob> jobs)
	{
		// With two weight-1 jobs, max is 2: the first maps p to 0.85p+0.15 and the second to
		// 0.85p+1.15, so the last 1 gives 2/2=1.
		float startStep = 0.15f;
		float itemScale = 1f - startStep;
		float max = jobs.Aggregate(0f, (accu, wj) => accu + wj.Weight);

		var chained = jobs.Aggregate(new Tuple<float, IObservable<float>>(0f, Observable.Return(0f)),
			(agg, sj) => {
				return new Tuple<float, IObservable<float>>(agg.Item1 + sj.Weight,
					agg.Item2.Concat(sj.weightedJob().Select(p => itemScale * p + agg.Item1 + startStep)));
			}
		);

		return chained.Item2.Select(progress => progress / max);
	}

	public static IObservable<float> ActionToObservable(Action a)
	{
		// Runs the action on the next Update frame, then emits 0.5 once.
		return Observable.TimerFrame(1, FrameCountType.Update).Select(b => {a(); return 0.5f; } );
	}
}
