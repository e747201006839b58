using System;
using UnityEngine;
using UnityEngine.Advertisements;
using UniRx;
using Zenject;

/// <summary>
/// Readiness here comes only from polling in Init, so TryToCache does nothing. The SDK's result
/// callback tells Finished, Skipped and Failed apart.
/// </summary>
public class UnityAdProvider : AdProvider
{
	const string placementId = "rewardedVideo";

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
		return AdNetwork.UnityAds;
	}

	public void Init()
	{
		// Initialize must run before the poll. The poll checks every 2 s and passes on only
		// changes. It stops when the root object is destroyed.
		Advertisement.Initialize(this.settings.UnityAdsAppId);
		(from _ in Observable.Interval(TimeSpan.FromSeconds(2.0))
			select Advertisement.IsReady(placementId)).DistinctUntilChanged().Subscribe(delegate(bool ready) {
			this.adReady.Value = ready;
		}).AddTo(this.root);
	}

	public void TryToCache()
	{
	}

	public IObservable<AdService.V2PShowResult> Show()
	{
		if (Advertisement.IsReady(placementId))
		{
			return Observable.Create<AdService.V2PShowResult>(delegate(IObserver<AdService.V2PShowResult> subscriber)
			{
				Time.timeScale = 0f;
				AudioListener.pause = true;
				Advertisement.Show(placementId, new ShowOptions { resultCallback = delegate(ShowResult result)
				{
					Time.timeScale = 1f;
					AudioListener.pause = false;
					subscriber.OnNext(result == ShowResult.Finished ? AdService.V2PShowResult.Finished
						: result == ShowResult.Skipped ? AdService.V2PShowResult.Skipped : AdService.V2PShowResult.Failed);
					subscriber.OnCompleted();
				} });
				return new BooleanDisposable();
			});
		}
		return Observable.Return<AdService.V2PShowResult>(AdService.V2PShowResult.Failed);
	}
}
