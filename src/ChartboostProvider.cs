/*
 * Adapts Chartboost interstitials at the Default location to the AdProvider interface.
 * Auto-caching is turned off, so ads load only when TryToCache asks. adsReady is set true by the
 * cache callback and kept in line by a two-second hasInterstitial poll. Show pauses time and
 * audio, then waits for the close callback, which undoes the pause and reports Finished.
 */
using System;
using UnityEngine;
using UniRx;
using ChartboostSDK;
using Zenject;

public class ChartboostProvider : AdProvider
{
	[Inject("Root")]
	private GameObject root;

	ReactiveProperty<bool> adsReady = new ReactiveProperty<bool>(false);

	public ReactiveProperty<bool> AdsReady()
	{
		return this.adsReady;
	}

	public AdNetwork GetId()
	{
		return AdNetwork.ChartBoost;
	}

	public void Init()
	{
		// With auto-caching off, the next ad loads only after TryToCache runs.
		Chartboost.setAutoCacheAds(false);
		Chartboost.didCacheInterstitial += delegate(CBLocation location)
		{
			this.adsReady.Value = true;
		};
		(from _ in Observable.Interval(TimeSpan.FromSeconds(2.0))
			select Chartboost.hasInterstitial(CBLocation.Default)).DistinctUntilChanged().Subscribe(delegate(bool rdy)
		{
			this.adsReady.Value = rdy;
		}).AddTo(this.root);
	}

	public void TryToCache()
	{
		Chartboost.cacheInterstitial(CBLocation.Default);
	}

	public IObservable<AdService.V2PShowResult> Show()
	{
		if (Chartboost.hasInterstitial(CBLocation.Default))
		{
			return Observable.Create<AdService.V2PShowResult>(delegate(IObserver<AdService.V2PShowResult> subscriber)
			{
				// Declared as null first so the lambda can refer to itself and unsubscribe after
				// it fires once.
				Action<CBLocation> listener = null;
				listener = delegate(CBLocation location)
				{
					Time.timeScale = 1f;
					AudioListener.pause = false;
					// Closing the ad is always reported as Finished. This provider never emits
					// Skipped.
					subscriber.OnNext(AdService.V2PShowResult.Finished);
					subscriber.OnCompleted();
					if (listener != null)
					{
						Chartboost.didCloseInterstitial -= listener;
					}
				};
				Chartboost.didCloseInterstitial += listener;
				Time.timeScale = 0f;
				AudioListener.pause = true;
				// The cached ad is used up by showing it. The cache callback or the poll sets
				// adsReady back to true.
				this.adsReady.Value = false;
				Chartboost.showInterstitial(CBLocation.Default);
				return new BooleanDisposable();
			});
		}
		return Observable.Return<AdService.V2PShowResult>(AdService.V2PShowResult.Failed);
	}
}
