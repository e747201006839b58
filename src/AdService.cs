/*
 * Picks among ad providers using weight levels, tracks whether any active provider has an ad
 * ready, staggers preloading across providers, and publishes show results. Init wires everything
 * after injection: network weights, a level reset on each new session, provider initialisation,
 * the ordered provider list, AdReady, then preloading. ShowAd runs TryToShow and writes the
 * outcome to AdResults, which AdsWatched and AdsFailed filter. Starting an ad writes to AdStarted,
 * which triggers a save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ModestTree;
using UniRx;
using UnityEngine;
using Zenject;
using Random = UnityEngine.Random;

public class AdService
{
    [Inject] private SaveLoad saveLoad;
    [Inject("Root")] private GameObject root;
    [Inject] private List<AdProvider> providers;
    [Inject] private BaseData baseData;

    public ReactiveProperty<bool> AdReady;
    private ReadOnlyReactiveProperty<List<AdProvider>> CurrentProviders;
    /// <summary>
    /// Built from Observable.Never, so these hold no value until first assigned.
    /// </summary>
    public ReactiveProperty<AdWatched> AdStarted = Observable.Never<AdWatched>().ToReactiveProperty();
    public ReactiveProperty<AdWatched> AdResults = Observable.Never<AdWatched>().ToReactiveProperty();

    private WeightState<AdProvider> networkWeights;

    public enum V2PShowResult
    {
        Failed,
        Skipped,
        Finished
    }

    public IObservable<AdWatched> AdsWatched;

    public IObservable<AdWatched> AdsFailed;


    [PostInject]
    private void Init()
    {
        Debuggable.debug(this, "Initialising AdService");
        // Order matters: every later step reads networkWeights, and bindPreloading reads both
        // AdReady and CurrentProviders.
        bindNetworkWeights();
        bindSessionStartRestartsNetworkWeights();
        initializeEnabledProviders();

        bindCurrentProviders();

        bindAdReady();

        bindPreloading();

        AdsWatched = AdResults.Where(r => r.result == V2PShowResult.Finished);

        AdsFailed = AdResults.Where(r => r.result == V2PShowResult.Failed || r.result == V2PShowResult.Skipped);

        AdStarted.Subscribe(s => saveLoad.Save(baseData, "ads"));
    }

    private void initializeEnabledProviders()
    {
        // A provider counts as enabled if it has a positive weight at any level, and only those
        // get Init.
        var enabledIds = networkWeights.weights
            .SelectMany(l => l.Where(w => w.weight > 0))
            .Select(l => l.value.GetId())
            .Distinct();
        providers
            .Where(p => enabledIds.Contains(p.GetId()))
            .ToList()
            .ForEach(p => p.Init());
    }

    private void bindSessionStartRestartsNetworkWeights() =>
        baseData.SessionNumber.Subscribe( _ => networkWeights.currentIndex.Value = 0).AddTo(root);

    private void bindNetworkWeights()
    {
        // ToDictionary throws if two providers share an id. Weight entries naming an id with no
        // provider become null and are filtered out.
        var providersDict = providers.ToDictionary(p => p.GetId());
        var weights = NetworkWeights.parseLevels();


        networkWeights = new WeightState<AdProvider>
        {
            weights = weights.Select(cur =>
                    cur.Select(weighted => new WeightedObject<AdProvider>
                    {
                        weight = weighted.weight,
                        value = providersDict.ContainsKey(weighted.value) ? providersDict[weighted.value] : null
                    })
                        .Where(w => w.value != null).ToList())
                .ToArray()
        };
    }

    private void bindCurrentProviders()
    {
        // Recomputes the provider queue whenever the level index changes.
        CurrentProviders = networkWeights.currentIndex
            .Select(_ => networkWeights.CurrentWeights().AllotQueue())
            .ToReadOnlyReactiveProperty();
    }

    private void bindAdReady()
    {
        // True when any positive-weight provider at the current level is ready. The Aggregate is a
        // logical OR, so [false, true, false] gives true. Switch drops the old level's streams
        // when the index changes. CombineLatest waits until every provider has reported. The value
        // is published one frame late.
        AdReady = networkWeights.currentIndex
            .Select(i => networkWeights.CurrentWeights().Where(w => w.weight > 0).Select(w => w.value))
            .Select(activeProviders => activeProviders.Select(p => p.AdsReady().AsObservable()))
            .Select(readies => readies.CombineLatest().Select(readies2 => readies2.Aggregate(false, (a, b) => a ? a : b)))
            .Switch()
            .DistinctUntilChanged()
            .DelayFrame(1)
            .ToReactiveProperty();
    }

    private void bindPreloading()
    {
        var preloadWaitingPeriod = 7f;
        var preloadNotAvailableWaitingPeriod = 60f;
        // While no ad is ready, re-emits the current queue every 60 seconds to retry preloading,
        // and stops as soon as AdReady turns true.
        IObservable<List<AdProvider>> cantCacheProviders = AdReady
            .Where(r => !r)
            .Select(_ => Observable.Interval(TimeSpan.FromSeconds(preloadNotAvailableWaitingPeriod))
                .Select(i => CurrentProviders.Value)
                .TakeUntil(AdReady.Where(r => r))
            ).Switch();

        CurrentProviders.Merge(cantCacheProviders).Select(providers =>
                {
                    // Pairs each provider with those ahead of it and delays its preload by 7
                    // seconds per earlier provider, so the third waits 14 seconds. The delay is
                    // abandoned if it or an earlier provider becomes ready. Switch cancels pending
                    // preloads when a new queue arrives.
                    return providers.Select(p => Tuple.Create(p, providers.TakeWhile(pr => pr != p))).ToObservable()
                        .SelectMany(pair => Observable.Return(pair).Delay(
                            TimeSpan.FromSeconds(preloadWaitingPeriod  * pair.Item2.Count())).TakeUntil(previousOrMeGotReady(pair.Item1, pair.Item2)));
                }).Switch()
                .Subscribe(pair => { preload(pair.Item1); })
                .AddTo(root);
    }

    private IObservable<bool> previousOrMeGotReady(AdProvider provider, IEnumerable<AdProvider> previousProviders) =>
        previousProviders
            .Select(p => p.AdsReady().AsObservable())
            .ToObservable()
            .Merge()
            .Merge(provider.AdsReady())
            .Where(r => r);

    private void preload(AdProvider provider)
    {
        if (provider.AdsReady().Value)
            Debuggable.debug(this, $"Got inventory from {provider.GetId()}, not going to preload {provider.GetId()}");
        else
        {
            Debuggable.debug(this, $"Preloading for {provider.GetId()}");
            provider.TryToCache();
        }
    }


    public IObservable<AdResult> TryToShow(AdPlacement placement)
    {
        // Takes the first ready provider in queue order. If none is ready, it returns Failed with
        // AdNetwork.None, leaving the weights and AdStarted untouched.
        var provider = CurrentProviders.Value.FirstOrDefault(p => p.AdsReady().Value);
        if (provider == null)
            return Observable.Return(new AdResult {network = AdNetwork.None, result = V2PShowResult.Failed});

        // The weight state is told of the ad when it starts, before any result is known.
        networkWeights.AdWatched();
        AdStarted.Value = new AdWatched {network = provider.GetId(), placement = placement};
        return provider.Show().Select(result => new AdResult {network = provider.GetId(), result = result});
    }

    public void ShowAd(AdPlacement placement)
    {

        // The result reaches AdResults 0.1 seconds after the provider reports it.
        TryToShow(placement)
            .Delay(TimeSpan.FromSeconds(0.1))
            .Subscribe(result => AdResults.Value = new AdWatched
            {
                network = result.network, placement = placement, result = result.result
            })
            .AddTo(root);
    }
}
