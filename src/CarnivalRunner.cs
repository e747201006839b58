/*
 * Runs the timed carnival event as reactive streams built once after injection, with subscriptions
 * tied to the injected root object. CarnivalTimer drives everything. A positive value means the
 * event is on, a one-second interval counts it down, and a watched carnival ad or the tutorial
 * trigger refills it to CarnivalDuration. Each start resets coins, taps, gems, the multiplier and
 * the next milestone. It then counts money collects from every economy runner until the end,
 * comparing taps with milestone fractions of MaxTaps. Payout follows each end.
 */
using System;
using System.Linq;
using Big;
using UniRx;
using UnityEngine;
using Zenject;

public class CarnivalRunner
{
  [ Inject ]
  private PlayerData playerData;
  [ Inject( "Root" ) ]
  private GameObject root;
  [ Inject ]
  private UIState uiState;
  [ Inject ]
  private GameSettings gameSettings;
  [ Inject ]
  private AdService ads;
  [ Inject ]
  private GameService gameService;
  [ Inject ]
  private FrequencyCaps AdCaps;
  [ Inject ]
  private Economies economies;

  public ReactiveProperty< bool > CarnivalEventOn;
  public IObservable< bool > CarnivalStarts, CarnivalEnds;
  public ReadOnlyReactiveProperty< BigDouble > MoneyCollected;

  public IObservable< int > Taps;
  public FloatReactiveProperty CarnivalTimer = new FloatReactiveProperty( 0 );
  public ReactiveProperty< float > ProfitMultiplier;
  public ReactiveProperty< int > GemsClaimed;
  public ReactiveProperty< CarnivalBooster > NextMilestone;
  
  public IObservable< CarnivalBooster > MilestoneReached;
  public ReactiveProperty< long > MaxTaps;
  
  //trigger tutorial if no ad there
  public ReactiveProperty<bool> TutorialStartWhenAdNotReady = Observable.Never<bool>().ToReactiveProperty();

  private ReactiveProperty< BigDouble > coinsCollected = new ReactiveProperty< BigDouble >( 0 );
  public IObservable< bool > CarnivalAvailable;

  [ PostInject ]
  private void Init()
  {
    CarnivalTimer.Value = 0; 


    // The timer starts at 0, so this starts false. DistinctUntilChanged makes it emit only on
    // transitions, so per-second ticks don't re-fire starts.
    CarnivalEventOn = CarnivalTimer.Select( t => t > 0 ).DistinctUntilChanged().ToReactiveProperty();

    // Clamping at 0 means a timer of 0.4 drops to 0, which flips CarnivalEventOn to false and ends
    // the event.
    Observable.Interval( TimeSpan.FromSeconds( 1 ) ).Where( a => CarnivalEventOn.Value )
              .Select( a => Mathf.Max( 0f, CarnivalTimer.Value - 1f ) )
              .Subscribe( t => CarnivalTimer.Value = t ).AddTo( root );

    // right after a replay ad is watched reset the timer
    ads.AdsWatched.Where( w => w.placement == AdPlacement.carnival ).Subscribe( a => CarnivalTimer.Value = gameSettings.CarnivalDuration ).AddTo( root );
    // This property starts without a value, so this only fires when something assigns its Value.
    // Any value starts a full-length event.
    TutorialStartWhenAdNotReady.Subscribe(a => CarnivalTimer.Value = gameSettings.CarnivalDuration).AddTo(root);
    CarnivalStarts = CarnivalEventOn.Where( isOn => isOn );
    CarnivalStarts.Where( b => b ).Subscribe( a =>
    {
      // Counts every started carnival in the player's lifetime total.
      playerData.LifetimeCarnivals.Value++;
      Debug.Log( "Carnival Starts" );
    } ).AddTo( root );
    CarnivalStarts.Subscribe( a => uiState.MenuOpen.Value = Menu.CarnivalEvent ).AddTo( root );
    // Each start watches for the next false. Switch drops the previous start's watcher, so each
    // event produces exactly one end.
    CarnivalEnds = CarnivalStarts.Select( a => CarnivalEventOn.Where( isOn => !isOn ) ).Switch();
    CarnivalEnds.Subscribe( a => uiState.CloseMenus( "CarnivalEnded" ) ).AddTo( root );

    CarnivalStarts.Subscribe( a => coinsCollected.Value = 0 ).AddTo( root );
    CarnivalStarts.SelectMany( a => collectsDuringEvent() ).Subscribe( m =>
    { 
      coinsCollected.Value += m;
    } ).AddTo( root );

    // Sums the per-plot expected taps over active plots, scales them and truncates. Example: plots
    // worth 7.5 and 60 give 67.5, and a multiplier of 1.5 gives 101.25, so MaxTaps is 101.
    MaxTaps = CarnivalStarts.Select( a =>
                gameService.EconomyRunners.Values.Where( r => r.myState.Active.Value )
                           .Aggregate( 0f, ( accu, r ) => accu + expectedMaxTapsForPlot( r ) ) )
             .Select( t => t * gameSettings.CarnivalMaxTapsMultiplier )
             .Select( t => ( long )t )
             .ToReactiveProperty();

    // Every money collect during the event counts as one tap, and the leading 0 resets the slider
    // at each start.
    Taps = CarnivalStarts.SelectMany( a => Observable.Concat(
             Observable.Return( 0 ),
             collectsDuringEvent().Scan( 0, ( accu, money ) => accu + 1 )
           ) );

    // Merging Return(true) gives NextMilestone the first booster before any event, and each start
    // resets it to the first booster again.
    NextMilestone = CarnivalStarts.Merge( Observable.Return( true ) ).Select( a => gameSettings.CarnivalBoosters.First() ).ToReactiveProperty();
    // TriggerPoint is a fraction of MaxTaps. Each tap maps to the booster it reaches, or null.
    // DistinctUntilChanged stops the same booster from firing on every tap until NextMilestone
    // moves on; the 0 that starts each event's Taps gives null, so each event starts afresh. Share
    // hands every subscriber each milestone, the same booster in a later event too.
    MilestoneReached = Taps.Select( t => t >= NextMilestone.Value.TriggerPoint * MaxTaps.Value ? NextMilestone.Value : null )
                           .DistinctUntilChanged()
                           .Where( m => m != null )
                           .Share();

    // proceed to the next milestone
    MilestoneReached.Select( m => gameSettings.CarnivalBoosters.FirstOrDefault( c => c.TriggerPoint > m.TriggerPoint ) )
                    .Where( c => c != null )
                    .Subscribe( b => NextMilestone.Value = b ).AddTo( root );

    // update the current multiplier
    ProfitMultiplier = MilestoneReached.Where( m => m.Type == CarnivalBoosterType.Multiplier )
                                       .Select( m => m.Amount )
                                       .Merge( CarnivalStarts.Select( _ => 1f ) )
                                       .ToReactiveProperty( 1f );

    // update the current gems earned
    GemsClaimed = new ReactiveProperty< int >( 0 );
    // Gems reset to 0 at each start, and each gem milestone adds its amount truncated to int, e.g.
    // 5 then 10 gives 15.
    CarnivalStarts.Select( _ => 0 )
                  .Merge( MilestoneReached.Where( m => m.Type == CarnivalBoosterType.Gems )
                                          .Select( m => GemsClaimed.Value + ( int )m.Amount ) )
                  .Subscribe( a => GemsClaimed.Value = a ).AddTo( root );

    // The multiplier is 1 at each start and is replaced, not stacked, by the latest multiplier
    // milestone. It also applies to coins collected before that milestone, so 1000 coins at 3X
    // shows 3000.
    MoneyCollected = coinsCollected.CombineLatest( ProfitMultiplier, ( a, b ) => a * ( b ) )
                                   .ToReadOnlyReactiveProperty();

    // Values are read when the delay elapses, 1.5 seconds after the end.
    CarnivalEnds.Delay( TimeSpan.FromSeconds( 1.5f ) ).Subscribe( a =>
    {
      gameService.AddFundsGold( MoneyCollected.Value );
      gameService.AddFundsGems( GemsClaimed.Value, "carnivalReward" );
    } ).AddTo( root );

    // FindIndex returns -1 when no goal has this ID.
    var tutorialStep = economies.PlayerGoals.FindIndex( goal => goal.ID == "Carnival1" );
    // && binds before ||, so the carnival is available when an ad is ready, capping allows it and
    // the tutorial has reached this goal, or whenever the player sits exactly on this goal's step,
    // even without an ad.
    CarnivalAvailable = ads.AdReady.CombineLatest( AdCaps.placementEnabledByCapping( AdPlacement.carnival ), ( r, cp ) =>  r ? cp : false )
                      .CombineLatest( playerData.TutorialStep, (isOn, step) => isOn && step >= tutorialStep || step == tutorialStep)
                      .DistinctUntilChanged();

    // Resuming from pause zeroes the timer, which ends any running event.
    Observable.EveryApplicationPause().Where( p => !p ).Subscribe( a => CarnivalTimer.Value = 0 ).AddTo( root );
  }

  /// <summary>
  /// Merges every economy runner's collects into one stream that completes at the next end. It
  /// reads CarnivalEnds when called, so it works because its only callers are start handlers, which
  /// run after Init assigns CarnivalEnds.
  /// </summary>
  IObservable< BigDouble > collectsDuringEvent() => gameService.EconomyRunners.Values


                                                               .Select( e => e.MoneyCollects.AsObservable() )
                                                               .Aggregate( ( a, b ) => a.Merge( b ) )
                                                               .TakeUntil( CarnivalEnds );

  /// <summary>
  /// Example: a 30-second event with a cap of 2 taps per second and a round of four seconds' ticks
  /// gives 30 × min(2, 0.25) = 7.5 taps.
  /// </summary>
  float expectedMaxTapsForPlot( LotEconomyRunner r )
  {
    // The per-plot tap rate is capped by TicksInOneSec / fullRoundLength, so a long round allows
    // fewer taps.
    return gameSettings.CarnivalDuration * Mathf.Min( gameSettings.CarnivalMaxTapsPerSecondsPerPlot, (float)Utils.TicksInOneSec / r.fullRoundLength.Value );
  }
}
