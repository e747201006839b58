/*
 * Drives a lot's upgrade button. Subclasses supply the price, level, milestone and
 * lifetime-upgrade sources in bindPriceAndLevel, and bindSubscriptions then wires these sources to
 * texts, the slider, the button's interactable state and the object's visibility. Holding the
 * button buys levels with gold in amounts shaped by PlantingCurve and raises the audio pitch while
 * held. Each newly acquired milestone posts a localized notification and emits particles. All
 * subscriptions end with this component through AddTo.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Big;
using UnityEngine;
using UnityEngine.UI;
using UniRx;
using Zenject;

public abstract class PlantingManager : LotSpecificManager
{
  [Inject]
  protected PlayerData player;

  [Inject]
  UIState uiState;

  [Inject]
  LocalizationService loc;

  public Text CurrentLevelText;
  public Slider LevelSlider;
  public Text CurrentPriceText;
  public Text CurrentMilestoneLevelText;
  public Button AddButton;
  public AnimationCurve PlantingCurve = AnimationCurve.Linear(0, 5, 10, 1000);
  public ParticleSystem Particles;
  protected ReactiveProperty<BigDouble> Price;
  protected LongReactiveProperty Level;
  protected IntReactiveProperty LifetimeUpgrade;
  protected IObservable<IEnumerable<MilestoneLevel>> Milestones;
  protected IObservable<IEnumerable<MilestoneLevel>> AquiredMilestones;


  protected override void bindSubscriptions()
  {
    // Must run first, because every binding after it reads the fields it assigns.
    bindPriceAndLevel();
    bindCurrentPrice();
    bindCurrentLevel();
    bindCurrentMilestoneLevel();
    bindAction();
    bindVisibility();
    bindEnabled();
    bindSlider();
    bindMilestoneNotification();
  }

  /// <summary>
  /// Must assign Price, Level, Milestones, AquiredMilestones and LifetimeUpgrade, because the
  /// bindings dereference all of them.
  /// </summary>
  protected abstract void bindPriceAndLevel();

  protected void bindMilestoneNotification()
  {
    // Skip(1) drops the first emission, so only later changes notify. Empty lists are filtered
    // out, and only the last milestone in a list is announced.
    AquiredMilestones.Skip(1)
                     .Where(m => !(m.FirstOrDefault() == null))
                     .Select(all => all.Last())
                     .Select(m => LocalizeBoosterNofit(m.booster))
                     .Subscribe((message) =>
                     {
                       uiState.Notifications.OnNext(message);
                       Particles.Emit(10);
                     })
                     .AddTo(this);
  }

  private string LocalizeBoosterNofit(Booster b)
  {
    // cutTime multipliers are shown scaled by 100, so 0.25 becomes 25. Any other booster type
    // throws.
    if (b.Type == BoosterType.boostIncome)
      return loc.Text("Notification.Construct.Milestone", b.Multiplier);
    if (b.Type == BoosterType.cutTime)
      return loc.Text("Notification.Power.Milestone", b.Multiplier * 100);
    throw new SystemException("Don't know loc key for  " + b.Type);
  }

  protected void bindCurrentLevel()
  {
    Level.SubscribeToText(CurrentLevelText).AddTo(this);
  }

  protected void bindCurrentMilestoneLevel()
  {
    // Shows how many milestones have been acquired, not their levels.
    AquiredMilestones.Select(aq => aq.Count()).SubscribeToText(CurrentMilestoneLevelText).AddTo(this);
  }

  protected void bindCurrentPrice()
  {
    Price
    .Select(p => BigString.ToString(p))
    .SubscribeToText(CurrentPriceText)
    .AddTo(this);
  }

  protected void bindAction()
  {
    // Amounts come from hold events shaped by PlantingCurve, a linear curve that runs from 5 at
    // time 0 to 1000 at time 10.
    var events = gameObject.GetComponent<Button>().OnButtonHeldEventsAsObservable(f => f.AnimationCurveObservable(PlantingCurve));

    events.Where(e => e.isDownOrHold())
          .Select(e => e.Amount)
          .Select(amount => amount * Price.Value > player.Money.Value ? 1 : amount)
          .Subscribe(amount =>
          {
            gameService.BuyWithGold(amount * Price.Value, () =>
            {
              // Level and lifetime upgrades rise only inside the callback passed to BuyWithGold.
              Level.Value += amount;
              LifetimeUpgrade.Value += (int)amount;
            }
            );
          })
          .AddTo(this);

    // Each Hold event raises the planting pitch by 0.05. An Up event ends the run and emits 0 to
    // reset the pitch, and Repeat then starts a fresh count from 0.
    float increment = .05f;

    events.Where(h => h.Type == ButtonHoldType.Hold)
          .Scan(0f, (a, b) => a + increment)
          .TakeUntil(events.Where(end => end.Type == ButtonHoldType.Up))
          .Concat(Observable.Return(0f))
          .Repeat()
          .Select(p => new AudioEvent("pitch_planting", p))
          .Subscribe(e => AudioController.Instance.QueueEvent(e))
          .AddTo(this);

  }

  protected void bindVisibility()
  {
    // The whole object stays hidden until at least one level is owned.
    Level.Select(l => l > 0)
         .SubscribeToActive(this.gameObject)
         .AddTo(this);
  }

  protected void bindEnabled()
  {
    // The button is interactable while money covers one unit at the current price;
    // DistinctUntilChanged suppresses repeated identical states.
    player.Money.CombineLatest(Price, (m, p) => m >= p)
              .DistinctUntilChanged()
              .SubscribeToInteractable(AddButton)
              .AddTo(this);
  }

  protected void bindSlider()
  {
    Level.CombineLatest(Milestones, (l, m) =>
    {
      var next = m.next(l);
      // With no next milestone, the upper bound is twice the current level.
      long upper = next == null ? 2 * l : next.level;

      var prev = m.previous(l);
      long lower = prev == null ? 0 : prev.level;

      // Gives progress between two milestones. For example, level 30 between milestones 25 and 50
      // gives 0.2.
      return (l - lower) / (float)(upper - lower);
    })
         .Subscribe(v => LevelSlider.value = v)
         .AddTo(this);
  }
}
