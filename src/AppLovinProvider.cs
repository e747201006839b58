/*
 * Adapts AppLovin interstitials to the AdProvider interface. Init starts the SDK and creates a
 * GameObject with an ApplovinBehaviour, whose AppLovinEvents property carries SDK event names as
 * strings. Readiness comes from two sources that both write adReady: specific events, and a
 * two-second poll of HasPreloadedInterstitial. TryToCache requests a preload. Show displays the
 * interstitial and emits Finished once a display event and then a hide event have both arrived.
 */
using System;
using System.Linq;
using UnityEngine;
using UniRx;
using Zenject;

public class AppLovinProvider : AdProvider
{
	[Inject("Root")]
	private GameObject root;

	private ReactiveProperty<string> AppLovinEvents;

	private IDisposable adBeingShown;

	ReactiveProperty<bool> adReady = new ReactiveProperty<bool>(false);

	public ReactiveProperty<bool> AdsReady()
	{
		return this.adReady;
	}

	public AdNetwork GetId()
	{
		return AdNetwork.AppLovin;
	}

	public void Init()
	{
		AppLovin.SetSdkKey("YOUR_APPLOVIN_SDK_KEY");
		AppLovin.InitializeSdk();
		GameObject gameObject = new GameObject("AppLovin");
		this.AppLovinEvents = gameObject.AddComponent<ApplovinBehaviour>().AppLovinEvents;
		// Passes the same name as the GameObject created just above.
		AppLovin.SetUnityAdListener("AppLovin");
		// A failed load, display, hide or click marks the ad not ready, and LOADEDINTER marks it
		// ready. With both streams merged, the latest event decides.
		string[] loadAgainEvents = new string[] { "LOADINTERFAILED", "DISPLAYEDINTER", "HIDDENINTER", "CLICKED" };
		(from e in this.AppLovinEvents
			where loadAgainEvents.Contains(e)
			select e).Select((string _) => false).Merge(this.AppLovinEvents.Where((string e) => e == "LOADEDINTER").Select((string _) => true)).Subscribe(delegate(bool ready)
		{
			this.adReady.Value = ready;
		}).AddTo(this.root);
		(from _ in Observable.Interval(TimeSpan.FromSeconds(2.0))
			select AppLovin.HasPreloadedInterstitial()).DistinctUntilChanged().Subscribe(delegate(bool ready)
		{
			this.adReady.Value = ready;
		}).AddTo(this.root);
	}

	public void TryToCache()
	{
		AppLovin.PreloadInterstitial();
	}

	public IObservable<AdService.V2PShowResult> Show()
	{
		// Disposes the previous Show's event subscription, so an earlier observer that is still
		// waiting never gets a result.
		if (this.adBeingShown != null)
		{
			this.adBeingShown.Dispose();
		}
		if (AppLovin.HasPreloadedInterstitial())
		{
			return Observable.Create<AdService.V2PShowResult>(delegate(IObserver<AdService.V2PShowResult> subscriber)
			{
				// Waits for the first VIDEOBEGAN or DISPLAYEDINTER, then for the first
				// HIDDENINTER. Last emits only after both have arrived, so the only value produced
				// is Finished. The subscription is made before ShowInterstitial so that these
				// events are not missed.
				IDisposable result = this.AppLovinEvents.Where((string e) => e == "VIDEOBEGAN" || e == "DISPLAYEDINTER").Take(1).Concat(this.AppLovinEvents.Where((string e) => e == "HIDDENINTER").Take(1)).Last<string>().Select((string _) => AdService.V2PShowResult.Finished).Subscribe(delegate(AdService.V2PShowResult res)
				{
					subscriber.OnNext(res);
					subscriber.OnCompleted();
				}).AddTo(this.root);
				AppLovin.ShowInterstitial();
				// Kept so that the next Show call can dispose it.
				return this.adBeingShown = result;
			});
		}
		return Observable.Return<AdService.V2PShowResult>(AdService.V2PShowResult.Failed);
	}
}
