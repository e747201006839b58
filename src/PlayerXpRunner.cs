/*
 * Tracks player experience levels and grants experience. Level thresholds and per-source amounts
 * are parsed at injection; PlayerLevel, CurrentLevel, NextLevel and LevelProgress are then derived
 * from the player's experience stream. Events pushed into XpCollects are granted through the
 * reward service, but profit collections count only on every 40th event. Watched ads grant
 * experience as ad income.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UniRx;
using UnityEngine;
using Zenject;

public class PlayerXpRunner
{
  [Inject] private GameService Game;
  [Inject] private SuitcaseRunner Suitcases;
  [Inject] private AdService Ads;
  [Inject] private RewardService Rewards;

  public Subject<PlayerXpCollect> XpCollects = new Subject<PlayerXpCollect>();

  private List<PlayerXpLevel> Levels;
  public Dictionary<PlayerXpSource, int> XpSources;

  public ReactiveProperty<PlayerXpLevel> NextLevel;
  public ReactiveProperty<PlayerXpLevel> CurrentLevel;
  public ReactiveProperty<int> PlayerLevel;
  public IObservable<float> LevelProgress;


  [PostInject]
  protected void Init()
  {
    Levels = PlayerXPParser.parseLevels();
    XpSources = PlayerXPParser.ParseXPSources();

    // The level is the count of thresholds at or below the experience. For example, thresholds 0,
    // 100 and 250 with 120 experience give level 2.
    PlayerLevel = Game.Player.Experience
      .Select(xp => Levels.TakeWhile(xpLevel => xpLevel.level <= xp).ToArray().Length)
      .ToReactiveProperty();

    // Past the last threshold the last level stays the next one.
    NextLevel =  PlayerLevel.Select(lvl => Levels[Mathf.Min(lvl, Levels.Count - 1)]).ToReactiveProperty();
    // Indexes lvl - 1, so PlayerLevel must be at least 1; experience has to reach the first
    // threshold.
    CurrentLevel =  PlayerLevel.Select(lvl => Levels[lvl - 1]).ToReactiveProperty();
    LevelProgress = Game.Player.Experience.Select(exp =>
    {
      // Reads the current values of CurrentLevel and NextLevel at the moment each experience value
      // arrives.
      long min = CurrentLevel.Value.level;
      long max = NextLevel.Value.level;
      return (exp - min) / (max - min);
    });

    // Counts profit collections and lets through only every 40th, such as the 40th and 80th,
    // carrying that event's position and fly settings.
    var xpThatWillBeGiven = XpCollects
            .Where(xp => xp.Source == PlayerXpSource.ProfitsCollected)
            .Scan(new TMP<int, PlayerXpCollect>(0, new PlayerXpCollect()), (acc, value) => new TMP<int, PlayerXpCollect>(acc.Count + 1, value))
            .Where(xp => xp.Count % 40 == 0)
            .Select(xp => xp.Reward);

    xpThatWillBeGiven
      .Subscribe(xp => GiveXp(xp, IncomeType.GAMEPLAY))
      .AddTo(Game.root);

    // Every other source is granted at once.
    XpCollects
      .Where(xp => xp.Source != PlayerXpSource.ProfitsCollected)
      .Subscribe(xp => GiveXp(xp, IncomeType.GAMEPLAY))
      .AddTo(Game.root);

    Ads.AdsWatched
      .Subscribe(_ => GiveXp(new PlayerXpCollect(PlayerXpSource.AdWatched), IncomeType.ADS))
      .AddTo(Game.root);
  }

  private void GiveXp(PlayerXpCollect xp, IncomeType income)
  {
    Rewards.AddResourceReward(new Reward()
    {
      Type = RewardType.addToExp,
      Amount = XpSources[xp.Source]
    }, income);

    if (xp.Particle)
    {
      // Make exp fly to UI
      Observable.Range(0, 5)
                        .SelectMany(i => Observable.Timer(TimeSpan.FromSeconds(i * 0.1f)))
                        .Take(5)
                        .Subscribe(a => Game.UI.FlyingXp.OnNext(new FlyingCoin(xp.Pos, "Coinhit", 0, xp.Fly)))
                        .AddTo(Game.root);
    }
  }
}
