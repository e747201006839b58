/*
 * Binds the carnival panel's widgets to CarnivalRunner's streams once injection completes:
 * countdown text, collected coins and gems, the tap progress slider, milestone reward markers and
 * the entry button's state. Every subscription ends with this component, through AddTo or
 * TakeUntilDestroy. One reward marker is instantiated per configured booster and handed the
 * booster and this manager, which marker subclasses use for shared effects such as
 * GemsToCollected. When an event ends, the success menu is opened.
 */
using System.Linq;
using Big;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Zenject;

public class CarnivalManager : MonoBehaviour
{
  [ Inject ]
  private CarnivalRunner carnivalRunner;
  [ Inject ]
  private GameSettings gameSettings;
  [ Inject ]
  private UIState uiState;
  [ Inject ]
  private GameInstantiator instantiator;

  public Text TimeLeft;
  public Slider TapSlider;
  public Text CoinsCollected;
  public Text GemsCollected;
  public GameObject RewardContainer;
  public SlerpManager GemsToCollected;
  public GameObject CarnivalNotAvailable;
  public GameObject CarnivalReady;
  public Button CarnivalEntry;

  [ PostInject ]
  private void Init()
  {
    // update the count down timer
    carnivalRunner.CarnivalTimer.Select( t => Mathf.Round( t ).ToString() ).SubscribeToText( TimeLeft ).AddTo( this );
    if( gameSettings.DebugBuild )
    {
      var debugButton = TimeLeft.gameObject.GetComponent<Button>();
      debugButton.enabled = true;
      // Debug-only shortcut: clicking the timer text halves the remaining seconds. Mathf.Round
      // rounds halves to even, so 45 becomes 22.
      debugButton.OnClickAsObservable().Subscribe( _ => carnivalRunner.CarnivalTimer.Value = Mathf.Round( carnivalRunner.CarnivalTimer.Value / 2 ) ).AddTo( this );
    }
    // update the coins and gems
    carnivalRunner.MoneyCollected.Select( m => m.ToString( 2 ) ).Delay( System.TimeSpan.FromSeconds( 0.5 ) ).SubscribeToText( CoinsCollected ).AddTo( this );
    carnivalRunner.Taps.Subscribe( t => TapSlider.value = t ).AddTo( this );
    carnivalRunner.MaxTaps.Subscribe( t => TapSlider.maxValue = t ).AddTo( this );
    carnivalRunner.GemsClaimed.SubscribeToText( GemsCollected ).AddTo( this );

    // update the milestones
    gameSettings.CarnivalBoosters.ToList().ForEach( cb =>
    {
      // The prefab path comes from the enum name, e.g. "Carnival/RewardGems" for a Gems booster.
      var reward = instantiator.Instantiate( "Carnival/Reward" + cb.Type );
      reward.transform.SetParent( RewardContainer.transform, false );
      reward.GetComponent<CarnivalRewardManager>().Init( cb, this );
    } );

    // The ready badge shows, and the entry button is clickable, only while a carnival is available
    // and none is running.
    var onCarnivalButton = carnivalRunner.CarnivalAvailable.CombineLatest( carnivalRunner.CarnivalEventOn, ( available, isOn ) => available && !isOn ).TakeUntilDestroy( this );
    onCarnivalButton.SubscribeToActive( CarnivalReady );
    onCarnivalButton.SubscribeToInteractable( CarnivalEntry );

    // The "not available" panel shows only when no carnival is available and none is running, so
    // both indicators are hidden during an event.
    carnivalRunner.CarnivalAvailable.CombineLatest( carnivalRunner.CarnivalEventOn, ( available, isOn ) => !available && !isOn )
                  .SubscribeToActive( CarnivalNotAvailable ).AddTo( this );

    // open the success menu when the event ends
    carnivalRunner.CarnivalEnds.Subscribe( _ => uiState.MenuOpen.Value = Menu.CarnivalSuccessfull ).AddTo( this );
  }
}
