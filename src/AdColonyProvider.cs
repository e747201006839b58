/*
 * Adapts the AdColony SDK to the AdProvider interface. Init configures the SDK from the injected
 * GameSettings and then checks every two seconds whether a video is available in the configured
 * zone, writing the answer into the shared adReady property. Show plays a video while game time
 * and audio are paused, and reports Finished or Skipped when the SDK's finish callback fires.
 */
using System;
using UnityEngine;
using UniRx;
using Zenject;

public class AdColonyProvider : AdProvider
{
	[Inject("Root")]
	private GameObject root;
	[Inject]
	private GameSettings settings;

	ReactiveProperty<bool> adReady = new ReactiveProperty<bool>(false);

	public ReactiveProperty<bool> AdsReady()
	{
		return this.adReady;
	}

	public AdNetwork GetId()
	{
		return AdNetwork.AdColony;
	}

	public void Init()
	{
		AdColony.Configure(this.settings.AdColonyAppVersion, this.settings.AdColonyAppId, new string[] { this.settings.AdColonyZoneId });
		(from _ in Observable.Interval(TimeSpan.FromSeconds(2.0))
			select AdColony.IsVideoAvailable(this.settings.AdColonyZoneId)).DistinctUntilChanged().Subscribe(delegate(bool ready) {
			this.adReady.Value = ready;
		}).AddTo(this.root);
	}

	public void TryToCache()
	{
	}

	public IObservable<AdService.V2PShowResult> Show()
	{
		// Availability is checked when Show is called, not on subscribe. When no video is
		// available, the result is a single Failed.
		if (AdColony.IsVideoAvailable(this.settings.AdColonyZoneId))
		{
			return Observable.Create<AdService.V2PShowResult>(delegate(IObserver<AdService.V2PShowResult> subscriber)
			{
				// OnVideoFinished is one assigned callback, so each subscription replaces the
				// previous one. It undoes the time and audio pause set below.
				AdColony.OnVideoFinished = delegate(bool didFinish)
				{
					Time.timeScale = 1f;
					AudioListener.pause = false;
					subscriber.OnNext((!didFinish) ? AdService.V2PShowResult.Skipped : AdService.V2PShowResult.Finished);
					subscriber.OnCompleted();
				};
				Time.timeScale = 0f;
				AudioListener.pause = true;
				AdColony.ShowVideoAd(this.settings.AdColonyZoneId);
				// Disposing this neither cancels the video nor clears the callback.
				return new BooleanDisposable();
			});
		}
		return Observable.Return<AdService.V2PShowResult>(AdService.V2PShowResult.Failed);
	}
}
