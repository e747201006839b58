using System;
using UniRx;
using UnityEngine;
using Zenject;

/// <summary>
/// Counts the player's sessions. One starts a frame after the Main scene starts, once every
/// service has subscribed, and another a frame after each resume, once TimeService has resynced.
/// </summary>
public class SessionService : IInitializable
{
	[Inject]
	private BaseData data;
	[Inject]
	private TimeService timeService;
	[Inject("Root")]
	private GameObject root;

	/// <summary>Emits the number of each session that starts.</summary>
	public Subject<int> newSession = new Subject<int>();
	/// <summary>True from the start of the player's first session on.</summary>
	public ReactiveProperty<bool> newUser = new ReactiveProperty<bool>(false);

	public void Initialize()
	{
		Observable.NextFrame().Subscribe(_ => StartSession()).AddTo(root);
		Observable.EveryApplicationPause().Where(p => !p).DelayFrame(1).Subscribe(_ => StartSession()).AddTo(root);
	}

	private void StartSession()
	{
		var now = timeService.NowTicks();
		// The previous session ran from its start to its last save, made on pause or quit.
		data.SumOfPreviousSessionTimes.Value += Math.Max(0, data.LastSaved - data.LastSessionStart.Value);
		data.LastSessionStart.Value = now;
		data.DaysRetained.Value = (int)TimeSpan.FromTicks(now - data.InstallTime).TotalDays;
		data.AdsInSession = 0;
		data.SessionNumber.Value++;
		newUser.Value = data.SessionNumber.Value == 1;
		newSession.OnNext(data.SessionNumber.Value);
	}

	public long TicksInCurrentSession()
	{
		return timeService.NowTicks() - data.LastSessionStart.Value;
	}

	public long TicksPlayedInLifetime()
	{
		return data.SumOfPreviousSessionTimes.Value + TicksInCurrentSession();
	}

	/// <summary>
	/// The time away, on start or resume, until the session's first save.
	/// </summary>
	public long TicksSinceLastSave()
	{
		return timeService.NowTicks() - data.LastSaved;
	}
}
