/*
 * Turns game events into found suitcases and turns an opened suitcase into applied rewards. Init
 * wires the streams: once the tutorial gate is passed, ad views, money collects and building
 * replacements each roll a chance to yield a suitcase, and each found suitcase is added through
 * GameService. The StartOpening* methods clear m_buildingsGotten, draw Suitcase items, apply them
 * with AddReward and publish the results on SuitcaseOpenings. Because applicableBuildings reads
 * m_buildingsGotten, a building drawn through the random draws is not drawn again within the same
 * opening.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UniRx;
using Zenject;

public class SuitcaseRunner {
  [Inject] private GameSettings gameSettings;
  [Inject] private PlayerData playerData;
  [Inject] private Economies economies;
  [Inject] private GameService gameService;
  [Inject] private AdService ads; 
  [Inject("Root")] private GameObject root; 
  [Inject] private UIState uiState;
  [Inject] private PlayerXpRunner xpRunner;
  [Inject] private RewardService rewardService;
  [Inject] private TutorialRunner tutorialRunner;
  public ReactiveProperty<bool> HasSuitcases;
  public ReactiveProperty<SuitcaseOpened> SuitcasesOpened = Observable.Never<SuitcaseOpened>().ToReactiveProperty<SuitcaseOpened>();
  public IObservable<SuitcaseSource> SuitcasesFound;
  public Subject<IEnumerable<RewardGiven>> SuitcaseOpenings = new Subject<IEnumerable<RewardGiven>>();
  public ReactiveProperty<BuildingRewardedSuitcase> BuildingUpgradeFound = Observable.Never<BuildingRewardedSuitcase>().ToReactiveProperty();
  public ReactiveProperty<BuildingRewardedSuitcase> NewBuildingFound = Observable.Never<BuildingRewardedSuitcase>().ToReactiveProperty();
  public ReactiveProperty<bool> ShowingSequence = new ReactiveProperty<bool>(false);
  /// <summary>
  /// Buildings already given during the current opening. It is cleared by each StartOpening* call
  /// and filled by the random draws.
  /// </summary>
  List<Building> m_buildingsGotten = new List<Building>();
  System.Random random = new System.Random();

  [PostInject] void Init() {
    HasSuitcases = playerData.UnopenedSuitcases.Select((count => count > 0)).ToReactiveProperty();
    // NextDouble returns a value in [0,1), so a chance of 0.25 lets about one collect in four
    // yield a suitcase.
    var suitcasesFromCollects = Observable.Merge(gameService.EconomyRunners.Values.Select(e => e.MoneyCollects.AsObservable()))
      .Where(_ => random.NextDouble() <= gameSettings.NormalSuitcaseChanceFromCollect)
      .Select(_ => SuitcaseSource.Collects);
    var suitcasesFromPrestiges = uiState.BuildingReplaced.Where(_ => random.NextDouble() <= gameSettings.NormalSuitcaseChanceFromPrestige)
      .Select(_ => SuitcaseSource.Prestiges);
    // Ad, collect and prestige sources are subscribed only after TutorialStep passes this index,
    // and Take(1) keeps that to one subscription. Share makes every subscriber see the same rolls
    // rather than rolling separately.
    var tutorialStep = economies.PlayerGoals.FindIndex(goal => goal.ID == "Build5");
    var found = playerData.TutorialStep.Where(step => step > tutorialStep).Take(1).SelectMany(_ => Observable.Merge(AdsWatched(), suitcasesFromCollects, suitcasesFromPrestiges)).Share();
    SuitcasesFound = Observable.Merge(tutorialRunner.TutorialSuitcaseFound.AsObservable(), found);
    // Each found suitcase, tutorial ones included, adds one unopened suitcase.
    SuitcasesFound.Subscribe(_ => gameService.AddSuitcase(1)).AddTo(root);
    SuitcasesOpened.Subscribe(_ => playerData.LifetimeSuitcases.Value += 1).AddTo(root);
  }

  IObservable<SuitcaseSource> AdsWatched() {
    // When AdResults already holds a finished ad, AdsWatched replays it first, and that replay is
    // skipped before the chance is rolled.
    return ads.AdsWatched.Skip(ads.AdResults.Value != null && ads.AdResults.Value.result == AdService.V2PShowResult.Finished ? 1 : 0)
      .Where(_ => random.NextDouble() <= gameSettings.NormalSuitcaseChanceFromAd)
      .Select(_ => SuitcaseSource.Ads);
  }

  public Suitcase RandomSuitcase() {
    // Rewards the current city cannot use are filtered out before AllotObject draws one. A drawn
    // building reward records its building so later draws in this opening skip it.
    var rewards = economies.SuitCaseChances.Where(wo => isApplicableToCurrentCity(wo.value));
    var suitcase = RewardToSuitcase(rewards.AllotObject());
    if (suitcase.Reward.isBuildingReward()) m_buildingsGotten.Add(suitcase.BuildingState.Building);
    return suitcase;
  }

  public Suitcase RandomRareSuitcase() {
    Suitcase suitcase = null;
    var rewards = economies.SuitCaseChances.Where(c => c.value.isRare()).Where(wo => isApplicableToCurrentCity(wo.value));
    // Returns null when no rare reward applies; the bought sequences check for null before adding
    // the result.
    if (rewards != null && rewards.Count() > 0) {
      suitcase = RewardToSuitcase(rewards.AllotObject());
      if (suitcase.Reward.isBuildingReward()) m_buildingsGotten.Add(suitcase.BuildingState.Building);
    }
    return suitcase;
  }

  public Suitcase RandomLegendarySuitcase() {
   Suitcase suitcase = null;
    var rewards =  economies.SuitCaseChances.Where(c => c.value.isLegendary()).Where(wo => isApplicableToCurrentCity(wo.value));
    if (rewards != null && rewards.Count() > 0) {
      suitcase = RewardToSuitcase(rewards.AllotObject());
      if (suitcase.Reward.isBuildingReward()) m_buildingsGotten.Add(suitcase.BuildingState.Building);
    }
    return suitcase;
  }

  public void StartOpeningSequenceTutorial() {
    m_buildingsGotten.Clear();
    // Found and tutorial openings consume an unopened suitcase; bought openings do not.
    playerData.UnopenedSuitcases.Value -= 1;
    SuitcasesOpened.Value = new SuitcaseOpened("Normal", "Found");
    StartOpeningSequence(TutorialSuitcases());
    xpRunner.XpCollects.OnNext(new PlayerXpCollect(PlayerXpSource.SuitcaseOpened));
  }

  public void StartOpeningSequenceNormal() {
    m_buildingsGotten.Clear();
    playerData.UnopenedSuitcases.Value -= 1;
    SuitcasesOpened.Value = new SuitcaseOpened("Normal", "Found");
    StartOpeningSequence(RandomSuitcases(gameSettings.NormalSuitcaseItemCount));
    xpRunner.XpCollects.OnNext(new PlayerXpCollect(PlayerXpSource.SuitcaseOpened));
  }

  public void StartOpeningBoughtNormalSequence() {
    m_buildingsGotten.Clear();
    SuitcasesOpened.Value = new SuitcaseOpened("Normal", "Coins");
    StartOpeningSequence(RandomSuitcases(gameSettings.NormalSuitcaseItemCount));
    xpRunner.XpCollects.OnNext(new PlayerXpCollect(PlayerXpSource.SuitcasePurchaseCoins));
  }

  public void StartOpeningBoughtSilverSequence() {
    m_buildingsGotten.Clear();
    SuitcasesOpened.Value = new SuitcaseOpened("Silver", "Gems");
    var rares = new List<Suitcase>();
    var rare = RandomRareSuitcase();
    if (rare != null) rares.Add(rare);
    // The rare takes the place of one normal item: with an item count of 5 and a rare found, 4
    // normals are drawn. RandomSuitcases is lazy, so these normals are drawn during
    // StartOpeningSequence's ToList, after the rare's building is recorded.
    var normals = RandomSuitcases(gameSettings.SilverSuitcaseItemCount - rares.Count());
    StartOpeningSequence(normals.Concat(rares));
    xpRunner.XpCollects.OnNext(new PlayerXpCollect(PlayerXpSource.SuitcasePurchaseGems));
  }

  public void StartOpeningBoughtGoldenSequence() {
    m_buildingsGotten.Clear();
    SuitcasesOpened.Value = new SuitcaseOpened("Gold", "Gems");
    var rareAndLegendaries = new List<Suitcase>();
    // The legendary is drawn first, so the rare draw already skips the legendary's building. With
    // an item count of 6 and both found, 4 normals follow.
    var legendary = RandomLegendarySuitcase();
    var rare = RandomRareSuitcase();
    if (rare != null) rareAndLegendaries.Add(rare);
    if (legendary != null) rareAndLegendaries.Add(legendary);
    var normals = RandomSuitcases(gameSettings.GoldSuitcaseItemCount - rareAndLegendaries.Count());
    StartOpeningSequence(normals.Concat(rareAndLegendaries));
    xpRunner.XpCollects.OnNext(new PlayerXpCollect(PlayerXpSource.SuitcasePurchaseGems));
  }

  public IEnumerable<Suitcase> RandomSuitcases(int count) {
    // Each enumeration draws anew; StartOpeningSequence enumerates the result once through ToList.
    return Enumerable.Range(0, count).Select(_ => RandomSuitcase());
  }

  public IEnumerable<Suitcase> TutorialSuitcases() {
    var blueprintReward = new Reward {Type = RewardType.FirstBlueprintRare, Amount = 1};
    var gemsReward = new Reward {Type = RewardType.addToGems, Amount = 3};
    var cashReward = new Reward {Type = RewardType.multiplyCoins, Amount = 2};
    BuildingState building1 = null;
    // Takes the first eligible building. If there is none, the blueprint slot becomes a second
    // 3-gem reward and its BuildingState stays null.
    var bps = applicableBuildings(blueprintReward).ToArray();
    if (bps.Length > 0) {
      building1 = bps[0];
    } else {
      blueprintReward = new Reward{Type = RewardType.addToGems, Amount = 3};
    }
    return new Suitcase[] {
      new Suitcase { BuildingState = building1, Reward = blueprintReward },
      new Suitcase { BuildingState = null, Reward = gemsReward },
      new Suitcase { BuildingState = null, Reward = cashReward },
    };
  }

  public void StartOpeningSequence(IEnumerable<Suitcase> scs) {
    var suitcases = scs.ToList();
    // Every reward is applied before SuitcaseOpenings fires, so listeners receive results that are
    // already applied.
    var result = suitcases.Select(s => AddReward(s)).ToList();
    SuitcaseOpenings.OnNext(result);
  }

  public RewardGiven AddReward(Suitcase suitcase) {
    if (suitcase.Reward.isBuildingReward()) {
      // The level is raised in place; level 3 with an amount of 2 gives Before 3 and After 5.
      var before = suitcase.BuildingState.Level.Value;
      suitcase.BuildingState.Level.Value += suitcase.Reward.Amount();
      var after = suitcase.BuildingState.Level.Value;
      return new BuildingRewardedSuitcase {
        BuildingState = suitcase.BuildingState,
        Reward = suitcase.Reward,
        Before = before,
        After = after,
      };
    } else {
      // Non-building rewards go to RewardService, tagged as suitcase income.
      return rewardService.AddResourceReward(suitcase.Reward, IncomeType.SUITCASE);
    }
  }

  public bool isApplicableToCurrentCity(Reward reward) {
    // Non-building rewards always apply; a building reward needs at least one qualifying building.
    return !reward.isBuildingReward() || applicableBuildings(reward).Count() > 0;
  }

  public IEnumerable<BuildingState> applicableBuildings(Reward reward) {
    // A building qualifies when its category matches an active city slot, it has not been given in
    // this opening, and reward.isApplicable accepts it.
    var availableCategories = playerData.CityState.Where(ls => ls.Active.Value).Select(ls => ls.Building.Value.category).ToSet();
    return playerData.BuildingStates.Where(bs => !m_buildingsGotten.Contains(bs.Building)).Where(bs => availableCategories.Contains(bs.Building.category)).Where(reward.isApplicable);
  }

  public Suitcase RewardToSuitcase(Reward reward) {
    BuildingState buildingState = null;
    if (reward.isBuildingReward()) {
      // Picks uniformly among buildings that qualify at this moment, so earlier draws in the
      // opening are already excluded.
      var buildings = applicableBuildings(reward).ToArray();
      buildingState = buildings[random.Next(0, buildings.Length)];
    }
    return new Suitcase{
      BuildingState = buildingState,
      Reward = reward,
    };
  }
}
