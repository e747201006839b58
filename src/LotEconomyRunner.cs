/*
 * Runs the economy of one building lot. It finds the lot's saved state by spot id, derives prices,
 * milestone multipliers, cycle length and per-round profit from it as reactive streams, and moves
 * profit into the lot's accumulated total as production rounds finish. Initialize must run before
 * any other member is used, because it builds every stream; the bind methods it calls at the end
 * subscribe to those streams and write back into myState.Started and AccumulatedProfit. A positive
 * Started tick count marks a running round, and zero or below means no round runs. Per-frame
 * polling, time away and time skips all credit finished rounds, then restart or stop the cycle
 * depending on Automated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Big;
using UnityEngine;
using UniRx;
using Zenject;

public class LotEconomyRunner : IInitializable {

    /// <summary>
    /// Shortest production cycle in seconds. Dividing it by an economy's base production time gives
    /// the lowest time multiplier allowed; for a base time of 2 seconds that floor is 0.025.
    /// </summary>
    public const float MinimumCycleLength = 0.05f;

    [Inject("Root")]
    GameObject root;
    [Inject]
    PlayerData player;
    [Inject]
    PlayerUpgrades upgrades;
    [Inject]
    GameSettings settings;
    [Inject]
    Economies economies;
    [Inject]
    GameService game;
    [Inject]
    TimeService timeService;
    [Inject]
    CarnivalRunner carnival;
    [Inject]
    TaxbreakRunner taxbreakRunner;
    [Inject]
    BlueprintLevels blueprintLevels;
    [Inject] 
    FacebookService facebook;
    public LotState myState;

    public ReactiveProperty<BuildingEconomy> Economy;

    public ReadOnlyReactiveProperty<BuildingState> BuildingState;

    public IObservable<IEnumerable<MilestoneLevel>> ConstructionMilestones;
    public IObservable<IEnumerable<MilestoneLevel>> PowerMilestones;
    public IObservable<IEnumerable<MilestoneLevel>> AquiredConstructionMilestones;
    public IObservable<IEnumerable<MilestoneLevel>> AquiredPowerMilestones;
    public ReadOnlyReactiveProperty<long> PowerRequirement;

    public IObservable<bool> PowerShortage;

    public IObservable<bool> hasProfits;
    /// <summary>
    /// Emits the amount taken by collectProfits; bindCollecting listens to it to restart manual
    /// lots.
    /// </summary>
    public Subject<BigDouble> MoneyCollects = new Subject<BigDouble>();

    public ReactiveProperty<long> timeLeft;
    public ReactiveProperty<long> fullRoundLength;
    public IObservable<long> roundReadies;
    public ReactiveProperty<BigDouble> currentRoundProfit;
    public ReadOnlyReactiveProperty<int> currentVisualLevel;

    public ReactiveProperty<BigDouble> CurrentConstructionPrice;
    public ReactiveProperty<BigDouble> CurrentPowerPrice;

    public IObservable<float> ConstructionMilestoneProfitMultiplier;
    IObservable<float> UnCutTimeMultiplier;
    public IObservable<float> TimeMultiplier;
    public IObservable<float> CutTimeProfitMultiplier;
    public IObservable<float> PowerMilestoneTimeMultiplier;
    public IObservable<float> SuitcaseMultiplier;
    public ReactiveProperty<BigDouble> EarnedPrestigePoints;
    public ReadOnlyReactiveProperty<BigDouble> EarnigsPerSecond;
    public ReadOnlyReactiveProperty<BigDouble> ConstructUnlockPrice;
    public ReadOnlyReactiveProperty<BigDouble> PowerUnlockPrice;

    public ReadOnlyReactiveProperty<MilestoneLevel> LatestConstructionMilestone;
    public ReadOnlyReactiveProperty<int> NumAcquiredConstructionMilestone;
    public ReadOnlyReactiveProperty<int> NumAcquiredPowerMilestone;
    public ReadOnlyReactiveProperty<bool> Automated;

    IObservable<float> MinimumCycleTimeMultiplier;
    public BuildingSpot Spot;

    /// <summary>
    /// Only the spot is stored here, because injected fields are filled after construction and
    /// Initialize reads them.
    /// </summary>
    public LotEconomyRunner(BuildingSpot spot) {
        Spot = spot;
    }

    public void Initialize() {
        myState = player.CityState.Find(s => s.BlockSpot == Spot.id);
        // Follows the lot's building: each building change looks up the economy with the same
        // economyID.
        Economy = myState.Building.Select(b => b.economyID).Select(id => economies.BuildingEconomies.Find(b => b.economyID == id)).ToReactiveProperty();
        BuildingState = myState.Building.Select(b => player.BuildingStates.First(bs => bs.Building == b)).ToReadOnlyReactiveProperty();
        ConstructionMilestones = Economy.Select(e => economies.ConstructionMilestones[e.economyID]);
        PowerMilestones = Economy.Select(e => economies.PowerMilestones[e.economyID]);
        hasProfits = myState.AccumulatedProfit.Select(p => p > 0).DistinctUntilChanged();
        // Unlock prices are the economy's flat cost scaled by the lot's multiplier, while the
        // current prices grow geometrically with level through constructionPrice and powerPrice.
        ConstructUnlockPrice = myState.UpgradeCostMultiplier.CombineLatest(Economy, (multiplier, economy) => multiplier * economy.structureCost).ToReadOnlyReactiveProperty();
        CurrentConstructionPrice = myState.ConstructionLevel.CombineLatest(Economy, myState.UpgradeCostMultiplier, (l, e, multiplier) => constructionPrice(e, multiplier, l)).Select(m=>m.RoundSmall()).ToReactiveProperty();
        PowerUnlockPrice = myState.UpgradeCostMultiplier.CombineLatest(Economy, (multiplier, economy) => multiplier * economy.powerUnlockCost).ToReadOnlyReactiveProperty();
        CurrentPowerPrice = myState.PowerLevel.CombineLatest(Economy, myState.UpgradeCostMultiplier, (l, e, multiplier) => powerPrice(e, multiplier, l)).Select(m => m.RoundSmall()).ToReactiveProperty();

        AquiredConstructionMilestones = acquiredMilestones(myState.ConstructionLevel, ConstructionMilestones);
        LatestConstructionMilestone = AquiredConstructionMilestones.Select(ms => ms.LastOr(() => MilestoneLevel.ZERO_LEVEL)).ToReadOnlyReactiveProperty();

        AquiredPowerMilestones = acquiredMilestones(myState.PowerLevel, PowerMilestones);
        // The power level the lot needs, derived from the latest construction milestone; a
        // shortage means the current power level is below it, and a shortage also turns off
        // Automated below.
        PowerRequirement = LatestConstructionMilestone.Select(ms => powerRequirementLevel(ms)).ToReadOnlyReactiveProperty();
        PowerShortage = PowerRequirement.CombineLatest(myState.PowerLevel, (req, current) => req > current).DistinctUntilChanged();

        Automated = myState.Automated.And(PowerShortage.Select(s => !s)).ToReadOnlyReactiveProperty();

        ConstructionMilestoneProfitMultiplier = acquiredMultiplier(AquiredConstructionMilestones, BoosterType.profit);
        NumAcquiredConstructionMilestone = NumAcquiredMilestones(AquiredConstructionMilestones).ToReadOnlyReactiveProperty();
        NumAcquiredPowerMilestone = NumAcquiredMilestones(AquiredPowerMilestones).ToReadOnlyReactiveProperty();
        PowerMilestoneTimeMultiplier = acquiredMultiplier(AquiredPowerMilestones, BoosterType.cutTime);
        // Worked example with a base time of 1 second: ProductionTimeMultiplier 0.5 and power
        // milestones 0.5 give an uncut 0.25 against a floor of 0.05, so TimeMultiplier is 0.25 and
        // profit is not cut. With an uncut 0.01, TimeMultiplier clamps to 0.05 and
        // CutTimeProfitMultiplier becomes 0.05 / 0.01 = 5, so speed beyond the floor is paid as
        // extra profit per round.
        MinimumCycleTimeMultiplier = Economy.Select(e => MinimumCycleLength / e.baseProductionTime);
        UnCutTimeMultiplier = upgrades.ProductionTimeMultiplier.CombineLatest(PowerMilestoneTimeMultiplier, (a, b) => a * b);
        TimeMultiplier = UnCutTimeMultiplier.CombineLatest(MinimumCycleTimeMultiplier, (multiplier, min) => Mathf.Max(multiplier, min));
        CutTimeProfitMultiplier = UnCutTimeMultiplier.CombineLatest(MinimumCycleTimeMultiplier, (multiplier, min) => Mathf.Max(1, min / multiplier));
        // Switch drops the old building's level stream when the building changes, so only the
        // current building's blueprint level counts.
        SuitcaseMultiplier = this.BuildingState.Select(bs => bs.Level.AsObservable()).Switch().Select(level => blueprintLevels.CurrentLevel(level).ProfitMultiplier);

        // Round length in ticks, truncated to long: TimeMultiplier 0.25 and a base time of 2
        // seconds give half a second's worth of ticks.
        fullRoundLength = TimeMultiplier.CombineLatest(Economy, (m, e) => m * e.baseProductionTime * Utils.TicksInOneSec).Select(f => (long) f).ToReactiveProperty();

        currentVisualLevel = this.BuildingState.Select(state => state.Level.Select(lvl => blueprintLevels.CurrentLevel(lvl).CurrentVisualLevel())).Switch().DistinctUntilChanged().ToReadOnlyReactiveProperty();

        // Construction level times base profit, then times each multiplier in turn; nothing is
        // emitted until every source has produced a value, and any later change to one source
        // recomputes the product.
        currentRoundProfit = myState.ConstructionLevel.CombineLatest(Economy.Select(e=>e.baseProfitFromConstruct), (a, b) => a * b)
            .CombineLatest(ConstructionMilestoneProfitMultiplier, (a, b) => a * b)
            .CombineLatest(upgrades.ProfitMultiplier, (a, b) => a * b)
            .CombineLatest(taxbreakRunner.TaxbreakProfitMultiplier, (a, b) => a *b)
            .CombineLatest(upgrades.CurrentLoveMultiplier, (a, b) => a * b)
            .CombineLatest(CutTimeProfitMultiplier, (a, b) => a *b)
            .CombineLatest(SuitcaseMultiplier, (a,b)=> a * b)
            .CombineLatest(player.CityGlobalMultiplier, (a, b) => a *b)
            .CombineLatest(facebook.CurrentProfitBonus, (a, b) => a * b)
            .Select(m=>m.RoundSmall()).ToReactiveProperty();
        
        // Profit per tick of a round, scaled to seconds; an inactive lot reports zero, and Switch
        // drops the profit stream when Active turns false.
        EarnigsPerSecond = myState.Active.Select(active => {
                if(active)
                    return currentRoundProfit.CombineLatest(fullRoundLength, (profit, length) => profit / length);
                else
                    return Observable.Return(BigDouble.zero);
            })
            .Switch()
            .Select(t => t*Utils.TicksInOneSec)
            .ToReadOnlyReactiveProperty();

        // Earnings from time away arrive as seconds spent under a taxbreak and are converted to
        // ticks. Skip(1) drops the replayed value, so they wait for TaxbreakRunner's own count.
        taxbreakRunner.LastSecsAwayWithTaxBreak.Skip(1).Select(secsWithTaxbreak => secsWithTaxbreak * Utils.TicksInOneSec).Subscribe(ticks => advanceIdle((long) ticks)).AddTo(root);

        // bindTimeLeft must run first, since it creates timeLeft and roundReadies;
        // bindStartingOfCycleInitial may start a round at once.
        bindTimeLeft();
        bindStartingOfCycleInitial();
        bindCollecting();

        EarnedPrestigePoints = myState.GenerationEarnings.Select(e => calculateNewPrestigePoints(e)).ToReactiveProperty();
    }

    /// <summary>
    /// Reads Economy and UpgradeCostMultiplier by their current values rather than as stream
    /// inputs. It scales the milestone's construction price by its requirement multiplier and scans
    /// power levels upward from 1, returning the first whose price is higher; a price below 0.1
    /// needs no power.
    /// </summary>
    long powerRequirementLevel(MilestoneLevel constructionMilestone) {
        var constructPrice = constructionMilestone.requirementMultiplier * constructionPrice(Economy.Value, myState.UpgradeCostMultiplier.Value, constructionMilestone.level);

        if(constructPrice < 0.1)
            return 0;
        else {
            long i = 1;
            while(true) {
                var powerPriceAtLevel = powerPrice(Economy.Value, myState.UpgradeCostMultiplier.Value, i);
                if(powerPriceAtLevel > constructPrice)
                    return i;
                i += 1;
            }
        }
    }

    /// <summary>
    /// Example: initial cost 10, multiplier 1, cost multiplier 1.1 and level 2 give 10 × 1.21 =
    /// 12.1.
    /// </summary>
    BigDouble constructionPrice(BuildingEconomy e, BigDouble multiplier, long level) => 
        e.constructInitialCost * multiplier * BigDouble.Pow(e.constructCostMultiplier, level);
    
    BigDouble powerPrice(BuildingEconomy e, BigDouble multiplier, long level) => 
        e.powerInitialCost * multiplier * BigDouble.Pow(e.powerCostMultiplier, level);

    public void TimeSkip(long ticks) {
        // The whole skip counts as taxbreak time only if the taxbreak timer is running now.
        long ticksAwayWithTaxbreak = player.TaxbreakTimer.Value > 0 ? ticks : 0;
        // The skip adds to the part of the current cycle already done, as time away does.
        var timeAway = timeService.NowTicks() - myState.Started.Value + ticks;
        myState.AccumulatedProfit.Value += calculateIdleProfits(ticksAwayWithTaxbreak, timeAway);
        updateReadyRound(timeAway);
    }

    /// <summary>
    /// Previews profit up to a given foreground time without changing the lot's state.
    /// </summary>
    public BigDouble calculateFutureProfits(long ticksAwayWithTaxbreak, long appComesForegroundTimeTicks) {
        long timeAway = appComesForegroundTimeTicks - myState.Started.Value;
        return calculateIdleProfits(ticksAwayWithTaxbreak, timeAway);
    }

    /// <summary>
    /// Called for time away reported by the taxbreak subscription; it credits profit and then moves
    /// the round start.
    /// </summary>
    void advanceIdle(long ticksAwayWithTaxbreak) {
        var timeAway = timeService.NowTicks() - myState.Started.Value;

        myState.AccumulatedProfit.Value += calculateIdleProfits(ticksAwayWithTaxbreak, timeAway);
        updateReadyRound(timeAway);
    }

    /// <summary>
    /// Example: round length 10 ticks, 35 ticks away on an automated lot gives 3 rounds; 20
    /// taxbreak ticks add min(3, 2) = 2 more rounds scaled by the taxbreak factor below, but only
    /// while no taxbreak event is on.
    /// </summary>
    BigDouble calculateIdleProfits(long ticksAwayWithTaxbreak, long timeAway) {
        BigDouble idleProfit = new BigDouble(0);

        var readyRounds = calculateReadyRounds(timeAway);

        if(readyRounds > 0) {
            idleProfit += readyRounds * currentRoundProfit.Value;
            
            if(ticksAwayWithTaxbreak > 0 && !taxbreakRunner.TaxbreakEventOn.Value) {
                // Both operands are long, so the division already drops the partial round before
                // FloorToInt. Only rounds that are ready count, so a manual lot gets at most one.
                var readyRoundsWithTaxbreak = Mathf.Min(readyRounds, Mathf.FloorToInt(ticksAwayWithTaxbreak / fullRoundLength.Value));
                // The extra factor is the taxbreak multiplier minus one, never below one.
                var idleProfitWithTaxbreak = readyRoundsWithTaxbreak * currentRoundProfit.Value * Math.Max(1, taxbreakRunner.TaxbreakProfitMultiplier.Value - 1);
                idleProfit += idleProfitWithTaxbreak;
            }
        }

        return idleProfit;
    }

    /// <summary>
    /// Keeps the leftover of a partial round. With 35 ticks away and 10-tick rounds, 3 rounds are
    /// done and 5 ticks remain, so an automated lot restarts at now minus 5; a manual lot's Started
    /// becomes 0 and waits for collection.
    /// </summary>
    void updateReadyRound(long timeAway) {
        int readyRounds = calculateReadyRounds(timeAway);
        if(readyRounds > 0) {
            var rest = timeAway - readyRounds * fullRoundLength.Value;
            myState.Started.Value = Automated.Value ? timeService.NowTicks() - rest : 0;
        }
    }

    int calculateReadyRounds(long timeAway) {
        // No running round means nothing is ready, so idle time and skips add no profit.
        if(myState.Started.Value <= 0) return 0;
        // Both operands are long, so the division floors before FloorToInt; a manual lot counts at
        // most one ready round.
        var ret = Mathf.FloorToInt(timeAway / fullRoundLength.Value);
        if(!Automated.Value) {
            ret = Mathf.Min(ret, 1);
        }
        return ret;
    }


    ReactiveProperty<float> acquiredMultiplier(IObservable<IEnumerable<MilestoneLevel>> acquiredMilestones, BoosterType type) {
        // Product of the boosters of the given type among the acquired milestones, or 1 when there
        // are none.
        return acquiredMilestones.Select(aq => aq.ofType(type).Select(l => l.booster.Multiplier).Aggregate(1f, (a, b) => a * b)).ToReactiveProperty();
    }

    ReactiveProperty<int> NumAcquiredMilestones(IObservable<IEnumerable<MilestoneLevel>> acquiredMilestones) {
        return acquiredMilestones.Select(aq => aq.Aggregate(0, (a, b) => a +=1)).ToReactiveProperty();
    }

    IObservable<IEnumerable<MilestoneLevel>> acquiredMilestones(IObservable<long> level, IObservable<IEnumerable<MilestoneLevel>> milestones) {
        // Emits only when the number of owned milestones changes, so level gains within the same
        // milestone bracket do not recompute multipliers.
        return level.CombineLatest(milestones, (currentLevel, m) => m.owned(currentLevel)).DistinctUntilChanged(l => l.Count());
    }

    void bindTimeLeft() {
        // Recomputed each frame: ticks until the current round ends, never below zero.
        var timeLeftObs = Observable.EveryUpdate().Select(a => Math.Max(0, myState.Started.Value + fullRoundLength.Value - timeService.NowTicks()));

        timeLeft = timeLeftObs.ToReactiveProperty();

        // Starts once at initialization and again on each resume, two frames later; each run ends
        // when the app pauses, so no round is detected as ready while paused.
        var polledTimeLeft = Observable.Return(true).Merge(Observable.EveryApplicationPause().Where(p => !p))
        .DelayFrame(2)
        .Select(_ => timeLeftObs.TakeUntil(Observable.EveryApplicationPause().Where(p => p == true)))
        .Switch();

        // Fires each frame while time is up and a round is running; the handlers below move
        // Started forward or to 0, which stops the repeat firing.
        var roundComesReady = polledTimeLeft.Where(tl => tl <= 0 && myState.Started.Value > 0).Select(_ => timeService.NowTicks());


        // Turning this into a read-only reactive property shares one polling subscription between
        // the two handlers below.
        roundReadies = roundComesReady
            .ToReadOnlyReactiveProperty();

        // Credits the finished round's profit; it is subscribed before the Started handler so the
        // credit is added before the round moves on.
        roundReadies.Select(readyTime => myState.AccumulatedProfit.Value + currentRoundProfit.Value).Subscribe(p => myState.AccumulatedProfit.Value = p).AddTo(root);
        // An automated lot restarts from the ready time; a manual lot sets 0 and waits to be
        // collected.
        roundReadies.Select(readyTime => Automated.Value ? readyTime : 0).Subscribe(started => myState.Started.Value = started).AddTo(root);

        // Starts a round whenever the lot becomes automated with no round running, for instance
        // when a power shortage ends.
        Automated.Where(a=>a && myState.Started.Value <= 0 ).Subscribe(_ => startRound()).AddTo(root);

    }

    void bindCollecting() {
        // Only manual lots restart on collection; automated lots restart themselves when a round
        // becomes ready.
        MoneyCollects.Where(_ => !Automated.Value).Subscribe(_ => startRound()).AddTo(root);
    }

    void bindStartingOfCycleInitial() {
        // Starts the first round when the lot becomes active with no round running and nothing
        // left to collect.
        myState.Active.Where(active => active && myState.Started.Value <= 0 && myState.AccumulatedProfit.Value <= 0)
            .Subscribe(a =>
                startRound())
            .AddTo(root);
    }

    public void startRound() => myState.Started.Value = timeService.NowTicks();

    /// <summary>
    /// The total is cleared before emitting, so subscribers that start a round see an empty total.
    /// </summary>
    public void collectProfits() {
        var earned = myState.AccumulatedProfit.Value;
        myState.AccumulatedProfit.Value = 0;
        MoneyCollects.OnNext(earned);
    }

    /// <summary>
    /// Divides the generation earnings by a denominator built with BigDouble.create from the
    /// settings exponent, raises the result to the root setting, scales it by a fixed constant,
    /// rounds it with RoundSmall(200) and then adds the intersect.
    /// </summary>
    public BigDouble calculateNewPrestigePoints(BigDouble currentGenerationEarnings) {
        var a = currentGenerationEarnings;

        var b = BigDouble.create(1, settings.PrestigePointFormulaDenominatorExp);
        var c = settings.PrestigePointFormulaRoot;
        var d = settings.PrestigePointFormulaIntersect;
        var u = new BigDouble(1337);
    
        var ret = u*BigDouble.Pow(a / b, c);
        

        return ret.RoundSmall(200) + d;
    }

    public void UnlockLot() {
        // Unlocking sets the construction level to 1 and the building's blueprint level to at least
        // 1, keeping blueprints it already has.
        myState.ConstructionLevel.Value = 1;
        // The blueprint state belongs to the building type, shared through player.BuildingStates,
        // not to this lot.
        var state = player.BuildingStates.Find(bs => bs.Building == myState.Building.Value);
        state.Level.Value = Math.Max(1, state.Level.Value);
        ++player.LifetimeConstructed.Value;
    }
}
