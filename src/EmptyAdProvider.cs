/*
 * Ad provider that always reports ads as ready and reports its network as AdColony. Show finishes
 * at once without showing anything, and Init and TryToCache do nothing.
 */
using System;
using UniRx;

public class EmptyAdProvider : AdProvider
{    
    ReactiveProperty<bool> adReady = new ReactiveProperty<bool>(true);
   
    public EmptyAdProvider()
    {
    }
    
    public ReactiveProperty<bool> AdsReady() => adReady;

    public AdNetwork GetId() => AdNetwork.AdColony;

    public IObservable<AdService.V2PShowResult> Show()
        => Observable.Return(AdService.V2PShowResult.Finished);

    public void Init()
    {
    }

    public void TryToCache()
    {
    }
}
