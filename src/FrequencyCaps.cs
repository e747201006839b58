/*
 * Derives ad frequency caps for each placement from a tab-separated resource and turns them into
 * observables that report whether a placement may show an ad. parse builds tiers of cooldown and
 * cap size, keyed by lifetime minutes played. Init wires RangeChanges, which emits the starting
 * minute of the current tier on each session and again as each later tier begins.
 * placementEnabledByCapping combines that tier with today's watch count and the time since that
 * placement's last watch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zenject;
using UniRx;
using UnityEngine;

public class FrequencyCaps
{
    private const string FILE = "Ads/frequencies";

    [Inject] private BaseData baseData;
    [Inject("Root")] GameObject root;
    [Inject] private AdService Ads;
    [Inject] private SessionService sessionService;
    [Inject] private TimeService timeService;
    public IObservable<long> RangeChanges;
    private IObservable<bool> todaysAdsChanges;
    private IObservable<IEnumerable<AdPlacement>> placementsForCapping;
    /// <summary>
    /// Per placement, tiers are kept in file row order; CurrentCap and frequencyTriggers rely on
    /// startingMinute ascending.
    /// </summary>
    private Dictionary<AdPlacement, List<FrequencyCapOfStartingMinute>> capData;
    private IEnumerable<long> capStartMinutes;

    [PostInject]
    private void Init()
    {
        capData = parse();
        // Tier start minutes are taken from the first placement only, so every placement column is
        // expected to share the same rows; First needs at least one recognised placement column.
        capStartMinutes = capData.First().Value.Select(c => c.startingMinute);
        
        // Switch drops the pending tier timers of the previous session whenever a new session
        // number arrives.
        RangeChanges = baseData.SessionNumber.DelayFrame(1).Select(_ => (int)TimeSpan.FromTicks(sessionService.TicksPlayedInLifetime()).TotalMinutes)
        .Select(minutes => frequencyTriggers(minutes))
            .Switch();
        
        todaysAdsChanges = adWatchedChangesAndDailyResets();
        placementsForCapping = todaysAdsChanges.Select(_ => watchedAdsToday());
    }
    
    public static Dictionary<AdPlacement, List<FrequencyCapOfStartingMinute>> parse() {
        var data = TSVParser.parser.parseResource(FILE);
        var dict = new Dictionary<AdPlacement, List<FrequencyCapOfStartingMinute>>();
		
		// Header names that don't parse as an AdPlacement are dropped; each kept column holds the
		// cooldown, and the next column holds the cap size.
		var placementRows = data.First().Select((name, i) => new { index = i, placement = parsePlacement(name) }).Where(p => p.placement != AdPlacement.none).ToList();
		
		placementRows.ForEach(p => {
			// Rows after the first two are tiers: column 0 is the starting minute (default 0), the
			// cooldown is in whole minutes (default zero) and the cap size defaults to 100. A
			// repeated placement header overwrites the earlier column's tiers.
			var placementCaps = data.Skip(2).Select(row => new FrequencyCapOfStartingMinute(
				_startingMinute: row.asLong(0, _ => 0),
				_frequencyCap: new FrequencyCap(
					_coolDown: row.asCustom(p.index, v => TimeSpan.FromMinutes(long.Parse(v)), _ => TimeSpan.FromSeconds(0)),
					_capSize: row.asLong(p.index + 1, _ => 100)
				)
			)).ToList();
			dict[p.placement] = placementCaps;
		});
		
        return dict;
    }
    
    static AdPlacement parsePlacement(string placement) {
    	try { return (AdPlacement)Enum.Parse(typeof(AdPlacement), placement); }
    		catch (Exception) { return AdPlacement.none; }
    }
    
    private IObservable<long> frequencyTriggers(long startingMinutes)
    {
        // SkipWhile drops only leading non-positive delays. With tiers 0, 30, 60 and 40 minutes
        // played, the delays are -40, -10 and 20, so 40 is emitted now and 60 after 20 minutes.
        var laterTierStarts = 
        capStartMinutes.Select(m => m - startingMinutes)
            .SkipWhile(m => m <= 0)
            .Select(delayMinutes => TimeSpan.FromMinutes(delayMinutes))
            .Select(span => Observable.Return(startingMinutes + (long)span.TotalMinutes).Delay(span));
        
        return Observable.Concat(
                Observable.Return(startingMinutes), 
                Observable.Merge(laterTierStarts));
    }

    public IObservable<bool> adWatchedChangesAndDailyResets()
    {
        var nowDate = new DateTime(timeService.NowTicks());
        // Computed once per call: at 22:30 the first reset fires after 1:30, then the interval
        // adds one every 24 hours.
        var timeUntilReset = nowDate.Date.Add(TimeSpan.FromDays(1)).Subtract(nowDate);
        var adsWatchChanges = baseData.AdsWatched.ObserveCountChanged(true).Select(_ => true);
        var dailyTimerResets = Observable.Concat(
            Observable.Concat(Observable.Return(0L), 
                    Observable.Return(timeUntilReset.Ticks).Delay(timeUntilReset)),
            Observable.Interval(TimeSpan.FromDays(1))
        );
        return Observable.Merge(dailyTimerResets.Select(_ => true), adsWatchChanges);
    }

    private IEnumerable<AdPlacement> watchedAdsToday()
    {
        var nowDate = new DateTime(timeService.NowTicks());
        var startOfToday = nowDate.Date.Ticks;
        return baseData.AdsWatched.Where(h => h.time >= startOfToday).Select(h => h.placement);
    }

    public IObservable<bool> placementEnabledByCapping(AdPlacement placement)
    {
        // A batch with no watches of this placement today counts 0, as after the midnight reset.
        var relevantPlacements = placementsForCapping.Select(l => l.Where(p => p == placement));
        var countOfRelevantWatches = relevantPlacements.Select(watched => watched.Count());
        var currentCaps = RangeChanges.Select(t => CurrentCap(t, placement));
        var spareCapspace = countOfRelevantWatches
            .CombineLatest(currentCaps, (amount, cap) => amount < cap.capSize)
            .StartWith(true); //do not concat the above. concatting will also subscribe when the timer signals that the cap has worked off
        // With no watch of this placement, LastOrDefault gives DateTime.MinValue, so the cooldown
        // counts as long expired.
        var wasLastWatched = 
            baseData.AdsWatched.ObserveCountChanged(true)
            .Select(_ => 
                baseData.AdsWatched.Where(h => h.placement == placement).Select(h => new DateTime(h.time)).LastOrDefault())
            .Where(t => true);
        // Cooldown 5 minutes, last watch 10:00, now 10:02: emits false now and true at 10:05.
        // Switch cancels that pending true when a newer watch or tier arrives.
        var timerCompleteCapSpaces = currentCaps.CombineLatest(wasLastWatched, (caps, watched) =>
        {
            var canWatchAgainIn = watched.Add(caps.coolDown).Subtract(new DateTime(timeService.NowTicks()));
            var endOfWatchTimer = Observable.Return(canWatchAgainIn.TotalSeconds <= 0);
            return canWatchAgainIn.TotalSeconds <= 0 ? endOfWatchTimer : Observable.Concat(
                endOfWatchTimer, Observable.Return(true).Delay(canWatchAgainIn));
        }).Switch().StartWith(true);

        // True only while there is spare capacity and the cooldown has expired.
        return spareCapspace.CombineLatest(timerCompleteCapSpaces, (r, l) => r ? l : false)
            .DistinctUntilChanged();
    }


    public FrequencyCap CurrentCap(long minutesPlayed, AdPlacement placement)
    {
        // Returns the last tier that has started: with tiers 0, 30, 60 and 45 minutes played it
        // picks the 30 tier. The fallback gives the first tier when none has started, and a
        // placement absent from the file makes the indexer throw.
        return capData[placement].TakeWhile(p => p.startingMinute <= minutesPlayed).LastOr(() => capData[placement].First()).frequencyCap;
    }
}
