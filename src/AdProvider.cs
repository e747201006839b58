using System;
using UniRx;

/// <summary>
/// One ad network as AdService drives it: Init once when the network has weight, TryToCache to
/// preload, AdsReady for readiness, and Show for one ad's result.
/// </summary>
public interface AdProvider
{
	ReactiveProperty<bool> AdsReady();

	AdNetwork GetId();

	void Init();

	void TryToCache();

	IObservable<AdService.V2PShowResult> Show();
}
